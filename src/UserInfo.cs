namespace keymanagerV2win
{
    /// <summary>
    /// Logon result of the enrollment server.
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// One of the State texts: ready, requested, approved, rejected, dropped or failure.
        /// </summary>
        public string state { get; set; }

        /// <summary>
        /// epsapInfoValue.application or epsapInfoValue.invitation.
        /// </summary>
        public string serviceMode { get; set; }

        public string mailAddress { get; set; }

        /// <summary>
        /// Empty when the server asks for no device note.
        /// </summary>
        public string deviceNoteTitle { get; set; }

        public string deviceNoteValue { get; set; }
    }
}
