/*
 * Keeps a single running instance through a named system-wide mutex and passes launch arguments on
 * to the main window. Main creates the mutex before Run, and Startup_Event tries to take it
 * without waiting. A second instance exits, silently when started with "/cl" and with an error
 * dialog otherwise. Arguments are stored only when there are any, and Application_Exit releases
 * the mutex while this instance still holds the reference.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace keymanagerV2win
{
    public partial class App : Application
    {
        //NS21.03.08 NS2.1の仕様書に従ってMutexの名前を変更
        //原因不明の理由がないとこの文字列は変更しないこと!!
        public Mutex _mutex;

        public static string[] CommandLineArgs { get; private set; }

        [STAThread]
        public static void
        Main()
        {
            App app = new App();
            app.InitializeComponent();

            // With initiallyOwned false, creating the mutex takes no ownership; an
            // UnauthorizedAccessException, raised when an existing mutex of this name cannot be
            // opened, is treated as another instance running.
            try
            {
                //namespace Globalをキーにしないと, 管理者権限で起動→通常権限で起動 の順次起動で動作してしまう
                app._mutex = new Mutex(false, @"Global\TalvoraKeyManager-{4BAA4C2B-164B-4F11-877B-AD1E7E53DC74}");
            }
            catch (UnauthorizedAccessException)
            {
                Show_multipleInstancesError();
                return;
            }
            app.Run();
        }

        private void
        Startup_Event(object sender, StartupEventArgs e)
        {
            // これ以上インスタンスを作らない

            try
            {
                // A timeout of 0 tests the mutex and returns at once; false means another process
                // owns it.
                if (!_mutex.WaitOne(0, false))
                {
                    var HasClOption = false;

                    foreach (string commandLineArg in e.Args)
                    {
                        if (commandLineArg.ToLower().Equals("/cl"))
                        {
                            HasClOption = true;
                            break;
                        }
                    }

                    // /clオプションの場合、エラーメッセージなしで終了する
                    if (HasClOption == false)
                    {
                        Show_multipleInstancesError();
                    }

                    // Dropping the reference stops Application_Exit from releasing a mutex this
                    // process never owned.
                    _mutex.Close();
                    _mutex = null;

                    Environment.Exit(0);
                }
            }
            catch (Exception)
            {
                // Any failure while checking, including an abandoned mutex, which WaitOne reports
                // as an exception, shuts the application down.
                Shutdown();
                return;
            }


            // With no arguments CommandLineArgs stays null, which MainWindow checks before
            // parsing.
            if (e.Args.Length == 0)
            {
                return;
            }

            // プロセス間受け渡し情報をstatic領域へ格納
            CommandLineArgs = e.Args;
        }

        private void 
        Application_Exit(object sender, ExitEventArgs e)
        {
            if (_mutex != null)
            {
                // Gives up the ownership taken in Startup_Event, then closes the handle and clears
                // the reference so this runs only once.
                _mutex.ReleaseMutex();
                _mutex.Close();
                _mutex = null;
            }
        }

        //NS2.1 どうせ表示されないなら出さないように変更
        /// <summary>
        /// エラー画面出力(二重起動チェック用)
        /// </summary>
        private static void
        Show_multipleInstancesError()
        {
            long i_result = getIntegrityLevel();
            if (4L == i_result)//4:SECURITY_MANDATORY_SYSTEM_RID = ユーザー情報を取得できない場合はエラー情報を返さない
            {
                return;
            }

            MessageBox.Show(
                    keymanagerV2win.Properties.Resources.appStartupErrorMessage,
                    keymanagerV2win.Properties.Resources.error,
                    MessageBoxButton.OK, MessageBoxImage.Error);
        }

        [DllImport("KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getIntegrityLevel();
    }
}
