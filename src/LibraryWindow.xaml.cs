/*
 * Shows the acknowledgements text when the window loads, reading it from a resource embedded in
 * the assembly and putting the whole text into the txtInfo box.
 */
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
namespace keymanagerV2win
{
    /// <summary>
    /// LibraryWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class LibraryWindow : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LibraryWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// ウインドウ初期化処理
        /// </summary>
        /// 
        /// <param name="sender">イベントの発生源です。</param>
        /// <param name="e">イベントの引数です。</param>
        /// 
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The name is the full manifest resource name, so it must match the embedded resource
            // exactly; the using block disposes the reader and, with it, this stream.
            Stream stream = assembly.GetManifestResourceStream("keymanagerV2win.Resources.Acknowledgements.txt");
            using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
            {
                string acktext = sr.ReadToEnd();
                this.txtInfo.Text = acktext;
            }
          
        }

    }
}
