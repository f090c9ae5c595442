using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using keymanagerV2win.Properties;
using Xunit;

namespace keymanagerV2win
{
    /// <summary>
    /// The settings window and the per-certificate notification dialog, the log and the APID page.
    /// </summary>
    public class SettingsTests : StandInTest
    {
        /// <summary>
        /// Reads the notification defaults as ConfigWindow.SetNotificationSettingPage does.
        /// </summary>
        static (bool, bool, int) NotifyDefaults()
        {
            // The native call writes through three raw pointers, so the test owns the unmanaged
            // buffers: one byte per flag and a larger block whose first four bytes are read as the
            // day count.
            IntPtr expired = Marshal.AllocHGlobal(1), willExpire = Marshal.AllocHGlobal(1), days = Marshal.AllocHGlobal(1024);
            WindowCalls.getSettingNotifyDefaultValue(expired, willExpire, days);
            // A flag counts as true only when its byte is exactly 1; the values are copied out
            // before the buffers are freed.
            var values = (Marshal.ReadByte(expired) == 1, Marshal.ReadByte(willExpire) == 1, Marshal.ReadInt32(days));
            Marshal.FreeHGlobal(expired);
            Marshal.FreeHGlobal(willExpire);
            Marshal.FreeHGlobal(days);
            return values;
        }

        [Fact]
        public void NotificationDefaultsAndProxyFlag()
        {
            // A fresh folder yields both notifications on with 30 days, and the setter's values
            // are what the next read returns.
            Assert.Equal((true, true, 30), NotifyDefaults());
            WindowCalls.setSettingNotifyDefaultValue(false, true, 45);
            Assert.Equal((false, true, 45), NotifyDefaults());

            // The proxy flag comes back as a byte, 0 before it is set and 1 after.
            Assert.Equal(0, WindowCalls.getNotUseProxyServerFlag());
            WindowCalls.setNotUseProxyServerFlag(true);
            Assert.Equal(1, WindowCalls.getNotUseProxyServerFlag());
        }

        [Fact]
        public void CertificateNotificationSetting()
        {
            Write("certificates", Certificate(new string('A', 40), "ca.test:443", "carol", "user", "0102", DateTime.Now.AddDays(200), 30));

            // Settings are addressed by certificate ID; with a single certificate written, item 0
            // is the one that was changed.
            WindowCalls.setSettingNotifyValue(new string('A', 40), false, true, 60);
            CertificateInfo certificate = CertificateManager.Instance().CertificateItems()[0];
            Assert.False(certificate.ExpiredNotification);
            Assert.True(certificate.BeforeExpiration);
            Assert.Equal(60u, certificate.DaysBeforeExpired);
        }

        [Fact]
        public void CustomConfigWithAndWithoutFile()
        {
            // With no customConf file the fields keep their defaults: empty host, port 80, host
            // not read-only and mail button visible. Once the file exists, its JSON values replace
            // them.
            CustomConfig defaults = connection.GetCustomConfig();
            Assert.True(string.IsNullOrEmpty(defaults.Host));
            Assert.Equal("80", defaults.HttpPort);
            Assert.Equal("no", defaults.IsReadonlyHost);
            Assert.Equal("yes", defaults.IsVisibilityMailButton);

            Write("customConf", "{\"Host\":\"ca.test:8443\",\"HttpPort\":\"8080\",\"IsReadonlyHost\":\"yes\",\"IsUsingUserStrage\":\"yes\",\"IsUsingComputerStrage\":\"no\",\"IsVisibilityCopyButton\":\"no\",\"IsVisibilityMailButton\":\"yes\"}");
            CustomConfig custom = connection.GetCustomConfig();
            Assert.Equal("ca.test:8443", custom.Host);
            Assert.Equal("8080", custom.HttpPort);
            Assert.Equal("no", custom.IsUsingComputerStrage);
        }

        [Fact]
        public void MacAddressOfTheFirstAdapter()
        {
            StringBuilder returnString = connection.GetStringLength(StringKey.macAddress);
            WindowCalls.getMacAddress(returnString);
            MacAddressInfo macAddressInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<MacAddressInfo>(returnString.ToString());

            // The expected adapter is looked up among non-loopback adapters that have an IPv4
            // address, matched by the name the native call reported.
            var adapters = NetworkInterface.GetAllNetworkInterfaces().Where(a => a.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && a.GetIPProperties().UnicastAddresses.Any(u => u.Address.AddressFamily == AddressFamily.InterNetwork));
            NetworkInterface adapter = adapters.FirstOrDefault(a => a.Name == macAddressInfo.Name);
            // With no such adapter, the native JSON carries no name, so only that is checked.
            if (!adapters.Any())
            {
                Assert.Null(macAddressInfo.Name);
                return;
            }
            Assert.NotNull(adapter);
            Assert.Contains(adapter.GetIPProperties().UnicastAddresses, u => u.Address.ToString() == macAddressInfo.IpAddress);
            // PhysicalAddress prints uppercase hex with no separators, so the reported address is
            // stripped of colons and uppercased before comparing.
            Assert.Equal(adapter.GetPhysicalAddress().ToString(), macAddressInfo.MacAddress.Replace(":", "").ToUpperInvariant());
        }

        [Fact]
        public void LogWritesThePageLabel()
        {
            Logger.AddButtonClickLog("ConfirmPage", "Next");
            Logger.AddButtonClickLog("NoSuchPage", "Next");
            Logger.AddScreenTransitionLog("InputHostNamePage", "DownloadCertificatePage");

            // Trimming the final newline keeps Split from adding an empty fourth entry.
            string[] log = Read("log").TrimEnd('\n').Split('\n');
            Assert.Equal(3, log.Length);
            Assert.EndsWith("\t0\t" + string.Format(Resources.logUIFormat, Resources.logOperationPageConfirm), log[0]);
            // A page name the logger does not know gives an empty label in the same format.
            Assert.EndsWith("\t0\t" + string.Format(Resources.logUIFormat, ""), log[1]);
            Assert.EndsWith("\t0\t" + string.Format(Resources.logScreenTransitionFormat, Resources.logOperationPageInputHost, Resources.logOperationPageCADownload), log[2]);
        }

        [Fact]
        public void ApidIsReadAndHandedOn()
        {
            // The apid file holds four lines: the user and computer APID, then the legacy user and
            // computer APID.
            Write("apid", "USER-APID", "COMPUTER-APID", "LEGACY-USER", "LEGACY-COMPUTER");

            StringBuilder user = connection.GetStringLength(StringKey.apidUser), computer = connection.GetStringLength(StringKey.apidComputer);
            WindowCalls.getAPID(user, computer);
            Assert.Equal(("USER-APID", "COMPUTER-APID"), (user.ToString(), computer.ToString()));
            StringBuilder legacyUser = connection.GetStringLength(StringKey.apidUser), legacyComputer = connection.GetStringLength(StringKey.apidComputer);
            WindowCalls.getLegacyAPID(legacyUser, legacyComputer);
            Assert.Equal(("LEGACY-USER", "LEGACY-COMPUTER"), (legacyUser.ToString(), legacyComputer.ToString()));

            WindowCalls.copyAPID();
            Assert.Contains("USER-APID", Read("clipboard"));
            Assert.Contains("COMPUTER-APID", Read("clipboard"));
            WindowCalls.sendMailOfAPID();
            Assert.StartsWith("mailto:", Read("outbox"));
            Assert.Contains("USER-APID", Read("outbox"));
            Assert.Contains("COMPUTER-APID", Read("outbox"));
        }
    }
}
