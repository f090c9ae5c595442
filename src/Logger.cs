/*
 * Formats log messages about user operations, screen changes and debugging, and passes each one to
 * the native addLog function in KeyManagerCtrl.dll together with a numeric level. Button-click and
 * screen-transition entries first turn an internal page or tab name into its log label through
 * OperationPage. OperationPage looks the name up among the private constants at the end of the
 * class and returns the matching resource string. The format strings and labels all come from the
 * Resources class, so their wording is changed there and not here.
 */
using keymanagerV2win.Properties;
using System;
using System.Runtime.InteropServices;

namespace keymanagerV2win
{
    public static class Logger
    {
        // ログ出力用DLLのインポート
        [DllImport("KeyManagerCtrl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void addLog(uint tl_level, String tc_pszMessage);
        /// <summary>
        /// ユーザ操作ログの出力
        /// </summary>
        /// 
        /// <param name="level">ログレベルを指定する</param>
        /// 
        /// <param name="page">ユーザの操作があった画面（ページ）の名称。</param>
        /// <param name="obj">ログ種別と操作対象の名称。</param>
        /// <param name="action">具体的なユーザ操作（クリック・選択・入力・フォーカスなど）。</param>
        /// 
        public static void AddUILog(uint level, string page, string obj, string action)
        {
                // Unlike the button and transition logs, page is used as given and is not mapped
                // through OperationPage, and the caller chooses the level.
                var message = string.Format(Resources.logUIFormat, page, obj, action);
            // The string is marshaled to the native side as an ANSI string, as the import
            // declares.
            addLog(level, message);    
        }

        /// <summary>
        /// ボタン押下ログを出力する。
        /// </summary>
        /// 
        /// <param name="page">押下されたボタンの画面名称。</param>
        /// <param name="obj">ボタンの名称。</param>
        /// 
        public static void AddButtonClickLog(string page, string obj)
        {
            // The same UI format as AddUILog is filled with the mapped page label, the raw button
            // name and the fixed button-click action text; for example, page
            // IndividualCertNotificationPage and obj up give the logOperationPageIndividualCert
            // label together with up.
            var message = string.Format(Resources.logUIFormat,  OperationPage(page), obj, Resources.logOperationButtonClick);
            // Level 0 is fixed here and in AddScreenTransitionLog.
            addLog(0, message);
        }

        /// <summary>
        /// 画面遷移ログを出力する。
        /// </summary>
        /// 
        /// <param name="page">遷移前の画面の名称。</param>
        /// <param name="nextPage">遷移後の画面の名称。</param>
        /// 
        public static void AddScreenTransitionLog(string page, string nextPage)
        {
            // Both names are mapped, so a name not listed in OperationPage leaves an empty slot in
            // the message rather than failing.
            var message = string.Format(Resources.logScreenTransitionFormat, OperationPage(page), OperationPage(nextPage));
            addLog(0, message);
        }

        /// <summary>
        /// DEBUGログを出力する
        /// </summary>
        /// <param name="message">デバック用の文言</param>
        /// <param name="status">文言によって使い分ける</param>
        /// 
        public static void DebugLog(string message, int status)
        {
            // Any status other than START or FINISH leaves the message unchanged.
            var debug_message = message;
            switch (status)
            {
                case (int)DebugStatus.START:
                    // The prefix is joined with no separator, so message Init becomes StartInit.
                    debug_message = "Start" + message;
                    break;
                case (int)DebugStatus.FINISH:
                    debug_message = "Finish" + message;
                    break;
                default:
                    break;
            }
            // Every debug message is written at level 3, whatever the status.
            addLog(3, debug_message);
        }

        /// <summary>
        /// Passes a caller-built message straight to the native function, with no formatting or
        /// page mapping.
        /// </summary>
        public static void AddLog(uint level, string message)
        {
            addLog(level, message);
        }

        /// <summary>
        /// Maps an internal page or tab name to its log label by exact, case-sensitive comparison
        /// with the constants below.
        /// </summary>
        private static string OperationPage(string displayName)
        {
            // This empty default is returned for null or any unlisted name, so callers get an
            // empty label instead of an exception.
            string ret = "";
            switch (displayName) {
                case SelectItemPageName:
                    ret = Resources.logOperationPageTop;
                    break;
                case NotificationReApplyPageName:
                    ret = Resources.logOperationPageNotificationReApply;
                    break;
                case InputHostPageName:
                    ret = Resources.logOperationPageInputHost;
                    break;
                case DownloadCAPageName:
                    ret = Resources.logOperationPageCADownload;
                    break;
                case SelectStragePageName:
                    ret = Resources.logOperationPageStrageSelect;
                    break;
                case InputUserIDPageName:
                    ret = Resources.logOperationPageInputUserIDPassword;
                    break;
                case InvitationPageName:
                    ret = Resources.logOperationPageInvitation;
                    break;
                case InputMailPageName:
                    ret = Resources.logOperationPageInputMail;
                    break;
                case ReasonPageName:
                    ret = Resources.logOperationPageInputReason;
                    break;
                // The manual and automatic device note pages share one label.
                case DeviceNotePageName:
                case DeviceNoteAutoPageName:
                    ret = Resources.logOperationPageDeviceNote;
                    break;
                case ConfirmPageName:
                    ret = Resources.logOperationPageConfirm;
                    break;
                case ApplicationCompletePageName:
                    ret = Resources.logOperationPageApplyComplete;
                    break;
                case ProcedurePageName:
                    ret = Resources.logOperationPageProcedure;
                    break;
                // Both procedure-complete variants log under the same label.
                case ProcedureCompletePageName:
                case ProcedureCompleteAndDeviceNotePageName:
                    ret = Resources.logOperationPageProcedureComplete;
                    break;
                case InputPasswordPageName:
                    ret = Resources.logOperationPageInputPassword;
                    break;
                case ApprovalCompletePageName:
                    ret = Resources.logOperationPageApprovalComplete;
                    break;
                case APIDPageName:
                    ret = Resources.logOperationPageAPID;
                    break;
                case ApprovalConfirmationPageName:
                    ret = Resources.logOperationPageApprovalConf;
                    break;
                case WithdrawnAlradyPageName:
                    ret = Resources.logOperationPageWithdrawn;
                    break;
                case CertificateListPageName:
                    ret = Resources.logOperationPageApplyCertList;
                    break;
                case RequestListPageName:
                    ret = Resources.logOperationPageReqestList;
                    break;
                // The settings cases match tab item names, plus the individual certificate
                // notification page.
                case SettingCertificateListTabItem:
                    ret = Resources.logOperationPageSettingCertList;
                    break;
                case SettingNotificationSettingTabItem:
                    ret = Resources.logOperationPageNotificationSetting;
                    break;
                case SettingDetailedInformationTabItem:
                    ret = Resources.logOperationPageDetailedInfo;
                    break;
                case SettingProductInformationTabItem:
                    ret = Resources.logOperationPageProductInfo;
                    break;
                case SettingIndividualCertNotificationPage:
                    ret = Resources.logOperationPageIndividualCert;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Each value is the exact string callers pass in, and the switch compares against the
        /// value, not the constant's name; several values are spelled differently from their names,
        /// such as SeletStorageDestinationPage and ApprovalConfimationPage, and must stay as
        /// written to keep matching.
        /// </summary>
        private const string SelectItemPageName = "SelectItemPage";
        private const string NotificationReApplyPageName = "NotificationReApplyPage";

        private const string InputHostPageName = "InputHostNamePage";
        private const string DownloadCAPageName = "DownloadCertificatePage";
        private const string SelectStragePageName = "SeletStorageDestinationPage";
        private const string InputUserIDPageName = "InputUserIDPage";
        private const string InvitationPageName = "InvitationPage";
        private const string InputMailPageName = "InputMailPage";
        private const string ReasonPageName = "ReasonPage";
        private const string DeviceNotePageName = "DeviceNotePage";
        private const string DeviceNoteAutoPageName = "DeviceNoteAutoPage";
        private const string ConfirmPageName = "ConfirmPage";
        private const string ApplicationCompletePageName = "ApplicationCompletePage";
        private const string ProcedurePageName = "ProcedurePage";
        private const string ProcedureCompletePageName = "ProcedureCompletePage";
        private const string ProcedureCompleteAndDeviceNotePageName = "ProcedureCompleteAndDeviceNotePage";
        private const string InputPasswordPageName = "InputPasswordPage";
        private const string ApprovalCompletePageName = "ApprovalCompletePage";
        private const string APIDPageName = "APIDPage";
        private const string ApprovalConfirmationPageName = "ApprovalConfimationPage";
        private const string WithdrawnAlradyPageName = "WithdrawnAlradyPage";

        private const string CertificateListPageName = "CertificateListPage";
        private const string RequestListPageName = "RequestListPage";

        private const string SettingCertificateListTabItem = "CertificateListTabItem";
        private const string SettingNotificationSettingTabItem = "NotificationSettingTabItem";
        private const string SettingDetailedInformationTabItem = "DetailedInformationTabItem";
        private const string SettingProductInformationTabItem = "ProductInformationTabItem";
        /// <summary>
        /// This value is the page name that NotifySettingWindow passes to AddButtonClickLog for its
        /// up and down buttons.
        /// </summary>
        private const string SettingIndividualCertNotificationPage = "IndividualCertNotificationPage";

    }
}
