/*
 * Seeds four certificates dated relative to now and checks the order CertificateManager lists them
 * in and their string flags for enabled and expiring.
 */
using System;
using System.Linq;
using Xunit;

namespace keymanagerV2win
{
    /// <summary>
    /// The expiry rules of CertificateManager, with certificates dated relative to now.
    /// </summary>
    public class CertificateManagerTests : StandInTest
    {
        [Fact]
        public void ExpiryRules()
        {
            DateTime now = DateTime.Now;
            Write("certificates",
                Certificate("notYet", "ca.test:443", "u", "user", "04", now.AddDays(40), 30),
                Certificate("expired", "ca.test:443", "u", "user", "01", now.AddDays(-1), 30),
                Certificate("expiring", "ca.test:443", "u", "user", "02", now.AddDays(10), 30),
                Certificate("outOfRange", "ca.test:443", "u", "user", "03", now.AddDays(10), 121));

            var certificates = CertificateManager.Instance().CertificateItems();
            // Listed by expiry date, earliest first, so the one 40 days out comes last.
            Assert.Equal(new[] { "expired", "expiring", "outOfRange", "notYet" }, certificates.Select(c => c.ID));
            var byID = certificates.ToDictionary(c => c.ID);
            Assert.Equal(("false", "true"), (byID["expired"].isEnabledCertificate, byID["expired"].IsExpiring));
            Assert.Equal(("true", "true"), (byID["expiring"].isEnabledCertificate, byID["expiring"].IsExpiring));
            // Expiry in 10 days with a 121-day notice period gives "false", while the same expiry
            // with 30 days gives "true".
            Assert.Equal(("true", "false"), (byID["outOfRange"].isEnabledCertificate, byID["outOfRange"].IsExpiring));
            Assert.Equal(("true", "false"), (byID["notYet"].isEnabledCertificate, byID["notYet"].IsExpiring));
        }
    }
}
