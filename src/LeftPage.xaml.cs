/*
 * Code-behind for a WPF user control that shows a side panel following a multi-step flow: several
 * panel Grids, one visible at a time, and a column of step labels where the current step is bold.
 * Callers pass page names to nextAnimationStart when moving forward and to backAnimationStart when
 * moving back. Each name is matched in a switch that cross-fades, shows or hides panel Grids and
 * moves the bold to a step label, sometimes after showing or hiding optional label rows and
 * recomputing margins. The fields _displayPageName, _beforeRightPageDisplayPageName and
 * _applyDoingProcessLabelName carry state between calls, and _isProcessing is true while a fade
 * runs. getCertificateInfo, getRequestInfo and setDeviceNoteTitle should be called before the
 * transitions that read their values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace keymanagerV2win
{
    /// <summary>
    /// LeftPage
    /// </summary>
    public partial class LeftPage : UserControl
    {
        /// <summary>
        /// Element names of the panel Grids, looked up with FindName. Several are also page names
        /// that callers pass to nextAnimationStart and backAnimationStart, so each constant must
        /// match both the XAML name and the callers' string.
        /// </summary>
        private const string SelectItemPageName = "SelectItemPage";
        private const string ApplicationPageName = "ApplicationPage";
        private const string APIDPageName = "APIDPage";
        private const string ApprovalConfirmationPageName = "ApprovalConfimationPage";
        private const string InputPasswordPageName = "InputPasswordPage";
        private const string WithdrawnAlradyPageName = "WithdrawnAlradyPage";
        private const string CertificateListPageName = "CertificateListPage";
        private const string RequestListPageName = "RequestListPage";
        private const string HidePageName = "HidePage";

        /// <summary>
        /// Name of the Grid treated as the current panel. createCrossFadeAnimation changes it only
        /// when its fade completes, showLeftPage changes it at once, and hideLeftPage leaves it
        /// unchanged.
        /// </summary>
        private string _displayPageName;
        /// <summary>
        /// Page name from the previous nextAnimationStart or backAnimationStart call. Both methods
        /// set it after their switch, so inside the switch it still holds the earlier name.
        /// </summary>
        private string _beforeRightPageDisplayPageName;

        /// <summary>
        /// Element names of the first-pass step labels. The constants below with a "Re" prefix name
        /// the matching labels on the re-apply path.
        /// </summary>
        private const string hostPortLabelName = "hostPortLabel";
        private const string caDownloadLabelName = "caDownloadLabel";
        private const string strageLocationLabelName = "strageLocationLabel";
        private const string useridPasswordLabelName = "useridPasswordLabel";
        private const string emailLabelName = "notificationMailLabel";
        private const string reasonLabelName = "reasonLabel";
        private const string confirmLabelName = "confirmLabel";
        private const string invitationLabelName = "invitationLabel";
        private const string deviceNoteLabelName = "deviceNoteLabel";

        private const string SelectCertificationTextBlockName = "SelectCertificationTextBlock";
        private const string PasswordTextBlockName = "PasswordTextBlock";
        private const string ReEmailTextBlockName = "ReNotificationMailTextBlock";
        private const string ReReasonTextBlockName = "ReReasonTextBlock";
        private const string ReConfirmTextBlockName = "ReConfirmTextBlock";
        private const string ReInvitationTextBlockName = "ReInvitationTextBlock";
        private const string ReDeviceNoteTextBlockName = "ReDeviceNoteTextBlock";

        /// <summary>
        /// Name of the step label that is currently bold. changeBoldLabel dims this label before it
        /// bolds the next one.
        /// </summary>
        private string _applyDoingProcessLabelName;

        /// <summary>
        /// Back button on the certificate list panel. It is hidden while the password step runs
        /// from that panel and shown again when the list is reached.
        /// </summary>
        private const string SelectCertificationPageBackButtonName = "SelectCertificationPageBackButton";

        /// <summary>
        /// Stored by getCertificateInfo. SetInputPasswordPage uses it only when no request info is
        /// set.
        /// </summary>
        private CertificateInfo _CertificateInfo;
        private RequestInfo _ReqestInfo;
        /// <summary>
        /// True from the start of a storyboard until its Completed handler runs. Only OnBackButton
        /// checks it, to drop clicks made during a fade.
        /// </summary>
        private bool _isProcessing;
        /// <summary>
        /// Set by setDeviceNoteTitle. adjust_margin_DeviceNoteLabel reads it to show or hide both
        /// device-note labels.
        /// </summary>
        private bool _isExist_inputDeviceNote;
        /// <summary>
        /// Each animation method replaces this with a new Storyboard and does not stop the previous
        /// one.
        /// </summary>
        private Storyboard story;

        /// <summary>
        /// Raised by OnStartAnimation, with the target page name passed as the sender.
        /// </summary>
        public event EventHandler startAnimation;

        /// <summary>
        /// Starts with the host/port label as the tracked bold label and both page-name fields on
        /// the select-item panel, so the first changeBoldLabel dims the host/port label.
        /// </summary>
        public LeftPage()
        {
            InitializeComponent();
            _applyDoingProcessLabelName = hostPortLabelName;
            _displayPageName = SelectItemPageName;
            _beforeRightPageDisplayPageName = SelectItemPageName;
        }

        /// <summary>
        /// Fades the current panel Grid out and the target Grid in, both over 0.2 seconds in one
        /// storyboard. The outgoing Grid is hidden and the target becomes the current page only
        /// after both fades finish.
        /// </summary>
        private void createCrossFadeAnimation(string FadeInTargetName)
        {
            _isProcessing = true;
            story = new Storyboard();

            DoubleAnimation fadeOut = new DoubleAnimation();
            // The fade-out target is looked up now, so it is the Grid that is current when the
            // call starts.
            Storyboard.SetTarget(fadeOut, (Grid)FindName(_displayPageName));
            Storyboard.SetTargetProperty(fadeOut, new PropertyPath(UIElement.OpacityProperty));
            fadeOut.To = 0d;
            fadeOut.Duration = TimeSpan.FromSeconds(0.2);
            // The handler reads _displayPageName when it runs, so it hides whichever name is
            // current at completion and then replaces it with the target.
            story.Completed += (sender, e) =>
            {
                _isProcessing = false;
                (FindName(_displayPageName) as Grid).Visibility = Visibility.Hidden;
                _displayPageName = FadeInTargetName;
            };
            story.Children.Add(fadeOut);

            // The target is made Visible before its fade-in begins so that its opacity change can
            // be seen.
            DoubleAnimation fadeIn = new DoubleAnimation();
            (FindName(FadeInTargetName) as Grid).Visibility = Visibility.Visible;
            Storyboard.SetTarget(fadeIn, (Grid)FindName(FadeInTargetName));
            Storyboard.SetTargetProperty(fadeIn, new PropertyPath(UIElement.OpacityProperty));
            fadeIn.To = 1d;
            fadeIn.Duration = TimeSpan.FromSeconds(0.2);
            story.Children.Add(fadeIn);

            story.Begin();
        }

        /// <summary>
        /// Fades the current panel to opacity 0 and then hides it. _displayPageName keeps the
        /// hidden Grid's name, so the next cross-fade fades out a Grid that is already invisible.
        /// </summary>
        private void hideLeftPage()
        {
            _isProcessing = true;
            story = new Storyboard();

            DoubleAnimation fadeOut = new DoubleAnimation();
            Storyboard.SetTarget(fadeOut, (Grid)FindName(_displayPageName));
            Storyboard.SetTargetProperty(fadeOut, new PropertyPath(UIElement.OpacityProperty));
            fadeOut.To = 0d;
            fadeOut.Duration = TimeSpan.FromSeconds(0.2);
            // Clears _isProcessing only when the fade has finished, which keeps OnBackButton
            // ignoring clicks for the 0.2 seconds of the fade.
            story.Completed += (sender, e) =>
            {
                _isProcessing = false;
                (FindName(_displayPageName) as Grid).Visibility = Visibility.Hidden;
            };
            story.Children.Add(fadeOut);

            story.Begin();
        }

        /// <summary>
        /// Fades in a single Grid without fading any other out, for cases where no panel is
        /// visible, for example after hideLeftPage.
        /// </summary>
        private void showLeftPage(string showPageName)
        {
            _isProcessing = true;
            story = new Storyboard();

            DoubleAnimation fadeIn = new DoubleAnimation();
            (FindName(showPageName) as Grid).Visibility = Visibility.Visible;
            Storyboard.SetTarget(fadeIn, (Grid)FindName(showPageName));
            Storyboard.SetTargetProperty(fadeIn, new PropertyPath(UIElement.OpacityProperty));
            fadeIn.To = 1d;
            fadeIn.Duration = TimeSpan.FromSeconds(0.2);
            story.Completed += (sender, e) =>
            {
                _isProcessing = false;
            };
            story.Children.Add(fadeIn);

            // Unlike createCrossFadeAnimation, this sets the current page before the fade starts,
            // so later calls see the new name at once.
            _displayPageName = showPageName;
            story.Begin();
        }

        /// <summary>
        /// Moves the bold from the tracked label to the named one. The old label goes to normal
        /// weight at 0.7 opacity and the new one to UltraBold at full opacity. The early return
        /// keeps a label from being dimmed and re-bolded onto itself.
        /// </summary>
        private void changeBoldLabel(string boldLabelName)
        {
            if (boldLabelName.Equals(_applyDoingProcessLabelName))
            {
                return;
            }

            // The label to dim is found by the tracked name, so the tracked name must always name
            // an existing TextBlock.
            TextBlock currentLabel = FindName(_applyDoingProcessLabelName) as TextBlock;
            currentLabel.FontWeight = FontWeights.Normal;
            currentLabel.Opacity = 0.7;

            TextBlock nextLabel = FindName(boldLabelName) as TextBlock;
            nextLabel.FontWeight = FontWeights.UltraBold;
            nextLabel.Opacity = 1d;

            _applyDoingProcessLabelName = boldLabelName;
        }

        /// <summary>
        /// Logs the click with the current page name, then opens the settings window or brings it
        /// to the front.
        /// </summary>
        private void OnClickOpenConfig(object sender, RoutedEventArgs e)
        {
            Logger.AddButtonClickLog(_displayPageName, Properties.Resources.logOperationPageSetting);
            WindowManager.ShowOrActivate<ConfigWindow>();
        }

        /// <summary>
        /// Handles a forward move to the named page. Many cases branch on the current bold label or
        /// on the previous page name, to tell the first pass from the re-apply pass. For example,
        /// reaching InputMailPage while the password label is bold moves the bold to the re-apply
        /// mail label.
        /// </summary>
        public void nextAnimationStart(string displayPageName)
        {
            switch (displayPageName)
            {
                case SelectItemPageName:
                    createCrossFadeAnimation(SelectItemPageName);
                    break;
                // Entering host-name input starts a new application. The invitation rows are
                // restored, the device-note rows are cleared, and the view cross-fades to the
                // application panel with the bold reset to host/port.
                case "InputHostNamePage":
                    BackInvitatePage();
                    Reset_inputDeviceNote();
                    createCrossFadeAnimation(ApplicationPageName);
                    changeBoldLabel(hostPortLabelName);
                    break;
                case "DownloadCertificatePage":
                    changeBoldLabel(caDownloadLabelName);
                    break;
                case "SeletStorageDestinationPage":
                    changeBoldLabel(strageLocationLabelName);
                    break;
                case "InputUserIDPage":
                    Set_inputDeviceNote();
                    // The panel switches to the application panel only when coming from the
                    // approval-confirmation or withdrawn-already panel. From other panels only the
                    // bold moves.
                    if (_displayPageName.Equals(ApprovalConfirmationPageName))
                    {
                        createCrossFadeAnimation(ApplicationPageName);
                    }
                    else if (_displayPageName.Equals(WithdrawnAlradyPageName))
                    {
                        createCrossFadeAnimation(ApplicationPageName);
                    }
                    changeBoldLabel(useridPasswordLabelName);
                    break;
                case "InputMailPage":
                    Set_inputDeviceNote();
                    // A bold password label means the re-apply path, so the re-apply mail label is
                    // bolded instead of the first-pass one.
                    if (_applyDoingProcessLabelName.Equals(PasswordTextBlockName))
                    {
                        changeBoldLabel(ReEmailTextBlockName);
                        break;
                    }
                    changeBoldLabel(emailLabelName);
                    break;
                case "ReasonPage":
                    if (_applyDoingProcessLabelName.Equals(ReEmailTextBlockName))
                    {
                        changeBoldLabel(ReReasonTextBlockName);
                        break;
                    }
                    changeBoldLabel(reasonLabelName);
                    break;
                case "DeviceNotePage":
                case "DeviceNoteAutoPage":
                    // Coming straight from the user-id or password step means no mail or reason
                    // step was shown, so those rows are hidden before the margins are recomputed
                    // from them.
                    if (_applyDoingProcessLabelName.Equals(useridPasswordLabelName)
                        || _applyDoingProcessLabelName.Equals(PasswordTextBlockName))
                    {
                        Hide_manualItem();
                    }
                    adjust_margin_DeviceNoteLabel();
                    // Any re-apply label being bold keeps the flow in the re-apply column, so the
                    // re-apply device-note label is bolded.
                    if (_applyDoingProcessLabelName.Equals(ReReasonTextBlockName)
                        || _applyDoingProcessLabelName.Equals(PasswordTextBlockName)
                        || _applyDoingProcessLabelName.Equals(ReInvitationTextBlockName))
                    {
                        changeBoldLabel(ReDeviceNoteTextBlockName);
                        break;
                    }
                    changeBoldLabel(deviceNoteLabelName);
                    break;
                case "ConfirmPage":
                    if (_applyDoingProcessLabelName.Equals(ReDeviceNoteTextBlockName)
                        || _applyDoingProcessLabelName.Equals(ReReasonTextBlockName))
                    {
                        changeBoldLabel(ReConfirmTextBlockName);
                        break;
                    }
                    changeBoldLabel(confirmLabelName);
                    break;
                case "InvitationPage":
                    // The invitation rows are set up only when coming from password input
                    // (re-apply) or user-id input (first pass). From any other page nothing
                    // changes but the stored previous name.
                    if (_beforeRightPageDisplayPageName.Equals(InputPasswordPageName))
                    {
                        SetInvitatePage();
                        changeBoldLabel(ReInvitationTextBlockName);
                        break;
                    }
                    if (!_beforeRightPageDisplayPageName.Equals("InputUserIDPage"))
                    {
                        break;
                    }
                    SetInvitatePage();
                    changeBoldLabel(invitationLabelName);
                    break;
                case "ApplicationCompletePage":
                    hideLeftPage();
                    break;
                case APIDPageName:
                    createCrossFadeAnimation(APIDPageName);
                    break;
                case ApprovalConfirmationPageName:
                    // After HidePage no panel is visible, so the approval panel is faded in alone
                    // rather than cross-faded.
                    if (_beforeRightPageDisplayPageName.Equals(HidePageName))
                    {
                        showLeftPage(ApprovalConfirmationPageName);
                        break;
                    }
                    createCrossFadeAnimation(ApprovalConfirmationPageName);
                    break;
                case InputPasswordPageName:
                    adjust_margin_DeviceNoteLabel();
                    // From the certificate list, the list panel stays and only its back button and
                    // the bold change.
                    if (_beforeRightPageDisplayPageName.Equals(CertificateListPageName))
                    {
                        (FindName(SelectCertificationPageBackButtonName) as Button).Visibility = Visibility.Hidden;
                        changeBoldLabel(PasswordTextBlockName);
                        break;
                    }
                    // From the re-apply notification, the list panel is hidden, so it is shown
                    // again without a cross-fade.
                    if (_beforeRightPageDisplayPageName.Equals("NotificationReApplyPage"))
                    {
                        showLeftPage(CertificateListPageName);
                        (FindName(SelectCertificationPageBackButtonName) as Button).Visibility = Visibility.Hidden;
                        // The tracked label is set by hand so that changeBoldLabel dims the
                        // select-certification label rather than one from the application panel.
                        _applyDoingProcessLabelName = SelectCertificationTextBlockName;
                        changeBoldLabel(PasswordTextBlockName);
                        break;
                    }
                    // On any other path, the password panel's data is bound first and then the
                    // view cross-fades to it.
                    SetInputPasswordPage();
                    createCrossFadeAnimation(InputPasswordPageName);
                    break;
                case HidePageName:
                    hideLeftPage();
                    break;
                case WithdrawnAlradyPageName:
                    // The withdrawn panel is rebound only when request info is set. Otherwise it
                    // keeps its existing DataContext.
                    if (_ReqestInfo != null)
                    {
                        WithdrawnAlradyPage.DataContext = _ReqestInfo;
                    }
                    // From the select-item or request-list panel there is a visible Grid to fade
                    // out. From elsewhere the panel is faded in alone.
                    if (_displayPageName.Equals(SelectItemPageName) || _displayPageName.Equals(RequestListPageName))
                    {
                        createCrossFadeAnimation(WithdrawnAlradyPageName);
                        break;
                    }
                    showLeftPage(WithdrawnAlradyPageName);
                    break;
                case "ApprovalCompletePage":
                    // A bold invitation label means the invitation rows are showing, so the
                    // standard rows are restored before the panel is hidden.
                    if (_applyDoingProcessLabelName.Equals(invitationLabelName))
                    {
                        BackInvitatePage();
                    }
                    hideLeftPage();
                    break;
                // Returning to the certificate list clears the invitation and device-note setup,
                // shows the back button and bolds select-certification before the cross-fade.
                case CertificateListPageName:
                    BackInvitatePage();
                    Reset_inputDeviceNote();
                    (FindName(SelectCertificationPageBackButtonName) as Button).Visibility = Visibility.Visible;
                    changeBoldLabel(SelectCertificationTextBlockName);
                    createCrossFadeAnimation(CertificateListPageName);
                    break;
                case RequestListPageName:
                    createCrossFadeAnimation(RequestListPageName);
                    break;
                case "NotificationReApplyPage":
                    hideLeftPage();
                    break;
            }
            // Set after the switch, including for names no case matches, so the next call compares
            // against this name.
            _beforeRightPageDisplayPageName = displayPageName;
        }

        /// <summary>
        /// Handles a backward move. The re-apply labels are chosen when the current panel is the
        /// certificate list, and the optional rows are restored depending on which step label was
        /// bold.
        /// </summary>
        public void backAnimationStart(string displayPageName)
        {
            switch (displayPageName)
            {
                case SelectItemPageName:
                    createCrossFadeAnimation(SelectItemPageName);
                    break;
                case "InputHostNamePage":
                    changeBoldLabel(hostPortLabelName);
                    break;
                case "SeletStorageDestinationPage":
                    changeBoldLabel(strageLocationLabelName);
                    break;
                case "InputUserIDPage":
                    // Invitation and device-note steps hid the standard rows, so the rows are
                    // restored according to which step is being left.
                    if (_applyDoingProcessLabelName.Equals(invitationLabelName))
                    {
                        BackInvitatePage();
                    }
                    if (_applyDoingProcessLabelName.Equals(deviceNoteLabelName))
                    {
                        Display_manualItem();
                    }
                    // Margins are recomputed after the rows are restored, since they read those
                    // visibilities.
                    Reset_inputDeviceNote();
                    changeBoldLabel(useridPasswordLabelName);
                    break;
                case "InputMailPage":
                    // The certificate list panel being current means the re-apply column is in
                    // use.
                    if (_displayPageName.Equals(CertificateListPageName))
                    {
                        changeBoldLabel(ReEmailTextBlockName);
                        break;
                    }
                    changeBoldLabel(emailLabelName);
                    break;
                case "ReasonPage":
                    if (_displayPageName.Equals(CertificateListPageName))
                    {
                        changeBoldLabel(ReReasonTextBlockName);
                        break;
                    }
                    changeBoldLabel(reasonLabelName);
                    break;
                case "DeviceNotePage":
                    adjust_margin_DeviceNoteLabel();
                    if (_displayPageName.Equals(CertificateListPageName))
                    {
                        changeBoldLabel(ReDeviceNoteTextBlockName);
                        break;
                    }
                    changeBoldLabel(deviceNoteLabelName);
                    break;
                case "DeviceNoteAutoPage":
                    adjust_margin_DeviceNoteLabel();
                    if (_displayPageName.Equals(CertificateListPageName))
                    {
                        changeBoldLabel(ReDeviceNoteTextBlockName);
                        break;
                    }
                    changeBoldLabel(deviceNoteLabelName);
                    break;
                case "InvitationPage":
                    Reset_inputDeviceNote();
                    if (_displayPageName.Equals(CertificateListPageName))
                    {
                        changeBoldLabel(ReInvitationTextBlockName);
                        break;
                    }
                    changeBoldLabel(invitationLabelName);
                    break;
                case ApprovalConfirmationPageName:
                    createCrossFadeAnimation(ApprovalConfirmationPageName);
                    break;
                case WithdrawnAlradyPageName:
                    createCrossFadeAnimation(WithdrawnAlradyPageName);
                    break;
                case CertificateListPageName:
                    // Only when the previous page was host-name input does the panel change to the
                    // list. Otherwise the list is already current, and only its back button is
                    // shown again.
                    if (_beforeRightPageDisplayPageName.Equals("InputHostNamePage"))
                    {
                        changeBoldLabel(SelectCertificationTextBlockName);
                        createCrossFadeAnimation(CertificateListPageName);
                        break;
                    }
                    (FindName(SelectCertificationPageBackButtonName) as Button).Visibility = Visibility.Visible;
                    changeBoldLabel(SelectCertificationTextBlockName);
                    break;
                case InputPasswordPageName:
                    // Leaving the re-apply invitation or device-note step restores the rows that
                    // step hid, and then the margins are recomputed from them.
                    if (_applyDoingProcessLabelName.Equals(ReInvitationTextBlockName))
                    {
                        BackInvitatePage();
                    }
                    if (_applyDoingProcessLabelName.Equals(ReDeviceNoteTextBlockName))
                    {
                        Display_manualItem();
                    }
                    Reset_inputDeviceNote();
                    changeBoldLabel(PasswordTextBlockName);
                    break;
                case RequestListPageName:
                    createCrossFadeAnimation(RequestListPageName);
                    break;
                case "NotificationReApplyPage":
                    hideLeftPage();
                    break;
            }
            // Same bookkeeping as at the end of nextAnimationStart.
            _beforeRightPageDisplayPageName = displayPageName;
        }

        /// <summary>
        /// Raises startAnimation with the page name as the sender and empty EventArgs, so handlers
        /// read the target page from the sender.
        /// </summary>
        private void OnStartAnimation(string resourceName)
        {
            // The handler is copied to a local first, so a handler removed after the null check
            // cannot cause a call on null.
            EventHandler handler = startAnimation;
            if (handler != null)
            {
                handler(resourceName, new EventArgs());
            }
        }

        /// <summary>
        /// Stores the reference only. It is read when the password panel is bound.
        /// </summary>
        public void getCertificateInfo(CertificateInfo certificateInfo)
        {
            _CertificateInfo = certificateInfo;
        }

        /// <summary>
        /// Stores the reference. The password and withdrawn panels bind to it when it is not null.
        /// </summary>
        public void getRequestInfo(RequestInfo requestInfo)
        {
            _ReqestInfo = requestInfo;
        }

        /// <summary>
        /// Only whether the title is non-empty is kept, and it takes effect at the next
        /// adjust_margin_DeviceNoteLabel call. For example, "" or null hides the device-note rows.
        /// </summary>
        public void setDeviceNoteTitle(string deviceNote_title)
        {
            _isExist_inputDeviceNote = !string.IsNullOrEmpty(deviceNote_title);
        }

        /// <summary>
        /// Clicks during a fade are marked handled and ignored. Otherwise the view goes back to the
        /// request list when the approval or withdrawn panel is showing and more than one request
        /// exists, and to the select-item panel in every other case. Listeners are then told the
        /// target name.
        /// </summary>
        private void OnBackButton(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }

            Logger.AddButtonClickLog(_displayPageName, Properties.Resources.btnBack);

            // _displayPageName names the panel still in place, because a cross-fade sets it only
            // on completion and clicks during a fade are dropped above.
            if (_displayPageName.Equals(ApprovalConfirmationPageName) || _displayPageName.Equals(WithdrawnAlradyPageName))
            {
                if (RequestManager.Instance().RequestCount() > 1)
                {
                    createCrossFadeAnimation(RequestListPageName);
                    OnStartAnimation(RequestListPageName);
                    return;
                }
            }

            // This calls createCrossFadeAnimation directly rather than backAnimationStart, so
            // _beforeRightPageDisplayPageName keeps its earlier value.
            createCrossFadeAnimation(SelectItemPageName);
            OnStartAnimation(SelectItemPageName);
        }

        /// <summary>
        /// Binds the password panel to request info when it is set, and to certificate info
        /// otherwise. The bound date string is reformatted to yyyy/MM/dd and written back into that
        /// object.
        /// </summary>
        private void SetInputPasswordPage()
        {
            if (_ReqestInfo != null)
            {
                RequestInfo requestInfo = _ReqestInfo;
                // DateTime.Parse uses the current culture and throws FormatException on text it
                // cannot read.
                DateTime lastUpdate = DateTime.Parse(requestInfo.LastUpdate);
                requestInfo.LastUpdate = lastUpdate.ToString("yyyy/MM/dd");
                InputPasswordPage.DataContext = requestInfo;
                return;
            }

            // This line is reached only when no request info is stored.
            CertificateInfo certificateInfo = _CertificateInfo;
            DateTime expired = DateTime.Parse(certificateInfo.Expired);
            certificateInfo.Expired = expired.ToString("yyyy/MM/dd");
            InputPasswordPage.DataContext = certificateInfo;
        }

        /// <summary>
        /// Clears the device-note flag and recomputes, which hides both device-note labels and
        /// restores the larger confirm margins.
        /// </summary>
        private void Reset_inputDeviceNote()
        {
            setDeviceNoteTitle("");
            adjust_margin_DeviceNoteLabel();
        }

        /// <summary>
        /// Recomputes the layout with whatever flag setDeviceNoteTitle last left.
        /// </summary>
        private void Set_inputDeviceNote()
        {
            adjust_margin_DeviceNoteLabel();
        }

        /// <summary>
        /// Shows or hides the device-note labels from the flag and places them by bottom margin,
        /// according to how many optional rows above them are visible. Each column has its own base
        /// and step, so callers must set row visibility before calling.
        /// </summary>
        private void adjust_margin_DeviceNoteLabel()
        {
            if (_isExist_inputDeviceNote)
            {
                deviceNoteLabel.Visibility = Visibility.Visible;
                ReDeviceNoteTextBlock.Visibility = Visibility.Visible;
                confirmLabel.Margin = new Thickness(20d, 20d, 20d, 10d);
                ReConfirmTextBlock.Margin = new Thickness(0d, 0d, 0d, 0d);
            }
            else
            {
                deviceNoteLabel.Visibility = Visibility.Hidden;
                ReDeviceNoteTextBlock.Visibility = Visibility.Hidden;
                // The larger bottom margins apply when the device-note row is hidden.
                confirmLabel.Margin = new Thickness(20d, 20d, 20d, 93d);
                ReConfirmTextBlock.Margin = new Thickness(0d, 0d, 0d, 100d);
            }

            // First-pass column: the bottom margin starts at 259 and drops by 83 per visible mail,
            // reason or invitation label. For example, with mail and reason visible and invitation
            // hidden it is 259 - 166 = 93, and with all three visible it is 10.
            double left = 20d;
            double top = 20d;
            double right = 20d;
            double bottom = 259d;
            double step = 83d;

            TextBlock mailLabel = FindName(emailLabelName) as TextBlock;
            TextBlock reasonText = FindName(reasonLabelName) as TextBlock;
            TextBlock invitationText = FindName(invitationLabelName) as TextBlock;
            if (mailLabel.Visibility == Visibility.Visible)
            {
                bottom -= step;
            }
            if (reasonText.Visibility == Visibility.Visible)
            {
                bottom -= step;
            }
            if (invitationText.Visibility == Visibility.Visible)
            {
                bottom -= step;
            }
            deviceNoteLabel.Margin = new Thickness(left, top, right, bottom);

            // Re-apply column: the bottom margin starts at 300 and drops by 100 per visible row.
            // For example, two visible rows give 100 and three give 0.
            left = 0d;
            top = 0d;
            right = 0d;
            bottom = 300d;
            step = 100d;

            TextBlock reMailText = FindName(ReEmailTextBlockName) as TextBlock;
            TextBlock reReasonText = FindName(ReReasonTextBlockName) as TextBlock;
            TextBlock reInvitationText = FindName(ReInvitationTextBlockName) as TextBlock;
            if (reMailText.Visibility == Visibility.Visible)
            {
                bottom -= step;
            }
            if (reReasonText.Visibility == Visibility.Visible)
            {
                bottom -= step;
            }
            if (reInvitationText.Visibility == Visibility.Visible)
            {
                bottom -= step;
            }
            ReDeviceNoteTextBlock.Margin = new Thickness(left, top, right, bottom);
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps each row's layout space, and
        /// adjust_margin_DeviceNoteLabel later reads these visibilities.
        /// </summary>
        private void ChangeVisibility_manualItem(bool tl_fVisible)
        {
            Visibility visibility = tl_fVisible ? Visibility.Visible : Visibility.Hidden;

            (FindName(emailLabelName) as TextBlock).Visibility = visibility;
            (FindName(reasonLabelName) as TextBlock).Visibility = visibility;
            (FindName(confirmLabelName) as TextBlock).Visibility = visibility;
            (FindName(ReEmailTextBlockName) as TextBlock).Visibility = visibility;
            (FindName(ReReasonTextBlockName) as TextBlock).Visibility = visibility;
            (FindName(ReConfirmTextBlockName) as TextBlock).Visibility = visibility;
        }

        /// <summary>
        /// Shows the mail, reason and confirm labels in both columns.
        /// </summary>
        private void Display_manualItem()
        {
            ChangeVisibility_manualItem(true);
        }

        /// <summary>
        /// Hides the mail, reason and confirm labels in both columns.
        /// </summary>
        private void Hide_manualItem()
        {
            ChangeVisibility_manualItem(false);
        }

        /// <summary>
        /// Hides the standard rows and shows the invitation label in both columns. The margins are
        /// not recomputed here.
        /// </summary>
        private void SetInvitatePage()
        {
            Hide_manualItem();
            TextBlock invitationText = FindName(invitationLabelName) as TextBlock;
            TextBlock reInvitationText = FindName(ReInvitationTextBlockName) as TextBlock;
            invitationText.Visibility = Visibility.Visible;
            reInvitationText.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reverses SetInvitatePage: the standard rows are shown again and both invitation labels
        /// are hidden.
        /// </summary>
        private void BackInvitatePage()
        {
            Display_manualItem();
            TextBlock invitationText = FindName(invitationLabelName) as TextBlock;
            TextBlock reInvitationText = FindName(ReInvitationTextBlockName) as TextBlock;
            invitationText.Visibility = Visibility.Hidden;
            reInvitationText.Visibility = Visibility.Hidden;
        }
    }
}
