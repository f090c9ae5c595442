/*
 * Edits one certificate's expiry notification settings: notify once expired, notify ahead of
 * expiry, and how many days ahead. The constructor copies the certificate's values into two check
 * boxes and a day text box. The OK handler writes the chosen values through the native
 * setSettingNotifyValue only when they differ from the certificate's, then closes the window. The
 * other handlers keep the day count a whole number from 1 to 120, and the day controls are enabled
 * only while the ahead-of-expiry box is checked.
 */
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;

using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace keymanagerV2win
{
	/// <summary>
	/// NotifySettingWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class NotifySettingWindow : Window
	{
		// 証明書通知設定用DLLのインポート
		[DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setSettingNotifyValue(string tc_pszCertificateID, bool tl_fDoNotify_CertIsExpired, bool tl_fDoNotify_CertWillExpire,long tl_nDays_CertWillExpire);

		/// <summary>
		/// Certificate whose settings are shown; kept so the OK handler can compare against its
		/// stored values and pass its ID to the native call.
		/// </summary>
		CertificateInfo _Certificate;
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public NotifySettingWindow(CertificateInfo Certificate)
        {
			InitializeComponent();

			_Certificate = Certificate;

			// The three stored values are read here to fill the controls; isChangedNotifySetting
			// later reads them again from the same certificate object.
			bool IsCertIsExpired = Certificate.ExpiredNotification;
			bool IsCertWillExpired = Certificate.BeforeExpiration;
			uint cWD = Certificate.DaysBeforeExpired;

			TextBox inputTextBox = (TextBox)FindName("NotificationBeforeDayTextBox");

			CheckBox NC = (CheckBox)FindName("NotificationCheckBox");
            CheckBox WNC = (CheckBox)FindName("WillNotificationCheckBox");

            NC.IsChecked = IsCertIsExpired;
            WNC.IsChecked = IsCertWillExpired;


			// The uint day count is shown as decimal text, the same form the day handlers parse
			// back with int.Parse.
			inputTextBox.Text = cWD.ToString();

			// 前回値に応じて有効無効を切り替える
			SetWillExpiredSettingEnable(IsCertWillExpired);
		}
		/// <summary>
		/// Notification設定変更チェック
		/// </summary>
		///
		///<param name="isNotification">有効期限を過ぎた時に通知</param>
		///<param name="isWillNotification">期限前に通知</param>
		///<param name="notifyDays">通知日を</param>
		///
		/// <returns>変更があった場合はtrue</returns>
		private bool isChangedNotifySetting(bool isNotification, bool isWillNotification, int notifyDays)
        {
			// Returns false only when all three values equal the certificate's stored ones; one
			// difference is enough for true. For example, stored true, false, 30 against chosen
			// true, false, 31 gives true.
			CertificateInfo Certificate = _Certificate;
			bool isNotificationBefore = Certificate.ExpiredNotification;
			bool isWillNotificationBefore = Certificate.BeforeExpiration;
			uint notifyDaysBefore = Certificate.DaysBeforeExpired;

			// notifyDays is an int and notifyDaysBefore a uint, so both are widened to long before
			// they are compared.
			if ((isNotificationBefore == isNotification) && (isWillNotificationBefore == isWillNotification) && (notifyDays == notifyDaysBefore))
            {
				return false;
			}

			return true;
		}

        /// <summary>
        /// チェックボックスのチェックに応じて期限日の入力欄を無効にする
        /// </summary>
        /// 
        /// <param name="isEnabled"></param>
        /// 
        private void SetWillExpiredSettingEnable(bool isEnabled)
        {

            // 関連コントロールのオブジェクト取得
            var inputTextBox = this.FindName("NotificationBeforeDayTextBox") as TextBox;
            var inputTextBoxUp = this.FindName("NotificationDayUpButton") as Button;
            var inputTextBoxDown = this.FindName("NotificationDayDownButton") as Button;

            // If any of the three controls is not found under its name, none of them is changed.
            if (inputTextBox != null && inputTextBoxUp != null && inputTextBoxDown != null)
            {
                inputTextBox.IsEnabled = isEnabled;
                inputTextBoxUp.IsEnabled = isEnabled;
                inputTextBoxDown.IsEnabled = isEnabled;
            }
        }

        private void OnNotifyClicked(object sender, RoutedEventArgs e)
        {
            CheckBox WNC = (CheckBox)FindName("WillNotificationCheckBox");
            // Only the ahead-of-expiry box drives the day controls; the expired box has no effect
            // on them.
            SetWillExpiredSettingEnable(WNC.IsChecked == true);
        }

        private void OnOKButton(object sender, RoutedEventArgs e)
        {
            CheckBox NC = (CheckBox)FindName("NotificationCheckBox");
            CheckBox WNC = (CheckBox)FindName("WillNotificationCheckBox");
            TextBox inputTextBox = (TextBox)FindName("NotificationBeforeDayTextBox");
            bool isNotification = NC.IsChecked == true;
            bool isWillNotification = WNC.IsChecked == true;
            int notifyDays = int.Parse(inputTextBox.Text);

            // Saved only when a value differs from the certificate's own.
            if (isChangedNotifySetting(isNotification, isWillNotification, notifyDays))
            {
                // The int day count is passed to a long parameter, and the bools are marshaled by
                // default as 4-byte Win32 BOOL values.
                setSettingNotifyValue(_Certificate.ID, isNotification, isWillNotification, notifyDays);
            }
            // The window closes whether or not anything was saved.
            Close();
        }

        private void OnDayUp(object sender, RoutedEventArgs e)
        {

            // The click is logged under the individual certificate notification page name, which
            // Logger maps to its own label.
            Logger.AddButtonClickLog("IndividualCertNotificationPage", "up");

            var notificationDayTextBox = this.FindName("NotificationBeforeDayTextBox") as TextBox;

            var DayNumber = int.Parse(notificationDayTextBox.Text);

            // Stops at 120, the same ceiling the text-changed handler enforces; at 120 a click
            // changes nothing.
            if (DayNumber < 120)
            {
                DayNumber = DayNumber + 1;
                notificationDayTextBox.Text = DayNumber.ToString();
            }
        }

        private void OnDayDown(object sender, RoutedEventArgs e)
        {
            Logger.AddButtonClickLog("IndividualCertNotificationPage","down");

            var notificationDayTextBox = this.FindName("NotificationBeforeDayTextBox") as TextBox;

            var DayNumber = int.Parse(notificationDayTextBox.Text);

            // Stops at 1, the lowest value the text-changed handler allows; at 1 a click changes
            // nothing.
            if (DayNumber > 1)
            {
                DayNumber =  DayNumber - 1;
                notificationDayTextBox.Text = DayNumber.ToString();
            }
        }

        private void NotificationBeforeDayTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //半角数初期以外を無効にする
            Regex regex = new Regex("^[0-9]+$");
            // Typed text is kept only if it is made of the characters 0-9 alone.
            e.Handled = !regex.IsMatch(e.Text);

        }

        private void NotificationBeforeDayTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space never reaches PreviewTextInput, so it is stopped at key-down.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
        //貼り付けで空、0 未満、文字列含むは入力禁止
        private void NotificationBeforeDayTextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The text as it stands after the paste is checked. "0" passes here and becomes "1",
            // and anything over 120 becomes "120" in the text-changed handler.
            // Non-text clipboard content is not blocked here.
            if (e.Command == ApplicationCommands.Paste)
            {
                IDataObject retrievedData = Clipboard.GetDataObject();
                //クリップボードのデータがテキスト形式なら
                if (retrievedData != null && retrievedData.GetDataPresent(DataFormats.Text))
                {
                    //貼り付けた後のテキストを取得
                    TextBox textBox = sender as TextBox;
                    // Builds the text as it would be after the paste by replacing the selection
                    // with the clipboard text; for example, text 12 with the caret after the 1 and
                    // clipboard 5 gives 152.
                    string text = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, Clipboard.GetText());
                    // 文字列であったら数値判断をスルー。
                    e.Handled = !int.TryParse(text, out _) || int.Parse(text) < 0;
                }
            }
        }

     

          //入力値が空か0だった場合は1とし、120を超えていた場合120に変換。
        private void ChangedWillNotificationDay(object sender, TextChangedEventArgs e)
        {
            var notificationDayTextBox = sender as TextBox;
            // Writing Text inside this handler raises TextChanged again; the replacement values 1
            // and 120 pass both checks, so the second call changes nothing.
            if (notificationDayTextBox.Text == null || notificationDayTextBox.Text.Length <= 0 || notificationDayTextBox.Text.Equals("0"))
            {
                notificationDayTextBox.Text = "1";
                return;
            }

            // For example, 150 becomes 120, while 45 is left as typed.
            if (int.Parse(notificationDayTextBox.Text) > 120)
            {
                notificationDayTextBox.Text = "120";
            }
        }

    }
}
