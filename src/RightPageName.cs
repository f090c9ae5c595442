/*
 * Holds the fixed names of the pages shown in the right-hand area as string constants, so every
 * reference to a page uses one spelling. Being const, each value is copied into the code that
 * reads it when that code is compiled, so changing a value means rebuilding that code.
 */
using System;


namespace keymanagerV2win
{
    static class RightPageName
    {
        public const String SelectItemPageName = "SelectItemPage";
        public const String NotificationReApplyPageName = "NotificationReApplyPage";
        public const String APIDPageName = "APIDPage";
        /// <summary>
        /// Other code sees only the value, not the constant's name: this one holds
        /// "InputHostNamePage", and DownloadCAPageName below holds "DownloadCertificatePage".
        /// </summary>
        public const String InputHostPageName = "InputHostNamePage";
        public const String DownloadCAPageName = "DownloadCertificatePage";
        public const String SelectStragePageName = "SeletStorageDestinationPage";
        public const String InputUserIDPageName = "InputUserIDPage";
        public const String InputMailPageName = "InputMailPage";
        public const String ReasonPageName = "ReasonPage";
        public const String ConfirmPageName = "ConfirmPage";
        public const String InvitationPageName = "InvitationPage";
        public const String ApplicationCompletePageName = "ApplicationCompletePage";
        public const String ProcedurePageName = "ProcedurePage";
        public const String ProcedureCompletePageName = "ProcedureCompletePage";
        /// <summary>
        /// This is a page name of its own, separate from both ProcedureCompletePageName and
        /// DeviceNotePageName.
        /// </summary>
        public const String ProcedureCompleteAndDeviceNotePageName = "ProcedureCompleteAndDeviceNotePage";
        public const String ApprovalConfirmationPageName = "ApprovalConfimationPage";
        public const String InputPasswordPageName = "InputPasswordPage";
        public const String WithdrawnAlradyPageName = "WithdrawnAlradyPage";
        public const String ApprovalCompletePageName = "ApprovalCompletePage";
        public const String CertificateListPageName = "CertificateListPage";
        public const String RequestListPageName = "RequestListPage";
        public const String DeviceNotePageName = "DeviceNotePage";
        public const String DeviceNoteAutoPageName = "DeviceNoteAutoPage";
    }
}
