using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;

// Every test points the stand-in at its own folder through one process-wide variable.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace keymanagerV2win
{
    /// <summary>
    /// The part of the WPF App (app.xaml.cs) that C_Launched_if and the pages read.
    /// </summary>
    public class App
    {
        /// <summary>
        /// This is static, so a value set by one test would remain for the next; the base
        /// constructor resets it to null.
        /// </summary>
        public static string[] CommandLineArgs { get; set; }
    }

    /// <summary>
    /// The KeyManagerCtrl calls that the WPF windows declare, declared here as they declare them.
    /// </summary>
    static class WindowCalls
    {
        // ConfigWindow
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getMacAddress(StringBuilder macAddress);
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern byte getNotUseProxyServerFlag();
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void setNotUseProxyServerFlag(bool tl_fNotUse);
        /// <summary>
        /// All three arguments are caller-allocated buffers that the native side writes into;
        /// NotifyDefaults reads a byte for each flag and an int for the days.
        /// </summary>
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getSettingNotifyDefaultValue(IntPtr tl_pfDoNotify_CertIsExpired, IntPtr tl_pfDoNotify_CertWillExpire, IntPtr tl_pnDays_CertWillExpire);
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void setSettingNotifyDefaultValue(bool tl_fDoNotify_CertIsExpired, bool tl_fDoNotify_CertWillExpire, Int64 tl_nDays_CertWillExpire);

        // NotifySettingWindow
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void setSettingNotifyValue(string tc_pszCertificateID, bool tl_fDoNotify_CertIsExpired, bool tl_fDoNotify_CertWillExpire, long tl_nDays_CertWillExpire);

        // RightPage
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void copyAPID();
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void sendMailOfAPID();
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getAPID(StringBuilder tc_pszAPIDUser, StringBuilder tc_pszAPIDComputer);
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getLegacyAPID(StringBuilder tc_pszAPIDUser, StringBuilder tc_pszAPIDComputer);
    }

    /// <summary>
    /// Gives each test a fresh KEYMANAGERCTRL_HOME and helpers to write the stand-in's files.
    /// </summary>
    public abstract class StandInTest : IDisposable
    {
        // .NET keeps its own copy of the environment; the native getenv reads the process's.
        [DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);

        /// <summary>
        /// A unique temporary folder for this test instance; every path given to Write and Read is
        /// relative to it.
        /// </summary>
        protected readonly string Home;
        protected readonly Connection connection = new Connection();

        /// <summary>
        /// The logon JSON of the last LogonAsync.
        /// </summary>
        protected StringBuilder LogonInfo;

        protected StandInTest()
        {
            Home = Directory.CreateTempSubdirectory("keymanagerctrl-").FullName;
            setenv("KEYMANAGERCTRL_HOME", Home, 1);
            App.CommandLineArgs = null;
        }

        public void Dispose()
        {
            Directory.Delete(Home, true);
        }

        protected void Write(string file, params string[] lines)
        {
            // Each argument becomes one line of the file, which is created or overwritten.
            File.WriteAllLines(Path.Combine(Home, file), lines);
        }

        protected string Read(string file)
        {
            return File.ReadAllText(Path.Combine(Home, file));
        }

        /// <summary>
        /// Joins nine tab-separated fields in a fixed order; the last four default to empty
        /// strings, which still keep their tab positions.
        /// </summary>
        protected static string Account(string host, string user, string password, string mode, string decision, string code = "", string mail = "", string noteTitle = "", string noteValue = "")
        {
            return string.Join("\t", host, user, password, mode, decision, code, mail, noteTitle, noteValue);
        }

        /// <summary>
        /// Joins twelve tab-separated fields. The start date is one year before expired, and both
        /// dates are written with the invariant culture. After them come a fixed CN=Test CA field,
        /// two fields of 1, the day count, and 1 or 0 for inRequestList.
        /// </summary>
        protected static string Certificate(string id, string host, string user, string type, string serial, DateTime expired, uint daysBeforeExpired, bool inRequestList = false)
        {
            string format = "yyyy-MM-ddTHH:mm:ss";
            return string.Join("\t", id, host, user, type, serial, expired.AddYears(-1).ToString(format, CultureInfo.InvariantCulture),
                expired.ToString(format, CultureInfo.InvariantCulture), "CN=Test CA", "1", "1", daysBeforeExpired.ToString(), inRequestList ? "1" : "0");
        }

        protected static T Json<T>(StringBuilder json)
        {
            return JsonConvert.DeserializeObject<T>(json.ToString());
        }

        /// <summary>
        /// Logs on as OnInputUserIDPageNextButton does; the logon JSON is left in LogonInfo.
        /// </summary>
        protected async Task<UserInfo> LogonAsync(string host, uint port, string userID, string password, bool useLocalMachineStore)
        {
            StringBuilder message = connection.GetStringLength(StringKey.errorMessage);
            LogonInfo = connection.GetStringLength(StringKey.logonInfo);
            // The assertion fails with the native error message when the call returns false; on
            // success, LogonInfo holds the JSON that is decoded into UserInfo.
            Assert.True(await connection.StartUserPasswordConnectionAsync(host, port, userID, password, useLocalMachineStore, LogonInfo, message), message.ToString());
            return Json<UserInfo>(LogonInfo);
        }

        /// <summary>
        /// Applies as OnConfirmNextPageButton does and returns the state text.
        /// </summary>
        protected async Task<string> ApplyAsync(string host, uint port, string userID, string password, bool useLocalMachineStore, string certificateID = null)
        {
            StringBuilder message = connection.GetStringLength(StringKey.errorMessage);
            StringBuilder state = connection.GetStringLength(StringKey.state);
            // Sends fixed mail and reason values and an empty third text; certificateID stays null
            // unless given.
            Assert.True(await connection.StartApplyConnectionAsync(host, port, userID, password, useLocalMachineStore, "user@mail.test", "reason", "", certificateID, state, message), message.ToString());
            return state.ToString();
        }
    }
}
