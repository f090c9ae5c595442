namespace keymanagerV2win
{
    /// <summary>
    /// One certificate request, as KeyManagerCtrl.dll returns it in JSON.
    /// </summary>
    public class RequestInfo
    {
        public string Requestid { get; set; }

        /// <summary>
        /// Enrollment server as "host:port".
        /// </summary>
        public string Host { get; set; }

        public string UserID { get; set; }

        /// <summary>
        /// "user" or "computer" from the native side; replaced by Resources.commonUser or
        /// Resources.commonComputer for display.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// One of the State texts: requested, approved, rejected, dropped or failure.
        /// </summary>
        public string State { get; set; }

        public string LastUpdate { get; set; }
    }
}
