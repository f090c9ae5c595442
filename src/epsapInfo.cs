namespace keymanagerV2win
{
    /// <summary>
    /// Endpoint information of the enrollment server.
    /// </summary>
    public class epsapInfo
    {
        /// <summary>
        /// epsapInfoValue.application or epsapInfoValue.invitation.
        /// </summary>
        public string serviceMode { get; set; }
    }
}
