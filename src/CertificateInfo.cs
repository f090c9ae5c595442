namespace keymanagerV2win
{
    /// <summary>
    /// One certificate of the key, as KeyManagerCtrl.dll returns it in JSON. CertificateManager
    /// fills the display members (Type text, expiry flags, serial and issuer) after reading it.
    /// </summary>
    public class CertificateInfo
    {
        /// <summary>
        /// Thumbprint of the certificate. Null when the certificate was not found.
        /// </summary>
        public string ID { get; set; }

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

        public string SerialNumber { get; set; }

        public string SerialNumberHex { get; set; }

        /// <summary>
        /// Expiry date text that DateTime.Parse reads; some pages overwrite it with display text.
        /// </summary>
        public string Expired { get; set; }

        public string issuedDate { get; set; }

        public string issuer { get; set; }

        /// <summary>
        /// Notify when the certificate has expired.
        /// </summary>
        public bool ExpiredNotification { get; set; }

        /// <summary>
        /// Notify DaysBeforeExpired days before the certificate expires.
        /// </summary>
        public bool BeforeExpiration { get; set; }

        public uint DaysBeforeExpired { get; set; }

        /// <summary>
        /// true while a request for renewing this certificate is pending.
        /// </summary>
        public bool InRequestList { get; set; }

        /// <summary>
        /// "true" while the certificate has not expired, else "false".
        /// </summary>
        public string isEnabledCertificate { get; set; }

        /// <summary>
        /// "true" once the notice period before expiry has begun, else "false".
        /// </summary>
        public string IsExpiring { get; set; }

        public bool isExpanded { get; set; }

        public bool IsDeletePossible { get; set; }
    }
}
