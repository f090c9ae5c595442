/*
 * Reads the launch arguments and either serves a one-shot command-line request or opens the main
 * window. With "/pe" and no "/cl", it passes the argument after "/pe" to the native encodeString,
 * prints the result to the parent console and exits. With "/cl", it hands every argument to
 * skmDirect.EXE and exits with that process's code, and "/sch" exits at once. Otherwise the
 * remaining arguments are folded into the init string, the native environment check must pass, and
 * init runs. Only then is the XAML content built and the two panels' events cross-wired so each
 * side relays its notifications to the other.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace keymanagerV2win
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Native entry points use the C calling convention; init receives the option string built
        /// in the constructor and is called once, before the window content is created.
        /// </summary>
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void init(string tc_pszInit);

        /// <summary>
        /// Returns false when the environment cannot run the tool and writes the reason into the
        /// caller's buffer, which the constructor then shows in a message box.
        /// </summary>
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool isRunnableEnvironment([MarshalAs(UnmanagedType.LPWStr)] StringBuilder tc_pszMessage);
        /// <summary>
        /// Used only on the "/pe" path, so this windowed process can write its result to the
        /// console of the process that launched it.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool AttachConsole(uint dwProcessId);
        [DllImport("kernel32.dll")]
        public static extern bool FreeConsole();
        /// <summary>
        /// Writes the encoded form of the first buffer into the second; the caller gives the output
        /// buffer a capacity of 4096 characters.
        /// </summary>
        [DllImport("KeyManagerCtrl.dll",CallingConvention = CallingConvention.Cdecl)]
        public static extern void encodeString([MarshalAs(UnmanagedType.LPWStr)] StringBuilder tc_pszDecoded, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder tc_pszEncoded);

        /// <summary>
        /// Fills both buffers; the "/cl" path treats an empty computer value as a failure.
        /// </summary>
        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getAPID(StringBuilder tc_pszAPIDUser, StringBuilder tc_pszAPIDComputer);

        public MainWindow()
        {
            // Holds an empty option value that the argument loop fills in; with no arguments it
            // reaches init unchanged.
            var param = @"""commandline.option"":""""";

            //NS1.9修正 アプリに渡されたオプションがnullでなければ処理する。
            if (App.CommandLineArgs != null)
            {
                string[] s_LnchInfo = App.CommandLineArgs;
                // Index of the last "/pe" seen, or -1 when there is none.
                int i_PriEncCode = -1;
                string s_Utf16Data = "";

                int i = 0;
                bool b_ClExecuter = false;
                foreach (string s in s_LnchInfo)
                {
                    var arg = s.ToLower();

                    if (arg.Equals("/pe"))
                    {
                        i_PriEncCode = i;
                    }

                    if (0 <= i_PriEncCode)
                    {
                        // Captures the argument right after "/pe": for ["/PE", "abc"] the index is
                        // 0 and "abc" is taken at i = 1. Case is lowered only for matching, so the
                        // stored text keeps its original case.
                        if (i == i_PriEncCode + 1)
                        {
                            s_Utf16Data = s;
                        }
                    }

                    //Taskスケジューラからの起動で無かった場合は""スキップ
                    if (arg.Equals("/cl"))
                    {
                        b_ClExecuter = true;
                    }
                    i++;
                }

                //Taskスケジューラからの起動だった場合は下の処理を通らないように
                if (b_ClExecuter)
                {
                    // Any "/cl", before or after "/pe", cancels encoding mode so the run continues
                    // to the delegation path below.
                    i_PriEncCode = -1;
                }

                if (0 <=i_PriEncCode) //渡されたコマンドラインに"/pe"が有ったらEnvironment.Exit(0);
                {
                    // If "/pe" was the last argument there is nothing to encode, and the process
                    // exits without output.
                    if (0 < s_Utf16Data.Length)
                    {
                        StringBuilder cc = new StringBuilder(1024), ss = new StringBuilder(4096);
                        cc.Append(s_Utf16Data);

                        encodeString(cc, ss);

                        // 0xFFFFFFFF asks for the parent process's console; if that fails nothing
                        // is printed, but the exit still happens.
                        if (AttachConsole(0xFFFFFFFF))
                        {
                            Console.WriteLine(ss);
                            FreeConsole();
                        }
                    }

                    Environment.Exit(0);

                }

                string s_Options = "";
                // Arguments are scanned in order, so whichever of "/cl" or "/sch" comes first
                // decides the outcome; every other argument is appended with a leading space.
                foreach (string s in s_LnchInfo)
                {
                    if (s.ToLower().Equals("/cl"))
                    {
                        Connection connection = new Connection();
                        connection.GetStringLength(StringKey.apidComputer);
                        var apidUser = connection.GetStringLength(StringKey.apidUser);
                        var apidComputer = connection.GetStringLength(StringKey.apidComputer);
                        // getAPID fills the two buffers taken from Connection; an empty computer
                        // value ends the run after logging, without starting skmDirect.EXE.
                        getAPID(apidUser, apidComputer);
                        if (string.IsNullOrEmpty(apidComputer.ToString()))
                        {
                            string s_APIDErr = keymanagerV2win.Properties.Resources.appStartupAPIDLoadErrorMessage;
                            Logger.addLog((uint)SKMLogLevels.Error, s_APIDErr);
                            Environment.Exit(0);
                        }

                        //NS1.9修正 自身に渡されたオプションを./skmDirect.exeへ受け渡す。　2013/06/18
                        Trace.WriteLine("[UI] detect \"cl\" option, \"skmDirect.exe\" will start \n");
                        string s_ArgString = "";
                        // An argument with a space, such as a folder path, is quoted so it stays one.
                        foreach (string arg in App.CommandLineArgs) s_ArgString = s_ArgString + " " + (arg.Contains(" ") ? "\"" + arg + "\"" : arg);
                        // The helper's path is derived from this assembly's lowercased location by
                        // replacing "keymanager.exe" with "skmDirect.EXE".
                        string s_Exe = Assembly.GetExecutingAssembly().Location.ToLower();
                        s_Exe = s_Exe.Replace("keymanager.exe", "skmDirect.EXE");
                        Process p = new Process
                        {
                            StartInfo =
                            {
                                FileName = s_Exe,
                                Arguments = s_ArgString
                            }
                        };
                        if (p.Start())
                        {
                            Trace.WriteLine("[UI] Succeed. System.Diagnostics.Process.Start(\"" + s_Exe + "\")");
                        }
                        else
                        {
                            Trace.WriteLine("[UI] Failed. System.Diagnostics.Process.Start(\"" + s_Exe + "\")");
                        }
                        // This process blocks until the helper ends and then exits with the
                        // helper's exit code, so whoever launched it sees the helper's result.
                        p.WaitForExit();
                        Environment.Exit(p.ExitCode);
                    }
                    // "/sch" is compared exactly as written, not lowercased like "/cl", and ends
                    // the run with code 0.
                    if (s.Equals("/sch"))
                    {
                        Environment.Exit(0);
                    }

                    s_Options = s_Options + " " + s;
                }
                // Index 22 lies between the last two quotes, so options " /a /b" turn the value
                // into "commandline.option":" /a /b".
                param = param.Insert(22, s_Options);
            }

            //KMを実行できる環境かチェック KMSEC.dllの導入漏れがあった場合に不正動
            Connection drive = new Connection();
            // The error buffer comes from Connection, sized for errorMessage, and the text the
            // check writes into it is what the failure dialog shows.
            StringBuilder csError = drive.GetStringLength(StringKey.errorMessage);
            Logger.DebugLog("isRunnableEnvironment", (int)DebugStatus.START);
            bool b_KMSecReychk = MainWindow.isRunnableEnvironment(csError);
            Logger.DebugLog("isRunnableEnvironment", (int)DebugStatus.FINISH);
            if (false == b_KMSecReychk) //はじかれてしまったら処理しない
            {
                MessageBox.Show(csError.ToString(), keymanagerV2win.Properties.Resources.error, MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(0);
            }


            Logger.DebugLog("init", (int)DebugStatus.START);
            // init runs only after the environment check passes, and before InitializeComponent,
            // so native setup comes before any control is created.
            init(param);
            Logger.DebugLog("init", (int)DebugStatus.FINISH);

            // Once the controls exist, the right panel's events are forwarded to the left panel,
            // and one left event back to the right. Each handler casts the sender to the payload
            // type, so an event raised with a different sender type throws InvalidCastException.
            InitializeComponent();

            //placed RightEvents / LeftEvents
            RightEvents.nextAnimationEvent +=
                (sender, args) => { LeftEvents.nextAnimationStart((string)sender); };

            RightEvents.backAnimationEvent +=
                (sender, args) => { LeftEvents.backAnimationStart((string)sender); };

            RightEvents.getCertificateEvent +=
                (sender, args) => { LeftEvents.getCertificateInfo((CertificateInfo)sender); };

            RightEvents.getRequestEvent +=
                (sender, args) => { LeftEvents.getRequestInfo((RequestInfo)sender); };

            // The only reverse link: startAnimation on the left panel is passed to the right
            // panel's LeftBackButtonEvent.
            LeftEvents.startAnimation +=
                (sender, args) => { RightEvents.LeftBackButtonEvent((string)sender); };

            RightEvents.setDeviceNoteTitleEvent +=
                (sender, args) => { LeftEvents.setDeviceNoteTitle((string)sender); };
        }

        private void
        DidWindowLoaded(object sender, EventArgs e)
        {
            // The right panel's startup notification runs here rather than in the constructor,
            // after the window has been built.
            this.RightEvents.NotificationStartUp();
        }
    }
}
