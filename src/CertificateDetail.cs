namespace keymanagerV2win
{
    /// <summary>
    /// Details of a certificate in its store, as Connection.GetDetailCertificate reads them.
    /// </summary>
    public class CertificateDetail
    {
        /// <summary>
        /// false when the certificate is not in the store; message then says why.
        /// </summary>
        public bool isExist { get; set; }

        public string message { get; set; }

        /// <summary>
        /// The serial in byte pairs split by spaces.
        /// </summary>
        public string SerialNumber { get; set; }

        public string SerialNumberHex { get; set; }

        public string NotBefore { get; set; }

        public string issuer { get; set; }
    }
}
