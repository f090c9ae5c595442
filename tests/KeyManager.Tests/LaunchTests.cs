using System;
using System.Reflection;
using System.Web;
using keymanagerV2win.Properties;
using myEncrypter;
using Xunit;

namespace keymanagerV2win
{
    /// <summary>
    /// The /notify option and the URL scheme that the client is started with.
    /// </summary>
    public class LaunchTests : StandInTest
    {
        const string code = "0123456789abcdef";

        [Fact]
        public void NotifyFindsTheCertificateByID()
        {
            Write("certificates", Certificate("12 34 56", "ca.test:443", "carol", "user", "0102", DateTime.Now.AddDays(10), 30));

            CertificateInfo known = CertificateManager.Instance().GetCertificateInfoInTheID("12 34 56");
            Assert.Equal("12 34 56", known.ID);
            Assert.Equal(Resources.commonUser, known.Type);
            // An unknown ID gives back an object whose ID is null, not a null reference.
            Assert.Null(CertificateManager.Instance().GetCertificateInfoInTheID("65 43 21").ID);
        }

        static string Link(string command, string parameters)
        {
            // Reads the private static key through reflection so the link is encrypted with the
            // key the parser decrypts with; the encrypted parameters are then URL-encoded, and
            // code goes in clear as its own query value.
            string key = (string)typeof(myAes256CbcEncrypter).GetField("str_AES_Key_256", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return "talvora-km://" + command + "?" + HttpUtility.UrlEncode(myAes256CbcEncrypter.Encrypt(parameters, code, key)) + "&code=" + code;
        }

        static C_Launched_if Parse(string link)
        {
            // C_Launched_if reads the link from App.CommandLineArgs, so it is set before Init and
            // Parse run.
            App.CommandLineArgs = new[] { link };
            C_Launched_if launched = new C_Launched_if();
            launched.Init();
            launched.Parse();
            return launched;
        }

        [Fact]
        public void UrlSchemeGivesTheDecryptedParameters()
        {
            Write("certificates",
                Certificate(new string('B', 40), "ca.test:8443", "dave", "computer", "0A1B", DateTime.Now.AddDays(90), 30),
                Certificate(new string('C', 40), "ca.test:8443", "dave", "computer", "0C1D", DateTime.Now.AddDays(90), 30));

            // The sn value 0a1b picks the certificate with serial 0A1B, so the thumbprint is the
            // one of Bs; %40 in the password decodes to @, and store2 selects the computer store.
            C_Launched_if launched = Parse(Link("Interactive", "host=ca.test&https-port=8443&user=dave&password=p%40ss&store=store2&sn=0a1b"));
            Assert.True(launched.IsURLscheme());
            Assert.False(launched.IsExist_Error(), launched.GetError());
            Assert.Equal("ca.test", launched.GetHost());
            Assert.Equal("8443", launched.GetHTTPSport());
            Assert.Equal("dave", launched.GetUserID());
            Assert.Equal("p@ss", launched.GetPassword());
            Assert.True(launched.IsComputerStore());
            Assert.Equal(code, launched.GetInvitationCode());
            Assert.Equal(new string('B', 40), launched.GetThumbprint());
        }

        [Fact]
        public void UrlSchemeErrors()
        {
            // Three failing links in turn: one with no user, one with the unknown command Other,
            // and one whose sn matches no certificate, since this test writes none.
            Assert.Equal(Resources.URLschemeMissingParameter, Parse(Link("Interactive", "host=ca.test&password=pw&store=store1")).GetError());
            Assert.Equal(Resources.URLschemeUnknownCommand, Parse(Link("Other", "host=ca.test&user=dave&store=store1")).GetError());
            Assert.Equal(Resources.URLschemeNotExistSerialNumberValue, Parse(Link("Interactive", "host=ca.test&user=dave&store=store1&sn=FFFF")).GetError());
        }
    }
}
