using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace keymanagerV2win
{
    /// <summary>
    /// ConfigWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ConfigWindow : Window
    {
        #region DLL Import

        /// <summary>
        /// [DLL Import] Get the MAC Address
        /// </summary>
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getMacAddress(StringBuilder macAddress);

        /// <summary>
        /// [DLL Import]Get whether not use a proxy server
        /// </summary>
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern byte getNotUseProxyServerFlag();

        /// <summary>
        /// [DLL Import]Set a flag indicating to use a proxy server
        /// not to use the proxy server if you select the check box.
        /// </summary>
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void setNotUseProxyServerFlag(bool tl_fNotUse);

        /// <summary>
        /// [DLLImport]Get the default display settings for certificate expiry notification
        /// </summary>
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getSettingNotifyDefaultValue(IntPtr tl_pfDoNotify_CertIsExpired, IntPtr tl_pfDoNotify_CertWillExpire, IntPtr tl_pnDays_CertWillExpire);

        /// <summary>
        /// [DLLImport]Update certificate expiry notification setting default
        /// </summary>
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void setSettingNotifyDefaultValue(bool tl_fDoNotify_CertIsExpired, bool tl_fDoNotify_CertWillExpire, Int64 tl_nDays_CertWillExpire);

        /// <summary>
        /// [DLLImport]Delete the certificate stored in the key
        /// </summary>
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void deleteCertificate([MarshalAs(UnmanagedType.LPStr)] String tc_pszCertificateID);

        /// <summary>
        /// [DLLImport]Output diagnostic report
        /// </summary>
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void outputDiagReport();

        /// <summary>
        /// [DLL Import]Display certificate information registered in the key
        /// </summary>
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void displayCertificate([MarshalAs(UnmanagedType.LPStr)] String tc_pszCertificateID);

        /// <summary>
        /// [DLLImport] Retrieve control version information
        /// </summary>
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool getVersion(StringBuilder tc_pszVersion);

        #endregion

        /// <summary>
        /// Flag to start initialization
        /// </summary>
        private bool _isInit = true;

        /// <summary>
        /// Store display page name
        /// </summary>
        private string _displayPageName;

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigWindow()
        {
            Connection connection = new Connection();
            CustomConfig customConfig = connection.GetCustomConfig();

            // InitializeComponent must run before the Set* calls, because they use FindName and
            // named fields that only exist afterwards.
            InitializeComponent();
            SetDetailedInformation(customConfig);
            SetNotificationSettingPage(customConfig);
            SetProductInfoPage();
            SetCertificateListPage();

            _isInit = false;

            // Pages that were given their own DataContext above keep it. The remaining controls
            // inherit customConfig.
            TabControlName.DataContext = customConfig;
            // The first tab is the one shown at start. OnClickTabItem updates this name, which is
            // used for click logging.
            _displayPageName = "CertificateListTabItem";
        }

        /// <summary>
        /// Set certificate list page.
        /// </summary>
        private void SetCertificateListPage()
        {
            var certificates = CertificateManager.Instance().CertificateItems();

            foreach (var certificate in certificates)
            {
                certificate.Expired = ExpiretionString(certificate);
                // Certificates still in the request list cannot be deleted. The Delete menu item
                // binds its IsEnabled to this value.
                certificate.IsDeletePossible = !certificate.InRequestList;
            }

            // ItemsSource is cleared before Items.Clear because Clear throws while an ItemsSource
            // is bound. Reassigning the list afterwards forces a full rebind, even when
            // CertificateItems returns the same list instance as before.
            this.CertificateListView.ItemsSource = null;
            this.CertificateListView.Items.Clear();
            this.CertificateListView.ItemsSource = certificates;

            var findObject = this.FindName("NoCertificatesTextBlock") as System.Windows.Controls.TextBlock;

            // The placeholder shares the grid cell with the list and is shown only when there are
            // no certificates.
            if (certificates.Count > 0)
            {
                findObject.Visibility = Visibility.Hidden;
            }
            else
            {
                findObject.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Make the notification setting page.
        /// </summary>
        private void SetNotificationSettingPage(CustomConfig customConfig)
        {
            //Retrieve the settings for certificate expiry notification in the key
            // These buffers receive the native output. The two flags are read as single bytes.
            IntPtr pfDoNotify_CertIsExpired = Marshal.AllocHGlobal(1);
            IntPtr pfDoNotify_CertWillExpire = Marshal.AllocHGlobal(1);
            IntPtr pnDays_CertWillExpire = Marshal.AllocHGlobal(1024);
            getSettingNotifyDefaultValue(pfDoNotify_CertIsExpired, pfDoNotify_CertWillExpire, pnDays_CertWillExpire);
            //UnmanagedType.Int32 is converted into the int type
            byte fDoNotify_CertIsExpired_Byte = Marshal.ReadByte(pfDoNotify_CertIsExpired);
            byte fDoNotify_CertWillExpire_Byte = Marshal.ReadByte(pfDoNotify_CertWillExpire);
            // Only a byte of exactly 1 counts as true. Any other value, including other non-zero
            // bytes, reads as false.
            bool fDoNotify_CertIsExpired = fDoNotify_CertIsExpired_Byte == 1;
            bool fDoNotify_CertWillExpire = fDoNotify_CertWillExpire_Byte == 1;
            // The native call writes the day count into this buffer, and only its first four bytes
            // are read, as an Int32.
            int nDays_CertWillExpire = Marshal.ReadInt32(pnDays_CertWillExpire);
            Marshal.FreeHGlobal(pfDoNotify_CertIsExpired);
            Marshal.FreeHGlobal(pfDoNotify_CertWillExpire);
            Marshal.FreeHGlobal(pnDays_CertWillExpire);
            //Get an instance of the control
            System.Windows.Controls.TextBox textBoxWillExpireDay = this.FindName("NotificationBeforeDayTextBox") as System.Windows.Controls.TextBox;
            System.Windows.Controls.CheckBox checkBoxExpire = this.FindName("NotificationCheckBox") as System.Windows.Controls.CheckBox;
            System.Windows.Controls.CheckBox checkBoxWillExpire = this.FindName("WillNotificationCheckBox") as System.Windows.Controls.CheckBox;
            checkBoxExpire.IsChecked = fDoNotify_CertIsExpired;
            checkBoxWillExpire.IsChecked = fDoNotify_CertWillExpire;
            // Assigning Text here raises TextChanged, so ChangedWillNotificationDay and
            // SetSettingNotifyValue already run during construction, while _isInit is still true.
            textBoxWillExpireDay.Text = nDays_CertWillExpire.ToString();

            // The day box and its buttons are enabled only while the will-expire notice is on.
            SetWillExpiredSettingEnable(fDoNotify_CertWillExpire);
        }

        /// <summary>
        /// Set detailed information about the MAC address of the network card.
        /// </summary>
        private void SetDetailedInformation(CustomConfig customConfig)
        {
            MacAddressInfo macAddressInfo = GetMacAddress();
            this.DetailedInformationPage.DataContext = macAddressInfo;
            List<MacAddressInfo> macAddressInfoList = new List<MacAddressInfo>();
            macAddressInfoList.Add(macAddressInfo);
            this.MacAddressInfoListBox.ItemsSource = macAddressInfoList;

            //Get an instance
            System.Windows.Controls.CheckBox checkBoxProxyUse = this.FindName("ProxyUseCheckBox") as System.Windows.Controls.CheckBox;
            byte nUseProxyFlag = getNotUseProxyServerFlag();
            // The box reads "do not use a proxy", so it is checked only when the native flag is
            // exactly 1.
            checkBoxProxyUse.IsChecked = (nUseProxyFlag == 1);
        }

        /// <summary>
        /// Set product info page.
        /// </summary>
        private void SetProductInfoPage()
        {
            Connection connection = new Connection();
            StringBuilder ver = connection.GetStringLength(StringKey.version);
            bool verCheck = getVersion(ver);
            if (verCheck)
            {
                string[] version = ver.ToString().Split('.');
                ProductInfo productInfo = new ProductInfo();
                productInfo.Version = "Version " + version[0] + "." + version[1] + "." + version[2];

                Assembly assembly = Assembly.GetExecutingAssembly();
                var attributes = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                // Assumes the assembly carries an AssemblyCopyrightAttribute.
                productInfo.Copyright = ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
                this.ProductInformationPage.DataContext = productInfo;
            }
            else
            {
                // When the native version call fails, the version comes from this assembly's file
                // version instead, in the same three-part form.
                Assembly assembly = Assembly.GetExecutingAssembly();
                var attributes = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                ProductInfo productInfo = new ProductInfo();
                string[] version = ((AssemblyFileVersionAttribute)assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false)[0]).Version.Split('.');
                productInfo.Version = "Version " + version[0] + "." + version[1] + "." + version[2];
                productInfo.Copyright = ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
                this.ProductInformationPage.DataContext = productInfo;
            }
        }

        /// <summary>
        /// Make the expiry text shown for a certificate
        /// </summary>
        /// <param name="certificateInfo">Certificate to describe</param>
        private string ExpiretionString(CertificateInfo certificateInfo)
        {
            string result;
            DateTime currentDate = System.DateTime.Now;
            // Expired must still hold a parseable date string when this runs.
            // SetCertificateListPage overwrites it with the display text right after this call.
            System.DateTime expireDate = System.DateTime.Parse(certificateInfo.Expired);
            var datePart = new System.DateTime(expireDate.Year, expireDate.Month, expireDate.Day, expireDate.Hour, expireDate.Minute, expireDate.Second);
            var daysBeforeExpired = certificateInfo.DaysBeforeExpired;
            // Only notice periods of 1 to 120 days switch to countdown text. Zero, negative or
            // larger values always show the plain date.
            if(0 < daysBeforeExpired && daysBeforeExpired <= 120)
            {
                // CompareTo returns -1 when the notice start (expiry minus the notice days) is
                // earlier than now. For example, with expiry 10 days away and a 30-day notice, the
                // notice started 20 days ago, so the countdown text is shown instead of the date.
                if ((datePart.AddDays(-daysBeforeExpired)).CompareTo(currentDate) == -1)
                {
                    TimeSpan span = datePart - currentDate;
                    if (span.TotalDays <= 0)
                    {
                        result = keymanagerV2win.Properties.Resources.expired;
                    }
                    else
                    {
                        // Partial days round up, so 2.1 days remaining is shown as 3.
                        double days = System.Math.Ceiling(span.TotalDays);
                        result = keymanagerV2win.Properties.Resources.expireRemainingBefore + days.ToString() + keymanagerV2win.Properties.Resources.expireRemainingAfter;
                    }
                }
                else
                {
                    result = expireDate.ToString("yyyy/MM/dd");
                }
            }
            else
            {
                result = expireDate.ToString("yyyy/MM/dd");
            }
            
            return result;
        }

        /// <summary>
        /// Switch the advance notification day controls on or off
        /// </summary>
        private void SetWillExpiredSettingEnable(bool isEnabled)
        {
            //NotificationBeforeDayTextBox
            var findObject = this.FindName("NotificationBeforeDayTextBox") as System.Windows.Controls.TextBox;
            //Day up day down
            var findUpObject = this.FindName("NotificationDayUpButton") as System.Windows.Controls.Button;
            var findDownObject = this.FindName("NotificationDayDownButton") as System.Windows.Controls.Button;
            if(!(findObject == null || findUpObject == null || findDownObject == null))
            {
                findObject.IsEnabled = isEnabled;
                findUpObject.IsEnabled = isEnabled;
                findDownObject.IsEnabled = isEnabled;
            }
        }

        /// <summary>
        /// Save the notification settings as the defaults for new certificates
        /// </summary>
        private void SetSettingNotifyValue()
        {
            // The constructor fills the controls with the saved values; nothing is saved then.
            if (_isInit)
            {
                return;
            }
            var checkBoxExpire = this.FindName("NotificationCheckBox") as System.Windows.Controls.CheckBox;
            var checkBoxWillExpire = this.FindName("WillNotificationCheckBox") as System.Windows.Controls.CheckBox;
            var textBoxWillExpireDay = this.FindName("NotificationBeforeDayTextBox") as System.Windows.Controls.TextBox;
            bool isWillExpire = checkBoxWillExpire.IsChecked == true;
            setSettingNotifyDefaultValue(checkBoxExpire.IsChecked == true, isWillExpire, Int64.Parse(textBoxWillExpireDay.Text));
            SetWillExpiredSettingEnable(isWillExpire);
        }

        /// <summary>
        /// Get the MAC Address
        /// </summary>
        private MacAddressInfo GetMacAddress()
        {
            Connection connection = new Connection();
            StringBuilder returnString = connection.GetStringLength(StringKey.macAddress);
            getMacAddress(returnString);
            // The native side writes JSON into the buffer sized by Connection for "macAddress". It
            // is shown as a one-item list.
            MacAddressInfo macAddressInfo = JsonConvert.DeserializeObject<MacAddressInfo>(returnString.ToString());
            return macAddressInfo;
        }

        /// <summary>
        /// TextName PreviewTextInput event
        /// Number input restriction
        /// </summary>
        private void NotificationBeforeDayTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //Regular expressions
            Regex regex = new Regex("[0-9]");
            //Input value judgment
            bool flag = !regex.IsMatch(e.Text);
            //On non-numeric
            e.Handled = flag;
        }

        private void NotificationBeforeDayTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space never reaches PreviewTextInput, so it is stopped at key-down.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void NotificationBeforeDayTextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Paste)
            {
                IDataObject dataObject = Clipboard.GetDataObject();
                if(dataObject != null && dataObject.GetDataPresent(DataFormats.Text))
                {
                    TextBox textBox = sender as TextBox;
                    string clipboardData = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, Clipboard.GetText());
                    // Handled = true cancels the paste. It is let through only when the text as it
                    // stands after the paste parses as a non-negative int. A clipboard without
                    // text leaves the paste alone.
                    bool flag = !int.TryParse(clipboardData, out int result);
                    if (!flag) { flag = int.Parse(clipboardData) < 0; }
                    e.Handled = flag;
                }
            }
        }

        /// <summary>
        /// Expire day change
        /// </summary>
        private void ChangedWillNotificationDay(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Keeps the day count in 1 to 120, the same range OnDayUp, OnDayDown and
            // ExpiretionString use. Assigning Text here raises TextChanged again, so this handler
            // re-enters once with the clamped value before saving.
            if(textBox.Text == null || textBox.Text.Length <= 0 || textBox.Text.Equals("0"))
            {
                textBox.Text = "1";
            } else if(int.Parse(textBox.Text) > 120)
            {
                textBox.Text = "120";
            }
            SetSettingNotifyValue();
        }

        /// <summary>
        /// Method of handling mouse wheel in ListView object
        /// </summary>
        /// <param name="sender">Event generation source</param>
        /// <param name="e">Event arguments</param>
        private void CertificateListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is System.Windows.Controls.ListView)
            {
                UIElement parent = sender as UIElement;

                while (parent != null)
                {
                    // The walk starts at the ListView itself and stops at the first enclosing
                    // ScrollViewer.
                    if (parent is System.Windows.Controls.ScrollViewer)
                    {
                        System.Windows.Controls.ScrollViewer scrollViewer = (System.Windows.Controls.ScrollViewer)parent;
                        // Forwards the wheel to the ScrollViewer that wraps the list in XAML. A
                        // standard 120-unit notch moves 40 units.
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - (e.Delta / 3));
                        break;
                    }

                    parent = VisualTreeHelper.GetParent(parent) as UIElement;
                }
            }
        }

        /// <summary>
        /// Method of handling activation of window
        /// </summary>
        /// <param name="sender">Event generation source</param>
        /// <param name="e">Event arguments</param>
        private void ConfigWindow_Activated(object sender, EventArgs e)
        {
            // Uses a darker background while the window is active and a lighter one while
            // inactive.
            Color color = Color.FromRgb(221, 219, 221);
            this.Background = new SolidColorBrush(color);
        }

        /// <summary>
        /// Method of handling inactivation of windows
        /// </summary>
        /// <param name="sender">Event generation source</param>
        /// <param name="e">Event arguments</param>
        private void ConfigWindow_Deactivated(object sender, EventArgs e)
        {
            Color color = Color.FromRgb(245, 246, 246);
            this.Background = new SolidColorBrush(color);
        }

        /// <summary>
        /// Method of handling certificate detail button click
        /// </summary>
        /// <param name="sender">Event generation source</param>
        /// <param name="e">Event arguments</param>
        private void OnCertificateDetail(object sender, System.Windows.RoutedEventArgs e)
        {
            // Marking the click handled and clearing the selection keeps the click from selecting
            // the row. CertificateListView_MouseDoubleClick returns early when nothing is
            // selected.
            e.Handled = true;
            this.CertificateListView.SelectedIndex = -1;
            System.Windows.Controls.Button button = sender as System.Windows.Controls.Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);

            UIElement parent = sender as UIElement;
            while (parent != null)
            {
                // The first ContentPresenter above the button carries the row's CertificateInfo as
                // its DataContext.
                if (parent is System.Windows.Controls.ContentPresenter)
                {
                    displayCertificate(((parent as System.Windows.Controls.ContentPresenter).DataContext as CertificateInfo).ID);
                    break;
                }
                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
        }

        /// <summary>
        /// Method of handling mouse double click (certificate detail button)
        /// </summary>
        /// <param name="sender">Event generation source</param>
        /// <param name="e">Event arguments</param>
        private void OnDoubleClickCertificateDetail(object sender, System.Windows.RoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Method of handling remove context menu
        /// </summary>
        /// <param name="sender">Event generation source</param>
        /// <param name="e">Event arguments</param>
        private void OnRemoveContextMenu(object sender, System.Windows.RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            Logger.AddButtonClickLog(_displayPageName, item.Header as string);
            CertificateInfo certificateInfo = new CertificateInfo();
            UIElement parent = sender as UIElement;

            //Search for parent ItemsPresenter
            while (parent != null)
            {
                if (parent is System.Windows.Controls.ItemsPresenter)
                {
                    certificateInfo = (parent as System.Windows.Controls.ItemsPresenter).DataContext as CertificateInfo;
                }
                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }

            bool isDelete = false;

            SKMMessageBox messageBox = new SKMMessageBox();
            var result = messageBox.show(keymanagerV2win.Properties.Resources.confirm, keymanagerV2win.Properties.Resources.deleteConfirm, SKMMessageBoxOption.Warning, SKMMEssageBoxButtonType.YesNo, this);
            // Deletion goes ahead only when the message box returns OK.
            if (result == MessageBoxResult.OK)
            {
                isDelete = true;
            }
            if (isDelete)
            {
                deleteCertificate(certificateInfo.ID);
                // The list is rebuilt so the removed entry disappears and the placeholder updates.
                this.SetCertificateListPage();
            }
        }

        /// <summary>
        /// Method of handling notify setting context menu
        /// </summary>
        /// <param name="sender">Event generation source</param>
        /// <param name="e">Event arguments</param>
        private void OnNotifySetting(object sender, System.Windows.RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            Logger.AddButtonClickLog(_displayPageName, item.Header as string);

            UIElement parent = sender as UIElement;

            // Search for parent ItemsPresenter
            while (parent != null)
            {
                if (parent is System.Windows.Controls.ItemsPresenter)
                {
                    NotifySettingWindow notifySettingWindow = new NotifySettingWindow((parent as System.Windows.Controls.ItemsPresenter).DataContext as CertificateInfo);
                    // The dialog is modal. The list is rebuilt after it closes so expiry texts
                    // reflect the certificate's new notice days.
                    notifySettingWindow.ShowDialog();
                    this.SetCertificateListPage();
                    break;
                }
                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
        }

        /// <summary>
        /// Method of handling notify checkbox change
        /// </summary>
        /// <param name="sender">Event generation source</param>
        /// <param name="e">Event arguments</param>
        private void OnNotifyChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only NotificationCheckBox is matched by name; any other sender is logged as the
            // will-expire notice.
            if ((sender as System.Windows.Controls.CheckBox).Name.Equals("NotificationCheckBox"))
            {
                Logger.AddButtonClickLog(_displayPageName, keymanagerV2win.Properties.Resources.configExpiredNotification);
            }
            else
            {
                Logger.AddButtonClickLog(_displayPageName, keymanagerV2win.Properties.Resources.logbtnconfigWillExpiredNotification);
            }
            SetSettingNotifyValue();
        }

        /// <summary>
        /// Method of handling proxy checkbox click
        /// </summary>
        /// <param name="sender">Event generation source</param>
        /// <param name="e">Event arguments</param>
        private void OnProxyUseCheck(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox checkBox = sender as System.Windows.Controls.CheckBox;
            Logger.AddButtonClickLog(_displayPageName, checkBox.Content as string);
            setNotUseProxyServerFlag(checkBox.IsChecked == true);
        }

        /// <summary>
        /// Method of handling day up button click
        /// </summary>
        /// <param name="sender">Event generation source</param>
        /// <param name="e">Event arguments</param>
        private void OnDayUp(object sender, System.Windows.RoutedEventArgs e)
        {
            Logger.AddButtonClickLog(_displayPageName, "up");
            var findObject = this.FindName("NotificationBeforeDayTextBox") as System.Windows.Controls.TextBox;
            // The text is expected to be an int in 1 to 120. Setting Text raises TextChanged,
            // which saves the new value.
            int param = int.Parse(findObject.Text);
            if(param < 120)
            {
                param++;
                findObject.Text = param.ToString();
            }
        }

        /// <summary>
        /// Method of handling day down button click
        /// </summary>
        /// <param name="sender">Event generation source</param>
        /// <param name="e">Event arguments</param>
        private void OnDayDown(object sender, System.Windows.RoutedEventArgs e)
        {
            Logger.AddButtonClickLog(_displayPageName, "down");
            var findObject = this.FindName("NotificationBeforeDayTextBox") as System.Windows.Controls.TextBox;
            int param = int.Parse(findObject.Text);
            // Never goes below 1, matching the lower clamp in ChangedWillNotificationDay.
            if (param > 1)
            {
                param--;
                findObject.Text = param.ToString();
            }
        }

        /// <summary>
        /// Method of handling open library window button click
        /// </summary>
        /// <param name="sender">Event generation source</param>
        /// <param name="e">Event arguments</param>
        private void OnOpenLibrary(object sender, System.Windows.RoutedEventArgs e)
        {
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);

            LibraryWindow libraryWindow = new LibraryWindow();
            libraryWindow.ShowDialog();
        }

        /// <summary>
        /// Method of handling close config window button click
        /// </summary>
        /// <param name="sender">Event generation source</param>
        /// <param name="e">Event arguments</param>
        private void OnCloseConfigWindow(object sender, System.Windows.RoutedEventArgs e)
        {
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);
            this.Close();
        }

        /// <summary>
        /// Method of handling diag report button click
        /// </summary>
        /// <param name="sender">Event generation source</param>
        /// <param name="e">Event arguments</param>
        private void OnDialogCreate(object sender, System.Windows.RoutedEventArgs e)
        {
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);
            string localizeString = keymanagerV2win.Properties.Resources.privacyPolicyMessage;
            var privacyPolicyLink = new Hyperlink { NavigateUri = new Uri(keymanagerV2win.Properties.Resources.privacyPolicyUrl) };
            privacyPolicyLink.Inlines.Add(keymanagerV2win.Properties.Resources.privacyPolicy);
            privacyPolicyLink.Click += OnPrivacyPolicyLinkClick;
            // The resource text before the first '_' goes before the link and the text after it
            // goes after. separator[1] needs at least one '_' in privacyPolicyMessage.
            string[] separator = localizeString.Split('_');
            string.Format(localizeString, privacyPolicyLink);

            SKMMessageBox messageBox = new SKMMessageBox();
            TextBlock textBlock = messageBox.MessageTextBlock;
            textBlock.Inlines.Add(separator[0]);
            textBlock.Inlines.Add(privacyPolicyLink);
            if (!string.IsNullOrEmpty(separator[1]))
            {
                textBlock.Inlines.Add(separator[1]);
            }

            // Title and message are empty because the content was already placed into
            // MessageTextBlock above.
            var result = messageBox.show("", "", SKMMessageBoxOption.Info, SKMMEssageBoxButtonType.CancelOK, Window.GetWindow(this));
            if (result == MessageBoxResult.OK)
            {
                // The report is written only when the user confirms with OK.
                outputDiagReport();
            }
        }

        /// <summary>
        /// Privacy Policy Link クリックイベント
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">パラメータ</param>
        void OnPrivacyPolicyLinkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Launch errors are ignored, so the window stays open if no browser starts.
                System.Diagnostics.Process.Start((e.OriginalSource as Hyperlink).NavigateUri.AbsoluteUri);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Method of handling tab item click event
        /// </summary>
        /// <param name="sender">Event generation source</param>
        /// <param name="e">Event arguments</param>
        private void OnClickTabItem(object sender, MouseButtonEventArgs e)
        {
            // The header Grid's Parent is the TabItem, because the Grid is set as the header in
            // XAML.
            TabItem item = (sender as Grid).Parent as TabItem;
            _displayPageName = item.Name;
            string _logMainString = "";
            // Unknown tab names leave the log text empty.
            if (item.Name.Equals("CertificateListTabItem"))
            {
                _logMainString = keymanagerV2win.Properties.Resources.logOperationPageSettingCertList;
            }
            else if (item.Name.Equals("NotificationSettingTabItem"))
            {
                _logMainString = keymanagerV2win.Properties.Resources.logOperationPageNotificationSetting;
            }
            else if (item.Name.Equals("DetailedInformationTabItem"))
            {
                _logMainString = keymanagerV2win.Properties.Resources.logOperationPageDetailedInfo;
            }
            else if (item.Name.Equals("ProductInformationTabItem"))
            {
                _logMainString = keymanagerV2win.Properties.Resources.logOperationPageProductInfo;
            }
            Logger.AddUILog(0, keymanagerV2win.Properties.Resources.logOperationPageSetting, _logMainString, keymanagerV2win.Properties.Resources.logOperationButtonClick);
        }

        private void CertificateListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListView list = (ListView)sender;
            if (!list.HasItems) return;
            if (list.SelectedIndex == -1) return;

            CertificateInfo item = (CertificateInfo)list.SelectedItem;

            var container = (sender as ListView).ItemContainerGenerator.ContainerFromItem(list.SelectedItem) as ListViewItem;

            // The expanded state lives on the item. Only this row's container switches template;
            // SetCertificateListPage rebinding makes new containers with the normal template.
            if (item.isExpanded == true)
            {
                item.isExpanded = false;
                container.ContentTemplate = this.Resources["templateCertificateDetail_normal"] as DataTemplate;
            }
            else
            {
                item.isExpanded = true;
                container.ContentTemplate = this.Resources["templateCertificateDetail_expanded"] as DataTemplate;
            }
        }
    }
}
