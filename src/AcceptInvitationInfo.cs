namespace keymanagerV2win
{
    /// <summary>
    /// Result of Connection.StartAcceptInvitation.
    /// </summary>
    public class AcceptInvitationInfo
    {
        /// <summary>
        /// Empty when the server asks for no device note.
        /// </summary>
        public string deviceNoteTitle { get; set; }

        public string deviceNoteValue { get; set; }
    }
}
