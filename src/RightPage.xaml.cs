/*
 * Runs the right-hand wizard pane of a certificate application and renewal client. Each step is a
 * named Grid, and three strings track the state: _displayPageName is the page shown, _nextPageName
 * is the target of a forward slide, and _backPageName is the target of a back slide. Button
 * handlers check input, call Connection, RequestManager or CertificateManager, prepare the target
 * Grid through a Set...Page method, and then start a storyboard. The storyboard's Completed
 * handler rotates the three names and picks the back target for the page now shown. _isProcessing
 * turns clicks away while an animation or server call is running, and URL-scheme values read
 * through mC_launched_if can fill fields and press buttons automatically.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using Rsc = keymanagerV2win.Properties.Resources;
using MsgBox = System.Windows.MessageBox;
using Butext = myButtonExtentions;

namespace keymanagerV2win
{
    public partial class RightPage : UserControl
    {
        /// <summary>
        /// Native entry points called with the cdecl convention. getAPID and getLegacyAPID write
        /// into StringBuilder buffers supplied by the caller, so SetAPID sizes each buffer through
        /// Connection.GetStringLength before passing it in.
        /// </summary>
        [DllImport(@"KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void copyAPID();
        [DllImport(@"KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void sendMailOfAPID();
        [DllImport(@"KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getAPID(StringBuilder tc_pszAPIDUser, StringBuilder tc_pszAPIDComputer);
        [DllImport(@"KeyManagerCtrl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getLegacyAPID(StringBuilder tc_pszAPIDUser, StringBuilder tc_pszAPIDComputer);

        /// <summary>
        /// The storyboard started most recently. Every animation method replaces it with a new
        /// Storyboard and attaches its own Completed handler, so no handler carries over from one
        /// transition to the next.
        /// </summary>
        private Storyboard story;
        /// <summary>
        /// Distance a page travels in a slide, applied as the left margin of the Grid. A forward
        /// slide moves the outgoing page from 0 to -660 and brings the incoming page from 660 to 0;
        /// a back slide mirrors both.
        /// </summary>
        private const int rightWidth = 660;
        /// <summary>
        /// x:Name of the Grid now on screen. Every transition finds its Grids with FindName on this
        /// field and the two fields below, so each value must match a Grid name in the XAML; a
        /// wrong name gives null and the cast call that follows fails.
        /// </summary>
        private string _displayPageName;
        /// <summary>
        /// Forward target. Callers set it before startSlideAnimation(true), and
        /// ShowSlide_CompletedAsync copies it into _displayPageName once the slide ends.
        /// </summary>
        private string _nextPageName;
        /// <summary>
        /// Back target. HideSlide_Completed moves it into _displayPageName and then resets it for
        /// the newly shown page, because only one step of history is kept.
        /// </summary>
        private string _backPageName;
        /// <summary>
        /// Used both as a Grid name and as a case label in HideSlide_Completed, so the APID page is
        /// always found under this one spelling.
        /// </summary>
        private const string APIDPageName = "APIDPage";
        /// <summary>
        /// These names serve two purposes: FindName looks the controls up by them, and text_Changed
        /// and Portnumber_Changed compare TextBox.Name against them to decide what a change means.
        /// </summary>
        private const string HostNameTextBoxName = "InputHostNamePageHostNameTextBox";
        private const string HttpsPortNumberTextBoxName = "InputHostNamePagePortNumberTextBox";
        /// <summary>
        /// The HTTP port field of DownloadCertificatePage. It is filtered by the same port handlers
        /// as the HTTPS field.
        /// </summary>
        private const string HttpPortNumberTextBoxName = "DownloadCertificatePageTextBox";
        private const string UseridTextBoxName = "InputUserIDPageTextBox";
        private const string MailTextBoxName = "InputMailPageTextBox";
        /// <summary>
        /// GetTextBoxOfPage builds pageName + "TextBox", so the reason and device-note fields must
        /// keep names of the form page name plus "TextBox" for the next and skip handlers to read
        /// them.
        /// </summary>
        private const string ReasonTextBoxName = "ReasonPageTextBox";
        private const string InvitationCodeTextBoxName = "InvitationPageTextBox";
        private const string DeviceNoteTextBoxName = "DeviceNotePageTextBox";
        private const string DeviceNoteAutoTextBoxName = "DeviceNoteAutoPageTextBox";

        /// <summary>
        /// Values collected over the wizard steps and sent by the Connection calls. The port is
        /// kept as text, starts at "443", and is converted with uint.Parse at each server call.
        /// </summary>
        private string _hostName = "";
        private string _portNumber = "443";
        private string _userID = "";
        /// <summary>
        /// Copied from the PasswordBox by password_Changed. It is sent again by later calls such as
        /// confirmation and withdrawal, so it must hold the password typed on the current page.
        /// </summary>
        private string _password = "";
        private string _mailAddress = "";
        private string _applyReason = "";
        /// <summary>
        /// True when the computer store is chosen. When an existing request or certificate is
        /// resumed, SetApplyInfomation derives it from Type equal to Rsc.commonComputer.
        /// </summary>
        private bool _useLocalMachineStore;
        /// <summary>
        /// Set by password_Changed. Together with a non-empty _userID it enables the next button in
        /// changedEnableButton.
        /// </summary>
        private bool _isInputPassword;
        /// <summary>
        /// Gate tested at the top of the page-changing click handlers. The animation methods and
        /// IndicaterShow set it, and the Completed handlers and IndicaterHide clear it. A click
        /// that arrives while it is true is marked handled and dropped.
        /// </summary>
        private bool _isProcessing;
        /// <summary>
        /// The pending request being checked, withdrawn or resumed. It is null for a fresh
        /// application, and RefreshApplyInfo clears it.
        /// </summary>
        private RequestInfo _ApplyingRequestInfo;
        /// <summary>
        /// The installed certificate being renewed. When it is non-null, SetApplyInfomation, the
        /// InputMailPage back target and the branch taken in OnInputPasswordPageNextButton all
        /// change.
        /// </summary>
        private CertificateInfo _ReApplyingCertificateInfo;
        /// <summary>
        /// Set true by the status-check button and false by the withdraw button.
        /// OnInputPasswordPageNextButton reads it to decide whether the request id gets the "drop:"
        /// prefix.
        /// </summary>
        private bool _isConfirmationApply;
        /// <summary>
        /// Set by OnStartReapplyButton. While it is set, the user-ID page focuses the password box
        /// and InputHostNamePage backs up to WithdrawnAlradyPage; HideSlide_Completed and
        /// SetTopPage clear it.
        /// </summary>
        private bool _isReApplyingProcedure;
        /// <summary>
        /// NotificationStartUp sets it to false. While it is false, the back button on
        /// InputPasswordPage returns to NotificationReApplyPage. Any completion page sets it back
        /// to true.
        /// </summary>
        private bool _isExpiredReApplyCompletion = true;

        /// <summary>
        /// User ID last seen by SetInputMailAddressPage. Comparing against it lets that method keep
        /// typed mail text for the same user and replace it for a different one.
        /// </summary>
        private string _tmpUserID = "";

        /// <summary>
        /// Set when IME composition starts. Portnumber_Changed skips the next change while it is
        /// set and then clears it.
        /// </summary>
        private bool _isConversionCompletion;
        /// <summary>
        /// Status text received from the server that StartAcceptInvitation needs with the
        /// invitation code. It is cleared when the user backs out of InvitationPage or reaches a
        /// procedure completion page.
        /// </summary>
        private string _logonInfo = "";

        /// <summary>
        /// True when the server returned a non-empty deviceNoteTitle. It routes the flow through
        /// the device-note pages and shows the note rows on the confirmation page.
        /// </summary>
        private bool _isDeviceNote;
        private string _deviceNoteTitle = "";
        private string _deviceNoteValue = "";

        /// <summary>
        /// Holds the parsed launch arguments. SetTopPage, SetInputHostPage,
        /// SetInputUserIDPasswordPage and others query it, so it must be created before SetTopPage
        /// first runs.
        /// </summary>
        private C_Launched_if mC_launched_if;

        /// <summary>
        /// Listeners receive the destination page name as the sender, together with an empty
        /// EventArgs.
        /// </summary>
        public event EventHandler nextAnimationEvent;
        public event EventHandler backAnimationEvent;

        /// <summary>
        /// The sender is the RequestInfo or CertificateInfo itself. RefreshApplyInfo raises both
        /// events with null so that listeners drop what they display.
        /// </summary>
        public event EventHandler getCertificateEvent;
        public event EventHandler getRequestEvent;

        /// <summary>
        /// The sender is _deviceNoteTitle, which is empty whenever no device note applies.
        /// </summary>
        public event EventHandler setDeviceNoteTitleEvent;

        /// <summary>
        /// Builds mC_launched_if from the command line. The constructor runs it before SetTopPage,
        /// which reads it.
        /// </summary>
        public void Parse_commandLine()
        {
            mC_launched_if = new C_Launched_if();
            mC_launched_if.Init();
            mC_launched_if.Parse();
        }

        // 連続クリック回数取得関係
        #region z_click
        private DispatcherTimer z_clickCountTimer;
        /// <summary>
        /// A hidden gesture on the APID page: z_triggerClickCount clicks within z_timeLimit seconds
        /// switch between the current and the legacy APID values. After a switch, clicks are not
        /// counted for z_timeLimit_noCount seconds.
        /// </summary>
        private DateTime z_startTime;           // Timer 開始時刻
        private TimeSpan z_nowtimespan;         // 経過時刻
        private TimeSpan z_limittimespan;       // 有効時間
        private int z_timeLimit = 10;           // クリック有効時間
        private int z_triggerClickCount = 7;    // 発火条件となるクリック回数
        private Int64 z_clickCounter = 0;       // クリックカウント

        /// <summary>
        /// The pause timer that runs after a switch. While it is enabled, OnLButtonDown_apidPage
        /// does not count clicks.
        /// </summary>
        private DispatcherTimer z_clickNoCountTimer;
        private DateTime z_startTime_noCount;       // Timer 開始時刻
        private TimeSpan z_nowtimespan_noCount;     // 経過時刻
        private TimeSpan z_limittimespan_noCount;   // 有効時間
        private int z_timeLimit_noCount = 2;        // クリック有効時間
        /// <summary>
        /// While this is false, display_debugText writes nothing, so display_debug has no visible
        /// effect.
        /// </summary>
        private bool z_fEnable_display_debugText = false;    // デバック表示を出来るようにするか

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RightPage()
        {
            // Order matters here. InitializeComponent must come first so FindName works, and
            // Parse_commandLine must come before SetTopPage, which reads the launch data and may
            // press the application button. SetAPID then builds the APID data and the click
            // timers.
            InitializeComponent();
            Parse_commandLine();
            SetTopPage();
            SetAPID();
            // The starting page. startSlideAnimation looks up this name to find the Grid that
            // slides out first.
            _displayPageName = "SelectItemPage";
        }

        /// <summary>
        /// 指定名のコントロールをフェードアウトさせるためのストーリーボードの生成する関数
        /// </summary>
        /// <param name="FadeOutTargetName">コントロール名</param>
        private void createFadeOutAnimation(string FadeOutTargetName)
        {
            // Fades the named Grid's Opacity from 1 to 0 over 0.6 s. It attaches no Completed
            // handler; OnLButtonDown_apidPage starts createFadeInAnimation right after it, and
            // that fade-in's handler is what clears _isProcessing.
            _isProcessing = true;
            story = new Storyboard();
            DoubleAnimation fadeOutAnimation = new DoubleAnimation();
            Storyboard.SetTarget(fadeOutAnimation, FindName(FadeOutTargetName) as Grid);
            Storyboard.SetTargetProperty(fadeOutAnimation, new PropertyPath(Grid.OpacityProperty));
            fadeOutAnimation.From = 1;
            fadeOutAnimation.To = 0;
            fadeOutAnimation.Duration = TimeSpan.FromSeconds(0.6);
            story.Children.Add(fadeOutAnimation);
            story.Begin();
        }

        /// <summary>
        /// 指定名のコントロールをフェードインさせるためのストーリーボードを生成する関数
        /// </summary>
        /// <param name="FadeInTargetName">コントロール名</param>
        private void createFadeInAnimation(string FadeInTargetName)
        {
            _isProcessing = true;
            story = new Storyboard();
            DoubleAnimation fadeInAnimation = new DoubleAnimation();
            var target_page = FindName(FadeInTargetName) as Grid;
            // The Grid is made visible before the fade-in so that a hidden page can appear as its
            // Opacity rises.
            target_page.Visibility = Visibility.Visible;
            Storyboard.SetTarget(fadeInAnimation, FindName(FadeInTargetName) as Grid);
            Storyboard.SetTargetProperty(fadeInAnimation, new PropertyPath(Grid.OpacityProperty));
            fadeInAnimation.From = 0;
            fadeInAnimation.To = 1;
            fadeInAnimation.Duration = TimeSpan.FromSeconds(0.6);
            story.Children.Add(fadeInAnimation);
            // The page takes clicks again once the fade-in ends.
            story.Completed += delegate (object s, EventArgs e)
            {
                _isProcessing = false;
            };
            story.Begin();
        }

        /// <summary>
        /// 通知用の起動をしているかを確認
        /// </summary>
        public void NotificationStartUp()
        {
            // Looks for "/notify" in the arguments and reads the argument that follows it as the
            // key of the certificate to renew. It then opens NotificationReApplyPage with that
            // certificate selected, or exits if no certificate matches.
            int index = 0;
            if (App.CommandLineArgs == null)
            {
                return;
            }
            foreach (string argument in App.CommandLineArgs)
            {
                if (argument.Equals("/notify"))
                {
                    break;
                }
                index++;
            }
            // index equals Length only when the loop ran off the end without finding "/notify".
            // Without the flag the method leaves the normal start untouched.
            if (index == App.CommandLineArgs.Length)
            {
                return;
            }
            // Marks the renewal as unfinished so that going back from InputPasswordPage returns to
            // NotificationReApplyPage.
            _isExpiredReApplyCompletion = false;
            // The argument after "/notify" is split on '_'. The first three parts are dropped and
            // the rest are joined again with '_'.
            string[] argumentItems = App.CommandLineArgs[index + 1].Split('_');
            StringBuilder stringBuilder = new StringBuilder();
            int argumentItemIndex = 0;
            foreach (string argumentItem in argumentItems)
            {
                if (argumentItemIndex == 0 || argumentItemIndex == 1 || argumentItemIndex == 2)
                {
                }
                else if (argumentItemIndex == 3)
                {
                    stringBuilder.Append(argumentItem);
                }
                else
                {
                    stringBuilder.Append("_" + argumentItem);
                }
                argumentItemIndex++;
            }
            // Every underscore becomes a space, including those inside the kept parts. For
            // example, "p_q_r_AB_CD" keeps "AB_CD" and yields the id "AB CD".
            string id = stringBuilder.ToString().Replace("_", " ");

            CertificateManager certificateManager = CertificateManager.Instance();
            _ReApplyingCertificateInfo = certificateManager.GetCertificateInfoInTheID(id);
            // A null ID means no installed certificate matched. The user sees an error and the
            // process ends with Environment.Exit(0).
            if (_ReApplyingCertificateInfo.ID == null)
            {
                MsgBox.Show(Rsc.notExistCertificateForUpdate, Rsc.error, MessageBoxButton.OK, MessageBoxImage.Hand);
                Environment.Exit(0);
                return;
            }
            // Listeners get the selected certificate before the slide starts, so the left pane can
            // show it together with the first page.
            passCertificateEvent(_ReApplyingCertificateInfo, true);

            _nextPageName = "NotificationReApplyPage";

            startSlideAnimation(true);
        }

        /// <summary>
        /// 画面のアニメーションを開始する際に呼び出されるイベントのデリゲート関数
        /// </summary>
        /// <param name="resourceName">アニメーション開始時の情報</param>
        /// <param name="isNext">次の画面へ遷移するか</param>
        private void passAnimationEvent(string resourceName, bool isNext)
        {
            if (isNext)
            {
                nextAnimationEvent?.Invoke(resourceName, new EventArgs());
            }
            else
            {
                backAnimationEvent?.Invoke(resourceName, new EventArgs());
            }
        }

        /// <summary>
        /// 申請状況確認情報の取得を行う際に呼び出されるイベントのデリゲート関数
        /// </summary>
        /// <param name="info">申請中の情報</param>
        /// <param name="isCertificationInfo">証明書情報か申請情報か判定するフラグ</param>
        private void passCertificateEvent(object info, bool isCertificationInfo)
        {
            if (isCertificationInfo)
            {
                getCertificateEvent?.Invoke(info, new EventArgs());
            }
            else
            {
                getRequestEvent?.Invoke(info, new EventArgs());
            }
        }

        /// <summary>
        /// 機器メモのタイトルを設定する際に呼び出されるイベントのデリゲート関数
        /// </summary>
        private void passSetDeviceNoteTitleEvent()
        {
            setDeviceNoteTitleEvent?.Invoke(_deviceNoteTitle, new EventArgs());
        }

        /// <summary>
        /// ストーリーボード TMarginAnimation の作成を行う
        /// </summary>
        /// <param name="display">対象のオブジェクト</param>
        /// <param name="from">始点の移動量</param>
        /// <param name="to">終点の移動量</param>
        /// <param name="isVisibility">切り替え対象の可視性を切り替えるか</param>
        /// <returns>ストーリーボード TMarginAnimation</returns>
        private ThicknessAnimation createSlideAnimation(Grid display, Thickness from, Thickness to, bool isVisibility)
        {
            // Only builds the animation; the caller adds it to story and begins it. isVisibility
            // shows the incoming Grid before it moves. An outgoing Grid stays visible until a
            // Completed handler hides it.
            if (isVisibility)
            {
                display.Visibility = Visibility.Visible;
            }
            ThicknessAnimation slideAnimation = new ThicknessAnimation();
            Storyboard.SetTarget(slideAnimation, display);
            Storyboard.SetTargetProperty(slideAnimation, new PropertyPath(Grid.MarginProperty));
            slideAnimation.From = from;
            slideAnimation.To = to;
            slideAnimation.Duration = TimeSpan.FromSeconds(0.2);

            return slideAnimation;
        }

        /// <summary>
        /// ストーリーボード DoubleAnimation の作成を行う
        /// </summary>
        /// <param name="display">対象のオブジェクト</param>
        /// <param name="to">終点の移動量</param>
        /// <returns>ストーリーボード DoubleAnimation</returns>
        private DoubleAnimation createFadeAnimation(Grid display, int to)
        {
            // No From value is set, so the fade starts from the Grid's current Opacity. For
            // example, StartCrossFadeAnimation sets the incoming Opacity to 0 first, so its fade
            // runs 0 to 1.
            DoubleAnimation fadeAnimation = new DoubleAnimation();
            Storyboard.SetTarget(fadeAnimation, display);
            Storyboard.SetTargetProperty(fadeAnimation, new PropertyPath(Grid.OpacityProperty));
            fadeAnimation.To = to;
            fadeAnimation.Duration = TimeSpan.FromSeconds(0.2);

            return fadeAnimation;
        }
        /// <summary>
        /// スライドアニメーションを開始
        /// </summary>
        /// <param name="isNext">次の画面へ遷移するかの真偽値</param>
        private void startSlideAnimation(bool isNext)
        {
            // Slides the current page out and the destination in over 0.2 s, fading both at the
            // same time. The three page names are not rotated here; the Completed handler does
            // that when the story ends. Callers must therefore set _nextPageName or _backPageName
            // before calling.
            _isProcessing = true;
            story = new Storyboard();
            String targetPage;

            Grid slideInGrid;
            // Forward: outgoing 0 → -660, incoming 660 → 0. Back: outgoing 0 → 660, incoming -660
            // → 0.
            int slideOutPointStart, slideOutPointEnd, slideInPointStart, slideInPointEnd;
            if (isNext)
            {
                targetPage = _nextPageName;
                slideInGrid = FindName(_nextPageName) as Grid;
                slideOutPointStart = 0;
                slideOutPointEnd = -rightWidth;
                slideInPointStart = rightWidth;
                slideInPointEnd = 0;
                // A forward slide finishes in ShowSlide_CompletedAsync, which may start another
                // server call for ProcedurePage.
                story.Completed += ShowSlide_CompletedAsync;
            }
            else
            {
                targetPage = _backPageName;
                slideInGrid = FindName(_backPageName) as Grid;
                slideOutPointStart = 0;
                slideOutPointEnd = rightWidth;
                slideInPointStart = -rightWidth;
                slideInPointEnd = 0;
                // A back slide finishes in HideSlide_Completed, which picks the next back target
                // from the page now shown.
                story.Completed += HideSlide_Completed;
            }
            // The destination page is logged and passed to listeners.
            Logger.AddScreenTransitionLog(_displayPageName, targetPage);

            //今表示されているページのスライドアウトアニメーションを生成
            Grid slideOutGrid = FindName(_displayPageName) as Grid;
            ThicknessAnimation slideOutAnimation = createSlideAnimation(slideOutGrid, new Thickness(slideOutPointStart, 0, 0, 0), new Thickness(slideOutPointEnd, 0, 0, 0), false);
            DoubleAnimation slideOutFadeAnimation = createFadeAnimation(slideOutGrid, 0);
            story.Children.Add(slideOutAnimation);
            story.Children.Add(slideOutFadeAnimation);

            //遷移先のページのスライドインアニメーションを生成
            ThicknessAnimation slideInAnimation = createSlideAnimation(slideInGrid, new Thickness(slideInPointStart, 0, 0, 0), new Thickness(slideInPointEnd, 0, 0, 0), true);
            DoubleAnimation slideInFadeAnimation = createFadeAnimation(slideInGrid, 1);
            story.Children.Add(slideInAnimation);
            story.Children.Add(slideInFadeAnimation);

            story.Begin();
            // Listeners hear about the transition as soon as it starts, not when it ends.
            passAnimationEvent(targetPage, isNext);
        }

        /// <summary>
        /// 機器メモのみのページのスライドアニメーション
        /// </summary>
        private void NoneObjectPageSlideAnimation()
        {
            // Slides the current page out with no fade and slides the next page in while it is
            // still transparent, so the pane looks empty until StartFadeInAnimation runs.
            // StartFadeInAnimation fades _displayPageName, which names the new page only after
            // NoneObjectPageSlideAnimation_Completed has run. The callers show a message box
            // between the two calls.
            _isProcessing = true;
            story = new Storyboard();
            Grid slideOutGrid = FindName(_displayPageName) as Grid;
            ThicknessAnimation slideOutAnimation = createSlideAnimation(slideOutGrid, new Thickness(0, 0, 0, 0), new Thickness(-rightWidth, 0, 0, 0), false);
            story.Completed += NoneObjectPageSlideAnimation_Completed;
            story.Children.Add(slideOutAnimation);

            Grid slideInGrid = FindName(_nextPageName) as Grid;
            slideInGrid.Opacity = 0;
            ThicknessAnimation slideInAnimation = createSlideAnimation(slideInGrid, new Thickness(rightWidth, 0, 0, 0), new Thickness(0, 0, 0, 0), true);
            story.Children.Add(slideInAnimation);
            story.Begin();
            // Listeners receive the fixed name "HidePage" here instead of a page name.
            passAnimationEvent("HidePage", true);
        }

        /// <summary>
        /// フェードインアニメーション
        /// </summary>
        private void StartFadeInAnimation()
        {
            // Fades the page named by _displayPageName to full opacity from wherever it is now. It
            // clears _isProcessing when done and reports that page as a forward transition.
            _isProcessing = true;
            story = new Storyboard();
            story.Completed += delegate (object s, EventArgs e)
            {
                _isProcessing = false;
            };

            DoubleAnimation fadeInAnimation = new DoubleAnimation();
            Storyboard.SetTarget(fadeInAnimation, FindName(_displayPageName) as Grid);
            Storyboard.SetTargetProperty(fadeInAnimation, new PropertyPath(Grid.OpacityProperty));
            fadeInAnimation.To = 1;
            fadeInAnimation.Duration = TimeSpan.FromSeconds(0.2);
            story.Children.Add(fadeInAnimation);
            story.Begin();
            passAnimationEvent(_displayPageName, true);
        }

        /// <summary>
        /// クロスフェードアニメーションを開始する
        /// </summary>
        private void StartCrossFadeAnimation()
        {
            // Fades the current page out in place while the next page slides in from the right and
            // fades from 0 to 1. It finishes through ShowSlide_CompletedAsync, so the same
            // post-transition switch runs as for a forward slide.
            _isProcessing = true;
            story = new Storyboard();

            Grid fadeOutGrid = FindName(_displayPageName) as Grid;
            DoubleAnimation fadeOutAnimation = createFadeAnimation(fadeOutGrid, 0);
            story.Completed += ShowSlide_CompletedAsync;
            story.Children.Add(fadeOutAnimation);

            Grid fadeInGrid = FindName(_nextPageName) as Grid;
            fadeInGrid.Opacity = 0;
            ThicknessAnimation slideInAnimation = createSlideAnimation(fadeInGrid, new Thickness(rightWidth, 0, 0, 0), new Thickness(0, 0, 0, 0), true);
            story.Children.Add(slideInAnimation);

            DoubleAnimation fadeInAnimation = createFadeAnimation(fadeInGrid, 1);
            story.Children.Add(fadeInAnimation);
            story.Begin();
            passAnimationEvent(_nextPageName, true);
        }

        /// <summary>
        /// 左の戻るボタンを押下した際のスライドアニメーション
        /// </summary>
        private void LeftBackButtonSlideAnimation()
        {
            // Used when the left pane's back button is pressed. It is the back half of
            // startSlideAnimation, but it raises no animation event.
            Logger.AddScreenTransitionLog(_displayPageName, _backPageName);
            _isProcessing = true;
            story = new Storyboard();

            Grid slideInGrid = FindName(_backPageName) as Grid;
            story.Completed += HideSlide_Completed;
            Grid slideOutGrid = FindName(_displayPageName) as Grid;
            ThicknessAnimation slideOutAnimation = createSlideAnimation(slideOutGrid, new Thickness(0, 0, 0, 0), new Thickness(rightWidth, 0, 0, 0), false);
            DoubleAnimation slideOutFadeAnimation = createFadeAnimation(slideOutGrid, 0);
            story.Children.Add(slideOutAnimation);
            story.Children.Add(slideOutFadeAnimation);

            ThicknessAnimation slideInAnimation = createSlideAnimation(slideInGrid, new Thickness(-rightWidth, 0, 0, 0), new Thickness(0, 0, 0, 0), true);
            slideInGrid.Visibility = Visibility.Visible;
            DoubleAnimation slideInFadeAnimation = createFadeAnimation(slideInGrid, 1);
            story.Children.Add(slideInAnimation);
            story.Children.Add(slideInFadeAnimation);

            story.Begin();
        }

        /// <summary>
        /// スライドアニメーションが終了した後の処理
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントオブジェクト</param>
        private async void ShowSlide_CompletedAsync(object sender, EventArgs e)
        {
            // Runs after any forward slide or cross-fade. It hides the old Grid, makes the old
            // page the back target, shows the new page and then applies per-page fix-ups. Because
            // it is async void, the ProcedurePage case can await the server before starting the
            // next slide.
            _isProcessing = false;
            (FindName(_displayPageName) as Grid).Visibility = Visibility.Hidden;
            _backPageName = _displayPageName;
            _displayPageName = _nextPageName;

            switch (_displayPageName)
            {
                // The user-ID page always backs up to the storage choice, whichever page led to
                // it.
                case "InputUserIDPage":
                    _backPageName = "SeletStorageDestinationPage";
                    break;
                // Arriving on ProcedurePage starts the start-of-use procedure at once, showing the
                // indicator without the gray overlay. The outcome chooses the next page, and the
                // case ends with another forward slide.
                case "ProcedurePage":
                    {
                        IndicaterShow(false);
                        Connection connection = new Connection();
                        StringBuilder sbMsg;
                        sbMsg = connection.GetStringLength(StringKey.errorMessage);

                        // If no request is selected, the request matching the current host, user
                        // ID and store is looked up.
                        if (_ApplyingRequestInfo == null)
                        {
                            RequestManager requestManager = RequestManager.Instance();
                            _ApplyingRequestInfo = requestManager.GetRequestInfo(_hostName, _userID, _useLocalMachineStore);
                        }

                        //利用開始手続き
                        bool isCertified = await connection.StartProcedurePlusAsync(_ApplyingRequestInfo, _password, sbMsg);

                        mC_launched_if.Init();//URL近道 未使用化

                        IndicaterHide();
                        if (isCertified)
                        {
                            if (_isDeviceNote)
                            {
                                SetProcedureCompleteAndDeviceNotePage();
                                _nextPageName = "ProcedureCompleteAndDeviceNotePage";
                            }
                            else
                            {
                                SetProcedureCompletePage();
                                _nextPageName = "ProcedureCompletePage";
                            }
                        }
                        else
                        {
                            // On failure, the error is shown and the pane moves to the request
                            // list when more than one request is pending, or to the approval
                            // status of the last request otherwise.
                            ErrorMessageBoxShow(sbMsg.ToString());
                            RequestManager requestManager = RequestManager.Instance();
                            int requestCount = requestManager.RequestCount();
                            if (requestCount > 1)
                            {
                                SetRequestListPage();
                                _nextPageName = "RequestListPage";
                            }
                            else
                            {
                                List<RequestInfo> requestInfos = requestManager.RequestItems();
                                _ApplyingRequestInfo = requestInfos[requestCount - 1];
                                passCertificateEvent(_ApplyingRequestInfo, false);
                                SetApprovalConfirmationPage();
                                _nextPageName = "ApprovalConfimationPage";
                            }
                        }
                        startSlideAnimation(true);
                        break;
                    }
                // When InputPasswordPage is reached from the renewal notice, its back target
                // becomes the certificate list, which is loaded now so that it is ready.
                case "InputPasswordPage":
                    if (_backPageName.Equals("NotificationReApplyPage"))
                    {
                        SetCertificateListPage();
                        _backPageName = "CertificateListPage";
                    }
                    break;
            }
        }

        /// <summary>
        /// 引っ込みスライドアニメーションが終了した後の処理
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントオブジェクト</param>
        private void HideSlide_Completed(object sender, EventArgs e)
        {
            // Runs after a back slide. It hides the old Grid, makes it the forward target and
            // shows the back target. Because only one step of history is kept, the switch sets
            // where each page goes back to from here.
            _isProcessing = false;
            (FindName(_displayPageName) as Grid).Visibility = Visibility.Hidden;
            _nextPageName = _displayPageName;
            _displayPageName = _backPageName;
            switch (_displayPageName)
            {
                // Back at the top there is nothing further back. SetTopPage resets the applied
                // data and the button layout.
                case "SelectItemPage":
                    _backPageName = null;
                    //URL近道 未使用化
                    mC_launched_if.Init();
                    SetTopPage();
                    break;
                case "CertificateListPage":
                    //URL近道 未使用化
                    mC_launched_if.Init();
                    break;
                case "InputHostNamePage":
                    // The host page backs up to the withdrawn page during a reapply. Otherwise it
                    // backs up to the certificate list when certificates exist, or to the top
                    // page.
                    if (_isReApplyingProcedure)
                    {
                        _backPageName = "WithdrawnAlradyPage";
                        _isReApplyingProcedure = false;
                    }
                    else if (IsExistenceCertificate())
                    {
                        _backPageName = "CertificateListPage";
                    }
                    else
                    {
                        _backPageName = "SelectItemPage";
                    }
                    break;
                case "DownloadCertificatePage":
                    _backPageName = "InputHostNamePage";
                    break;
                case "SeletStorageDestinationPage":
                    _backPageName = "InputHostNamePage";
                    break;
                case "InputUserIDPage":
                    _backPageName = "SeletStorageDestinationPage";
                    break;
                case "InputMailPage":
                    // A renewal skips the user-ID step, so the mail page backs up to the password
                    // page instead.
                    if (_ReApplyingCertificateInfo == null)
                    {
                        _backPageName = "InputUserIDPage";
                    }
                    else
                    {
                        _backPageName = "InputPasswordPage";
                    }
                    break;
                case "ReasonPage":
                    _backPageName = "InputMailPage";
                    break;
                case "ConfirmPage":
                    // The confirmation page backs up to whichever page came before it: the device
                    // note when one applies, otherwise the reason page.
                    if (_isDeviceNote)
                    {
                        _backPageName = "DeviceNotePage";
                    }
                    else
                    {
                        _backPageName = "ReasonPage";
                    }
                    break;
                case APIDPageName:
                    _backPageName = "SelectItemPage";
                    break;
                case "ApprovalConfimationPage":
                    // With more than one pending request the status page backs up to a freshly
                    // built list; with one or none it backs up to the top.
                    RequestManager requestManager = RequestManager.Instance();
                    int requestCount = requestManager.RequestCount();
                    if (requestCount > 1)
                    {
                        SetRequestListPage();
                        _backPageName = "RequestListPage";
                    }
                    else
                    {
                        _backPageName = "SelectItemPage";
                    }
                    break;
                case "InputPasswordPage":
                    // The password page backs up to the certificate list when renewing, or to the
                    // status page when checking a request.
                    if (_ReApplyingCertificateInfo != null)
                    {
                        _backPageName = "CertificateListPage";
                    }
                    else
                    {
                        _backPageName = "ApprovalConfimationPage";
                    }
                    break;
                // The list is rebuilt on return so that it shows the current states and dates.
                case "RequestListPage":
                    SetRequestListPage();
                    break;
                case "DeviceNotePage":
                    _backPageName = "ReasonPage";
                    break;
                case "DeviceNoteAutoPage":
                    _backPageName = "InputUserIDPage";
                    break;
            }
        }

        private void NoneObjectPageSlideAnimation_Completed(object sender, EventArgs e)
        {
            // Rotates only the display and back names and leaves the back target unchanged. The
            // callers have already chosen the destination.
            _isProcessing = false;
            (FindName(_displayPageName) as Grid).Visibility = Visibility.Hidden;
            _backPageName = _displayPageName;
            _displayPageName = _nextPageName;
        }

        /// <summary>
        /// 左の戻るボタンを押下した際に代理処理を行う
        /// </summary>
        /// <param name="leftPageName">左画面の戻るボタンの名前</param>
        public void LeftBackButtonEvent(string leftPageName)
        {
            // Public entry used by the left pane with the page to return to. It does not test
            // _isProcessing; it resets it before the back slide sets it again.
            _isProcessing = false;
            _backPageName = leftPageName;

            LeftBackButtonSlideAnimation();
        }

        /// <summary>
        /// 申請情報をクリア
        /// </summary>
        private void RefreshApplyInfo()
        {
            // Clears both selections. Both events are then raised with null so that listeners
            // clear what they show.
            _ApplyingRequestInfo = null;
            _ReApplyingCertificateInfo = null;
            passCertificateEvent(_ApplyingRequestInfo, false);
            passCertificateEvent(_ReApplyingCertificateInfo, true);
        }

        /// <summary>
        /// APIDの表示
        /// </summary>
        private void SetAPID()
        {
            // Reads the current and legacy APIDs from the native library into sized buffers and
            // binds them, with the copy, mail and store settings from the custom config, to the
            // APID page and its button. An empty computer APID is treated as fatal: the user sees
            // a message, the event is logged and the process exits.
            Connection connection = new Connection();
            StringBuilder errMsg;
            StringBuilder info;
            errMsg = connection.GetStringLength(StringKey.apidComputer);
            info = connection.GetStringLength(StringKey.apidUser);
            StringBuilder tc_apid_computer = connection.GetStringLength(StringKey.apidComputer);
            getAPID(info, tc_apid_computer);
            // An empty computer APID after getAPID is the failure signal checked here.
            if ("" == tc_apid_computer.ToString())
            {
                var Message = Rsc.appStartupAPIDLoadErrorMessage;
                MsgBox.Show(Message, Rsc.error, MessageBoxButton.OK, MessageBoxImage.Hand);
                Logger.addLog(0, Message);
                Environment.Exit(0);
                return;
            }
            var legacy_tc_apid_user = connection.GetStringLength(StringKey.apidUser);
            var legacy_tc_apid_computer = connection.GetStringLength(StringKey.apidComputer);
            getLegacyAPID(legacy_tc_apid_user, legacy_tc_apid_computer);

            CustomConfig customConfig = LoadCustomConfig();

            var aPID = new APID();
            aPID.UserAPID = info.ToString();
            aPID.ComputerAPID = tc_apid_computer.ToString();
            aPID.legacyUserAPID = legacy_tc_apid_user.ToString();
            aPID.legacyComputerAPID = legacy_tc_apid_computer.ToString();
            aPID.titleLegacyUserAPID = Rsc.commonUser + "(Legacy)";
            aPID.titleLegacyComputerAPID = Rsc.commonComputer + "(Legacy)";
            aPID.IsVisibilityCopy = customConfig.IsVisibilityCopyButton;
            aPID.IsVisibilityMail = customConfig.IsVisibilityMailButton;
            aPID.IsUsingUserStrage = customConfig.IsUsingUserStrage;
            aPID.IsUsingComputerStrage = customConfig.IsUsingComputerStrage;
            (FindName(APIDPageName) as Grid).DataContext = aPID;
            (FindName("APIDButton") as Button).DataContext = aPID;

            // The click timers are created only here, after the APIDs load successfully.
            // OnLButtonDown_apidPage and stop_timers rely on them existing.
            prepare_timer();
        }

        /// <summary>
        /// APIDの表示を切り替える
        /// </summary>
        private void switch_APID_value(Grid tC_grid)
        {
            // Switches between the current and legacy APID views. If the current user title is
            // visible, the four current elements collapse and the four legacy elements become
            // visible; otherwise the reverse happens. visible_legacy is applied to the current
            // elements and visible_normal to the legacy ones.
            Visibility visible_normal = Visibility.Hidden;
            Visibility visible_legacy = Visibility.Hidden;

            TextBlock tC_aPIDuser_title = (TextBlock)tC_grid.FindName("APIDuser_title");
            if (tC_aPIDuser_title.Visibility == Visibility.Visible)
            {
                visible_normal = Visibility.Visible;
                visible_legacy = Visibility.Collapsed;
            }
            else
            {
                visible_normal = Visibility.Collapsed;
                visible_legacy = Visibility.Visible;
            }

            ((TextBlock)tC_grid.FindName("APIDuser_title")).Visibility = visible_legacy;
            ((Label)tC_grid.FindName("APIDuser_value")).Visibility = visible_legacy;
            ((TextBlock)tC_grid.FindName("APIDcomputer_title")).Visibility = visible_legacy;
            ((Label)tC_grid.FindName("APIDcomputer_value")).Visibility = visible_legacy;
            ((TextBlock)tC_grid.FindName("legacyAPIDuser_title")).Visibility = visible_normal;
            ((Label)tC_grid.FindName("legacyAPIDuser_value")).Visibility = visible_normal;
            ((TextBlock)tC_grid.FindName("legacyAPIDcomputer_title")).Visibility = visible_normal;
            ((Label)tC_grid.FindName("legacyAPIDcomputer_value")).Visibility = visible_normal;
        }

        /// <summary>
        /// APIDを画面に表示する
        /// </summary>
        private void display_APID_value()
        {
            // Makes sure the current APIDs, not the legacy ones, are shown each time the APID page
            // opens, and stops any click count in progress.
            Grid tC_grid = (Grid)this.FindName(APIDPageName);
            TextBlock tC_aPIDuser_title = (TextBlock)tC_grid.FindName("APIDuser_title");
            if (tC_aPIDuser_title.Visibility != Visibility.Visible)
            {
                switch_APID_value(tC_grid);
            }
            stop_timer();
        }

        private void prepare_timer()
        {
            // Both timers tick every 1 ms and measure elapsed time against DateTime.Now. The
            // limits are built from z_timeLimit (10 s) and z_timeLimit_noCount (2 s).
            z_clickCountTimer = new DispatcherTimer(DispatcherPriority.Normal);
            z_clickCountTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);
            z_clickCountTimer.Tick += new EventHandler(clickCountTimer_Tick);
            z_limittimespan = new TimeSpan(0, 0, z_timeLimit);

            z_clickNoCountTimer = new DispatcherTimer(DispatcherPriority.Normal);
            z_clickNoCountTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);
            z_clickNoCountTimer.Tick += new EventHandler(clickNoCountTimer_Tick);
            z_limittimespan_noCount = new TimeSpan(0, 0, z_timeLimit_noCount);
        }

        private void clickCountTimer_Tick(object sender, EventArgs e)
        {
            // Stops the count once the elapsed time reaches the limit. With z_timeLimit 10, a tick
            // at 10.000 s or later stops the timer and resets z_clickCounter through stop_timer.
            z_nowtimespan = DateTime.Now.Subtract(z_startTime);
            display_debug();

            // z_limittimespan < z_nowtimespan
            if (0 <= TimeSpan.Compare(z_nowtimespan, z_limittimespan))
            {
                stop_timer();
            }
        }

        private void clickNoCountTimer_Tick(object sender, EventArgs e)
        {
            // Ends the pause after z_timeLimit_noCount seconds, after which clicks are counted
            // again.
            z_nowtimespan_noCount = DateTime.Now.Subtract(z_startTime_noCount);

            // z_limittimespan_noCount < z_nowtimespan_noCount
            if (0 <= TimeSpan.Compare(z_nowtimespan_noCount, z_limittimespan_noCount))
            {
                stop_timer_noCount();
            }
        }

        private void start_timer()
        {
            // A running timer is not restarted, so the 10 s window counts from the first click of
            // a series, not the latest one.
            if (z_clickCountTimer.IsEnabled)
            {
                return;
            }

            display_debug();

            z_startTime = DateTime.Now;
            z_clickCountTimer.Start();
        }

        private void start_timer_noCount()
        {
            if (z_clickNoCountTimer.IsEnabled)
            {
                return;
            }

            z_startTime_noCount = DateTime.Now;
            z_clickNoCountTimer.Start();
        }

        private void stop_timer()
        {
            // The counter is reset only when the timer was running. An expired or never-started
            // series therefore leaves z_clickCounter as it is.
            if (z_clickCountTimer.IsEnabled)
            {
                z_clickCountTimer.Stop();
                z_clickCounter = 0;
                display_debug();
            }
        }

        private void stop_timer_noCount()
        {
            if (z_clickNoCountTimer.IsEnabled)
            {
                z_clickNoCountTimer.Stop();
                display_debug();
            }
        }

        private void stop_timers()
        {
            this.stop_timer();
            this.stop_timer_noCount();
        }

        private void display_debugText(string t_sz, Brush t_br)
        {
            if (z_fEnable_display_debugText)
            {
                Grid tC_grid = (Grid)this.FindName(APIDPageName);
                TextBlock tC_debugText = (TextBlock)tC_grid.FindName("debugText");
                tC_debugText.Text = t_sz;
                tC_debugText.Foreground = t_br;
            }
        }

        private void display_debug()
        {
            if (z_clickCountTimer.IsEnabled)
            {
                // Shows the remaining time as seconds:milliseconds next to the count, for example
                // "07:250   3", in Navy while counting and in Red during the pause.
                TimeSpan rest = z_limittimespan - z_nowtimespan;
                string str = rest.ToString(@"ss\:fff");
                string str_counter = z_clickCounter.ToString();
                display_debugText("" + str + "   " + str_counter, Brushes.Navy);
            }
            else if (z_clickNoCountTimer.IsEnabled)
            {
                TimeSpan rest = z_limittimespan_noCount - z_nowtimespan_noCount;
                string str = rest.ToString(@"ss\:fff");
                string str_counter = z_clickCounter.ToString();
                display_debugText("" + str + "   " + str_counter, Brushes.Red);
            }
            else
            {
                display_debugText("", Brushes.Navy);
            }
        }

        /// <summary>
        /// Counts clicks on the APID page outside the pause. Clicks 1 to 6 start or keep the 10 s
        /// timer. Click 7 within the window stops it, which resets the count, fades the page while
        /// switching to the other APID set, and starts the 2 s pause. e.Handled stops the click
        /// from going further.
        /// </summary>
        private void OnLButtonDown_apidPage(object sender, MouseButtonEventArgs e)
        {
            if (!z_clickNoCountTimer.IsEnabled)
            {
                z_clickCounter++;
                if (z_triggerClickCount <= z_clickCounter)
                {
                    stop_timer();

                    Grid ob = (Grid)sender;

                    createFadeOutAnimation(APIDPageName);
                    switch_APID_value(ob);
                    createFadeInAnimation(APIDPageName);

                    start_timer_noCount();
                }
                else
                {
                    start_timer();
                }
            }
            display_debug();

            e.Handled = true;
        }

        /// <summary>
        /// APIDのコピー
        /// </summary>
        private void OnAPIDCopy(object sender, RoutedEventArgs e)
        {
            // Using copy or mail abandons any gesture in progress, so both timers stop first.
            stop_timers();

            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);

            copyAPID();
        }

        /// <summary>
        /// APIDのメール送信
        /// </summary>
        private void OnAPIDMail(object sender, RoutedEventArgs e)
        {
            stop_timers();

            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);

            sendMailOfAPID();
        }

        /// <summary>
        /// トップページ表示
        /// </summary>
        private void SetTopPage()
        {
            // Prepares the top page. It clears any selection, then lays out the buttons: with
            // pending requests the application and APID buttons sit at bottom margin 375 and the
            // status button shows; with none they sit at 230 and the status button is hidden. For
            // a URL-scheme launch it either reports the parse error and closes the main window, or
            // presses the application button.
            RefreshApplyInfo();
            Button applicationButton = this.FindName("ApplicationButton") as Button;
            Button apidButton = this.FindName("APIDButton") as Button;
            Button approvalConfirmButton = this.FindName("ApprovalConfirmButton") as Button;
            if (RequestManager.Instance().RequestCount() > 0)
            {
                Thickness applicationMargin = new Thickness(20, 0, 0, 375);
                Thickness apidMargin = new Thickness(340, 0, 0, 375);
                applicationButton.Margin = applicationMargin;
                apidButton.Margin = apidMargin;
                approvalConfirmButton.Visibility = Visibility.Visible;
            }
            else
            {
                Thickness applicationMargin = new Thickness(20, 0, 0, 230);
                Thickness apidMargin = new Thickness(340, 0, 0, 230);
                applicationButton.Margin = applicationMargin;
                approvalConfirmButton.Visibility = Visibility.Hidden;
                apidButton.Margin = apidMargin;
            }

            _isReApplyingProcedure = false;

            if (mC_launched_if.IsURLscheme())
            {
                if (mC_launched_if.IsExist_Error())
                {
                    if (mC_launched_if.IsExist_Error())
                    {
                        string message = mC_launched_if.GetError();
                        Logger.addLog((uint)SKMLogLevels.Error, message);
                        message = Rsc.URLschemeIsNotAvailable;
                        Logger.addLog((uint)SKMLogLevels.Error, message);
                        MsgBox.Show(message, Rsc.error, MessageBoxButton.OK, MessageBoxImage.Hand);
                        Application.Current.MainWindow.Close();
                        return;
                    }
                }
                else
                {
                    // For a valid URL-scheme launch, the application button is pressed for the
                    // user; the next pages repeat this pattern.
                    Butext.PerformClick(applicationButton);
                }
            }
        }

        /// <summary>
        /// テキストボックスとテキストブロックの表示を切り替える
        /// </summary>
        /// <param name="szName_TextBox">テキストボックス名</param>
        /// <param name="szName_TextBlock">テキストブロック名</param>
        /// <param name="fShow_TextBox">テキストボックスの表示にするかどうか</param>
        private void Show_TextBox_or_TextBlock(string szName_TextBox, string szName_TextBlock, bool fShow_TextBox)
        {
            // Hiding the box copies its text into the TextBlock, so a value from the URL scheme is
            // shown read-only in the same place.
            TextBox tB = this.FindName(szName_TextBox) as TextBox;
            TextBlock tB2 = this.FindName(szName_TextBlock) as TextBlock;

            if (!fShow_TextBox)
            {
                tB.Visibility = Visibility.Collapsed;
                tB2.Text = tB.Text;
                tB2.Visibility = Visibility.Visible;
            }
            else
            {
                tB.Visibility = Visibility.Visible;
                tB2.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// パスワードボックスとテキストブロックの表示を切り替える
        /// </summary>
        /// <param name="szName_PasswordBox">パスワードボックス名</param>
        /// <param name="szName_TextBlock">テキストブロック名</param>
        /// <param name="fShow_TextBox">テキストボックスの表示にするかどうか</param>
        private void Show_PasswordBox_or_TextBlock(string szName_PasswordBox, string szName_TextBlock, bool fShow_TextBox)
        {
            PasswordBox tB = this.FindName(szName_PasswordBox) as PasswordBox;
            TextBlock tB2 = this.FindName(szName_TextBlock) as TextBlock;

            if (!fShow_TextBox)
            {
                tB.Visibility = Visibility.Collapsed;
                // The read-only view always shows 8 mask characters, whatever the real password
                // length.
                tB2.Text = new string(tB.PasswordChar, 8);
                tB2.Visibility = Visibility.Visible;
            }
            else
            {
                tB.Visibility = Visibility.Visible;
                tB2.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// アプリケーションボタンを押下した際のイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントの状態</param>
        private void OnStartApplication(object sender, RoutedEventArgs e)
        {
            // Clears any device-note title, then starts a fresh application at the host page if no
            // usable certificate exists, or opens the certificate list so the user can choose one
            // to renew.
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Label label = button.Template.FindName("ApplicationLabel", button) as Label;
            Logger.AddButtonClickLog(_displayPageName, label.Content as string);

            _deviceNoteTitle = "";
            passSetDeviceNoteTitleEvent();

            // IsExistenceCertificate counts only certificates that are not part of a request.
            if (!IsExistenceCertificate())
            {
                RefreshApplyInfo();
                SetApplyInfomation();
                _nextPageName = "InputHostNamePage";
                SetInputHostPage();
            }
            else
            {
                _nextPageName = "CertificateListPage";
                SetCertificateListPage();
            }
            startSlideAnimation(true);
        }

        /// <summary>
        /// APIDボタンを押下した際のイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントの状態</param>
        private void OnStartAPID(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Label label = button.Template.FindName("APIDLabel", button) as Label;
            Logger.AddButtonClickLog(_displayPageName, label.Content as string);

            _nextPageName = APIDPageName;
            // The APID page opens on the current values, not the legacy ones.
            display_APID_value();

            startSlideAnimation(true);
        }

        /// <summary>
        /// 申請状況確認ボタンを押下した際のイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントの状態</param>
        private void OnStartApprovalConfirm(object sender, RoutedEventArgs e)
        {
            // Opens the request status. With more than one request it shows the list. With one
            // request it shows that request directly: on WithdrawnAlradyPage when it was rejected,
            // dropped or failed, otherwise on the confirmation page.
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            RefreshApplyInfo();
            Button button = sender as Button;
            Label label = button.Template.FindName("ApprovalConfirmLabel", button) as Label;
            Logger.AddButtonClickLog(_displayPageName, label.Content as string);

            RequestManager requestManager = RequestManager.Instance();
            int requestCount = requestManager.RequestCount();
            if (requestCount > 1)
            {
                SetRequestListPage();
                _nextPageName = "RequestListPage";
            }
            else
            {
                List<RequestInfo> requestInfos = requestManager.RequestItems();
                _ApplyingRequestInfo = requestInfos[0];
                passCertificateEvent(_ApplyingRequestInfo, false);
                RequestInfo info = _ApplyingRequestInfo;
                // LastUpdate is overwritten in place with its yyyy/MM/dd form before binding, so
                // the shared RequestInfo now holds the display string.
                info.LastUpdate = ConvertShowDateString(info.LastUpdate);
                if (_ApplyingRequestInfo.State.Equals(State.Rejected) || _ApplyingRequestInfo.State.Equals(State.Dropped) || _ApplyingRequestInfo.State.Equals(State.Failure))
                {
                    WithdrawnAlradyPage.DataContext = info;
                    _nextPageName = "WithdrawnAlradyPage";
                }
                else
                {
                    ApprovalConfimationPage.DataContext = info;
                    _nextPageName = "ApprovalConfimationPage";
                }
            }
            startSlideAnimation(true);
        }

        /// <summary>
        /// 証明書が存在しているかどうかを判定する関数
        /// </summary>
        /// <returns>true おそらく存在している / false 存在しない</returns>
        private bool IsExistenceCertificate()
        {
            // True when at least one certificate exists outside the request list; 0 gives false.
            int count = CertificateManager.Instance().CertificateInRequestExcludingCount();
            if (count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 申請情報をセットする
        /// </summary>
        private void SetApplyInfomation()
        {
            // Fills the host, port, user and store fields from one source, in this order of
            // preference: the certificate being renewed, then the pending request, then the custom
            // config defaults. It then writes them into the text boxes and clears mail, reason and
            // device note. The HTTP port starts at "80" and only the config can change it.
            CustomConfig customConfig = LoadCustomConfig();

            SeletStorageDestinationPage.DataContext = customConfig;
            InputHostNamePage.DataContext = customConfig;
            string httpPort = "80";

            if (_ReApplyingCertificateInfo != null)
            {
                // A renewal host without a port part gets 443: "name" gives port "443" and
                // "name:8443" gives port "8443".
                string[] Hostinfo = _ReApplyingCertificateInfo.Host.Split(':');
                _hostName = Hostinfo[0];
                if (Hostinfo.Count() > 1)
                {
                    _portNumber = Hostinfo[1];
                }
                else
                {
                    _portNumber = "443";
                }

                _userID = _ReApplyingCertificateInfo.UserID;
                _useLocalMachineStore = _ReApplyingCertificateInfo.Type.Equals(Rsc.commonComputer);
            }
            else if (_ApplyingRequestInfo != null)
            {
                string[] Hostinfo = _ApplyingRequestInfo.Host.Split(':');
                _hostName = Hostinfo[0];
                _portNumber = Hostinfo[1];

                _userID = _ApplyingRequestInfo.UserID;
                _useLocalMachineStore = _ApplyingRequestInfo.Type.Equals(Rsc.commonComputer);

                // The storage page is rebound to a config object whose "yes"/"no" store flags
                // match the store type of the request being resumed.
                CustomConfig customConfig2 = LoadCustomConfig();
                if (_useLocalMachineStore)
                {
                    customConfig2.IsUsingComputerStrage = "yes";
                    customConfig2.IsUsingUserStrage = "no";
                }
                else
                {
                    customConfig2.IsUsingComputerStrage = "no";
                    customConfig2.IsUsingUserStrage = "yes";
                }
                SeletStorageDestinationPage.DataContext = customConfig2;
            }
            else
            {
                if (!string.IsNullOrEmpty(customConfig.Host))
                {
                    //HostからPortを含めたHost名を分解して設定する
                    string[] SplitHost = customConfig.Host.Split(':');
                    if (SplitHost.Length > 1)
                    {
                        _portNumber = SplitHost[SplitHost.Length - 1];
                        _hostName = customConfig.Host.Remove((customConfig.Host.Length) - (_portNumber.Length + 1), (_portNumber.Length + 1));
                    }
                    else
                    {
                        // A host without a port part takes 443, as a renewal does.
                        _hostName = customConfig.Host;
                        _portNumber = "443";
                    }
                }
                if (!string.IsNullOrEmpty(customConfig.HttpPort))
                {
                    httpPort = customConfig.HttpPort;
                }

                _userID = "";
                _useLocalMachineStore = false;
            }

            // The fields are written after the branches so that all three sources fill the same
            // boxes the same way.
            TextBox hostnameTb = this.FindName(HostNameTextBoxName) as TextBox;
            TextBox portNumberTb = this.FindName(HttpsPortNumberTextBoxName) as TextBox;
            TextBox httpPortTb = this.FindName(HttpPortNumberTextBoxName) as TextBox;
            TextBox useridTb = this.FindName(UseridTextBoxName) as TextBox;
            TextBox mailTb = this.FindName(MailTextBoxName) as TextBox;
            TextBox reasonTb = this.FindName(ReasonTextBoxName) as TextBox;
            TextBox deviceNoteTb = this.FindName(DeviceNoteTextBoxName) as TextBox;

            hostnameTb.Text = _hostName;
            portNumberTb.Text = _portNumber;
            httpPortTb.Text = httpPort;
            useridTb.Text = _userID;
            _mailAddress = "";
            mailTb.Text = "";
            reasonTb.Text = "";
            deviceNoteTb.Text = "";
        }

        /// <summary>
        /// ホスト名入力画面を表示するための準備を行う
        /// </summary>
        private void SetInputHostPage()
        {
            // Prepares the host page. Next is enabled only when both host and port hold text, and
            // the host text is selected only when IsReadonlyHost is "no". For a URL-scheme launch
            // the given host and port replace the fields, non-empty values are shown read-only,
            // and a non-empty host presses next after 500.
            TextBox hostnameTb = this.FindName(HostNameTextBoxName) as TextBox;
            TextBox portNumberTb = this.FindName(HttpsPortNumberTextBoxName) as TextBox;
            Button nextButton = GetNextButtonOfPage(_nextPageName);

            //フォーカスをホスト名入力欄に設定する
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(hostnameTb), hostnameTb);

            // ホスト名入力欄が空欄だったら次へボタンを押下できない
            CustomConfig customConfig = LoadCustomConfig();
            if (hostnameTb.Text.Length > 0 && portNumberTb.Text.Length > 0)
            {
                nextButton.IsEnabled = true;
                if(customConfig.IsReadonlyHost.Equals("no"))
                {
                    hostnameTb.SelectAll();
                }
            }
            else
            {
                nextButton.IsEnabled = false;
            }

            // URLスキームで指定された項目はテキストボックス内を入力不可にする

            if (mC_launched_if.IsURLscheme())
            {
                String host = mC_launched_if.GetHost();
                String port = mC_launched_if.GetHTTPSport();

                hostnameTb.Text = host;
                portNumberTb.Text = port;

                Show_TextBox_or_TextBlock(HostNameTextBoxName, "InputHostNamePageHostNameTextBlock", host.Length == 0);
                Show_TextBox_or_TextBlock(HttpsPortNumberTextBoxName, "InputHostNamePagePortNumberTextBlock", port.Length == 0);

                if (0 < host.Length)
                {
                    nextButton.IsEnabled = true;
                    Butext.PerformClickByTimer(nextButton, 500);
                    return;
                }
            }
            else
            {
                Show_TextBox_or_TextBlock(HostNameTextBoxName, "InputHostNamePageHostNameTextBlock", true);
                Show_TextBox_or_TextBlock(HttpsPortNumberTextBoxName, "InputHostNamePagePortNumberTextBlock", true);
            }
        }

        /// <summary>
        /// ホスト名入力画面の次へボタンを押下した際のイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントの状態</param>
        private async void OnInputHostPageNextButton(object sender, RoutedEventArgs e)
        {
            // Checks the server on the entered host and port, asks the user to accept an
            // unverified or untrusted certificate, then tries to install the CA certificates. If
            // none were installed, it slides forward to the storage choice. If some were
            // installed, it arranges the names so that a back slide brings the host page in again.
            // For a URL-scheme launch it then presses the store button or the host page's next
            // button.
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);

            TextBox hostnameTb = this.FindName(HostNameTextBoxName) as TextBox;
            TextBox portNumberTb = this.FindName(HttpsPortNumberTextBoxName) as TextBox;
            _portNumber = portNumberTb.Text;
            _hostName = hostnameTb.Text;
            bool isNext_animation = true;

            IndicaterShow(true);
            Connection connection = new Connection();
            StringBuilder sbConnectResult;
            sbConnectResult = connection.GetStringLength(StringKey.errorMessage);
            await connection.StartHostConnectionAndVerifyAsync(
                _hostName,
                uint.Parse(_portNumber),
                sbConnectResult);
            // The connection result is JSON written into the buffer; isConnected false shows the
            // server message and leaves the page unchanged.
            ConnectResult connectResult = Newtonsoft.Json.JsonConvert.DeserializeObject<ConnectResult>(sbConnectResult.ToString());
            IndicaterHide();

            if (!connectResult.isConnected)
            {
                ErrorMessageBoxShow(connectResult.message);
                return;
            }

            if (connectResult.server_cert_verify.isVerified && connectResult.server_cert_verify.isTrusted)
            {
                _nextPageName = "SeletStorageDestinationPage";
            }
            else
            {
                //警告メッセージ
                string warningTitle = Rsc.caution;
                string warningMessage = Rsc.HTTPSwarning.Replace("%host_name%", _hostName);
                MessageBoxResult warningResult = SelectMessageBoxShow(warningMessage, warningTitle, SKMMEssageBoxButtonType.EndContinue);
                // Anything other than OK from the warning box stops here with no transition.
                if (MessageBoxResult.OK != warningResult)
                {
                    return;
                }
            }
            _isProcessing = true;
            IndicaterShow(true);
            StringBuilder installCACertificateResultJSON;
            installCACertificateResultJSON = connection.GetStringLength(StringKey.errorMessage);
            bool isSucceeded_installCACertificate = await connection.VerifyAndInstallCACertificationAsync(
                _hostName,
                uint.Parse(_portNumber),
                installCACertificateResultJSON
            );
            InstallCACertificateResult installCACertificateResult = Newtonsoft.Json.JsonConvert.DeserializeObject<InstallCACertificateResult>(installCACertificateResultJSON.ToString());
            _isProcessing = false;

            IndicaterHide();
            // These names are overwritten here instead of being rotated by a slide, so the next
            // slide starts from a known state.
            _backPageName = "InputHostNamePage";
            _displayPageName = "SeletStorageDestinationPage";
            if (!isSucceeded_installCACertificate)
            {
                ErrorMessageBoxShow(installCACertificateResult.message.ToString());
                return;
            }
            // With no CA certificate installed, a forward slide runs from the host page to the
            // storage choice. With one or more installed, isNext_animation becomes false and the
            // back slide brings InputHostNamePage in again.
            if (installCACertificateResult.countOfInstalledCACertificate == 0)
            {
                _nextPageName = "SeletStorageDestinationPage";
                _displayPageName = "InputHostNamePage";
            }
            else
            {
                isNext_animation = false;
            }

            startSlideAnimation(isNext_animation);

            //URL近道 証明書がある場合のみ動作
            if (mC_launched_if.IsURLscheme())
            {
                if (isNext_animation)
                {
                    CustomConfig customConfig = LoadCustomConfig();
                    if (mC_launched_if.IsComputerStore())
                    {
                        customConfig.IsUsingComputerStrage = "yes";
                        customConfig.IsUsingUserStrage = "no";
                    }
                    else if (mC_launched_if.IsUserStore())
                    {
                        customConfig.IsUsingComputerStrage = "no";
                        customConfig.IsUsingUserStrage = "yes";
                    }

                    // The storage page is bound to the store choice from the URL scheme before the
                    // matching button is pressed for the user.
                    SeletStorageDestinationPage.DataContext = customConfig;

                    //コンピュータ に保存のボタンを押下
                    if (mC_launched_if.IsComputerStore())
                    {
                        Butext.PerformClickByTimer(this.FindName("ComputerButton") as Button, 500);
                    }
                    //ユーザー に保存のボタンを押下
                    else if (mC_launched_if.IsUserStore())
                    {
                        Butext.PerformClickByTimer(this.FindName("UserButton") as Button, 500);
                    }
                }
                else
                {
                    //ホスト名入力画面の次へボタンを押下
                    Butext.PerformClickByTimer(GetNextButtonOfPage("InputHostNamePage"), 500);
                }
            }
        }

        /// <summary>
        /// SKM証明書ダウンロード画面を表示
        /// </summary>
        private void SetDownloadCertificatePage()
        {
            // Focuses the HTTP port field and selects its text so a new value replaces it.
            TextBox tB = this.FindName(HttpPortNumberTextBoxName) as TextBox;

            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(tB), tB);
            tB.SelectAll();
        }

        /// <summary>
        /// SKM証明書ダウンロードページでインストールボタンを押下した際のイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントの状態</param>
        private async void OnDownloadCertificateButton(object sender, RoutedEventArgs e)
        {
            // Installs the CA certificate over the HTTP port in the field, using the host from the
            // host page. On success it slides back; on failure it shows the server message and
            // stays.
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);

            _isProcessing = true;
            IndicaterShow(true);
            Connection connection = new Connection();
            StringBuilder message;
            message = connection.GetStringLength(StringKey.errorMessage);

            TextBox tB2 = this.FindName(HttpPortNumberTextBoxName) as TextBox;
            string httpPort = tB2.Text;
            bool isCertified = await connection.InstallCACertificationAsync(_hostName, uint.Parse(httpPort), message);
            IndicaterHide();
            _isProcessing = false;
            if (!isCertified)
            {
                ErrorMessageBoxShow(message.ToString());
                return;
            }

            startSlideAnimation(false);
        }

        /// <summary>
        /// ユーザーに保存ボタンを押下した際にイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントの状態</param>
        private void OnStoreUserButton(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Label label = button.Template.FindName("UserLabel", button) as Label;
            Logger.AddButtonClickLog(_displayPageName, label.Content as string);

            _nextPageName = "InputUserIDPage";
            // Choosing the user store clears the computer-store flag before the user-ID page is
            // prepared.
            _useLocalMachineStore = false;
            SetInputUserIDPasswordPage();
            startSlideAnimation(true);
        }

        /// <summary>
        /// コンピュータに保存ボタンを押下した際にイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントの状態</param>
        private void OnStoreComputerButton(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Label label = button.Template.FindName("ComputerLabel", button) as Label;
            Logger.AddButtonClickLog(_displayPageName, label.Content as string);

            _nextPageName = "InputUserIDPage";
            _useLocalMachineStore = true;
            SetInputUserIDPasswordPage();
            startSlideAnimation(true);
        }

        /// <summary>
        /// ユーザーID入力画面を表示するための準備を行う
        /// </summary>
        private void SetInputUserIDPasswordPage()
        {
            // Prepares the user-ID page. During a reapply the password box gets focus, otherwise
            // the user ID does. The password is cleared each time, so the test below finds it
            // empty and leaves next disabled. Only the URL-scheme branch can enable next, and it
            // presses next after 500 when both values are given.
            TextBox tB = this.FindName(UseridTextBoxName) as TextBox;
            PasswordBox pB = GetPasswordBoxOfPage(_nextPageName);
            Button nextButton = GetNextButtonOfPage(_nextPageName);
            bool state = false;

            if (_isReApplyingProcedure)
            {
                //フォーカスをパスワード入力欄に設定する
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(pB), pB);
                pB.SelectAll();
            }
            else
            {
                //フォーカスをユーザID入力欄に設定する
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(tB), tB);
                tB.SelectAll();
            }
            pB.Clear();

            // ユーザーID とパスワード入力欄が空欄かどうか判断するフラグ
            if (tB.Text.Length > 0 && pB.SecurePassword.Length > 0)
            {
                state = true;
            }
            else
            {
                state = false;
            }

            if (state == true)
            {
                nextButton.IsEnabled = true;
            }
            else
            {
                nextButton.IsEnabled = false;
            }

            // URLスキームで指定された項目はテキストボックス内を入力不可にする

            if (mC_launched_if.IsURLscheme())
            {
                String userId = mC_launched_if.GetUserID();
                String password = mC_launched_if.GetPassword();

                tB.Text = userId;
                pB.Password = password;

                Show_TextBox_or_TextBlock(UseridTextBoxName, "InputUserIDPageTextBlock", userId.Length == 0);
                Show_PasswordBox_or_TextBlock("InputUserIDPagePasswordBox", "InputUserIDPagePasswordTextBlock", password.Length == 0);

                if (0 < userId.Length && 0 < password.Length)
                {
                    nextButton.IsEnabled = true;
                    Butext.PerformClickByTimer(nextButton, 500);
                    return;
                }
            }
            else
            {
                Show_TextBox_or_TextBlock(UseridTextBoxName, "InputUserIDPageTextBlock", true);
                Show_PasswordBox_or_TextBlock("InputUserIDPagePasswordBox", "InputUserIDPagePasswordTextBlock", true);
            }
        }

        /// <summary>
        /// ユーザID入力ページで次のページへボタン押下時に呼び出されるイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントの状態</param>
        private async void OnInputUserIDPageNextButton(object sender, RoutedEventArgs e)
        {
            // Logs on with the user ID and password and follows the state the server reports.
            // Approved users apply at once and go to the device-note page or completion page.
            // Users with a pending request see the request status. Anyone else goes to the
            // invitation page or the mail page, depending on the service mode.
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);

            IndicaterShow(true);

            Connection connection = new Connection();
            StringBuilder message;
            StringBuilder status;
            message = connection.GetStringLength(StringKey.errorMessage);
            status = connection.GetStringLength(StringKey.logonInfo);

            var Password = _password;
            if (mC_launched_if.IsURLscheme())
            {
                string Mode = mC_launched_if.GetMode();
                string InvitationCode = mC_launched_if.GetInvitationCode();
                // When the URL scheme gives a mode, the password sent for this logon carries the
                // mode and invitation code joined by tabs. For example, password "pw", mode "m"
                // and code "c" give "pw\tm\tc".
                if (0 < Mode.Length)
                {
                    Password = Password + "\t" + Mode + "\t" + InvitationCode;
                }
            }
            bool isConnected = await connection.StartUserPasswordConnectionAsync(_hostName, uint.Parse(_portNumber), _userID, Password, _useLocalMachineStore, status, message);
            // The logon status is JSON; deviceNoteTitle is read as a string, and its length
            // decides whether device-note pages follow.
            UserInfo userInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<UserInfo>(status.ToString());

            if (isConnected)
            {
                _deviceNoteTitle = "";
                _deviceNoteValue = "";
                _isDeviceNote = userInfo.deviceNoteTitle.Length > 0;
                if (_isDeviceNote)
                {
                    _deviceNoteTitle = userInfo.deviceNoteTitle;
                    _deviceNoteValue = userInfo.deviceNoteValue;
                }
                passSetDeviceNoteTitleEvent();

                if (userInfo.state.Equals(State.Approved))
                {
                    string thumbprint = "";

                    // URLスキームが利用できるならThumbprintを取得する
                    if (mC_launched_if.IsURLscheme())
                    {
                        thumbprint = mC_launched_if.GetThumbprint();
                    }

                    // An approved user applies at once with empty mail and reason. The apply call
                    // receives the plain _password, not the tab-joined logon string.
                    bool success = await connection.StartApplyConnectionAsync(_hostName, uint.Parse(_portNumber), _userID, _password, _useLocalMachineStore, "", "", _deviceNoteValue, thumbprint, status, message);
                    IndicaterHide();
                    if (success)
                    {
                        if (status.ToString().Equals(State.Approved))
                        {
                            if (_isDeviceNote)
                            {
                                _nextPageName = "DeviceNoteAutoPage";
                                SetDeviceNoteAutoPage();
                            }
                            else
                            {
                                _nextPageName = "ApplicationCompletePage";
                                SetApplicationCompletePage(true);
                            }
                            // Only a chosen destination is slid in; otherwise this page stays.
                            startSlideAnimation(true);
                        }
                    }
                    else
                    {
                        ErrorMessageBoxShow(message.ToString());
                    }
                }
                else if (userInfo.state.Equals(State.Requested))
                {
                    //状態取得のため申請メッセージを送る
                    await connection.StartApplyConnectionAsync(_hostName, uint.Parse(_portNumber), _userID, _password, _useLocalMachineStore, "", "", _deviceNoteValue, null, status, message);
                    IndicaterHide();
                    RequestManager requestManager = RequestManager.Instance();
                    int requestCount = requestManager.RequestCount();
                    if (requestCount > 1)
                    {
                        SetRequestListPage();
                        _nextPageName = "RequestListPage";
                    }
                    else
                    {
                        SetApprovalConfirmationPage();
                        _nextPageName = "ApprovalConfimationPage";
                    }
                    // The pane slides out to an empty view, the pending-approval notice is shown,
                    // and then the chosen page fades in.
                    NoneObjectPageSlideAnimation();
                    InfoMessageBoxShow(Rsc.currentlyPendingApproval, Rsc.btnApprovalConf);
                    StartFadeInAnimation();
                }
                else
                {
                    IndicaterHide();
                    if (userInfo.serviceMode.Equals(epsapInfoValue.invitation))
                    {
                        _nextPageName = "InvitationPage";
                        // The raw status text is passed on so that the invitation call can send it
                        // back with the code.
                        SetInvitationPage(status.ToString());
                    }
                    else
                    {
                        _nextPageName = "InputMailPage";
                        SetInputMailAddressPage(userInfo.mailAddress);
                    }
                    startSlideAnimation(true);
                }
            }
            else
            {
                IndicaterHide();
                ErrorMessageBoxShow(message.ToString());
                ClearPasswordBox();
            }
        }

        /// <summary>
        /// メールアドレス入力画面を表示するための準備を行う
        /// </summary>
        /// <param name="mailAddress">メールアドレス</param>
        private void SetInputMailAddressPage(string mailAddress)
        {
            // Prepares the mail page. For the same user as last time, typed text is kept and the
            // server's address fills the box only when the box is empty. For a different user, the
            // server's address replaces the text. An empty box with no address from the server
            // disables next and shows skip.
            TextBox mailTb = this.FindName(MailTextBoxName) as TextBox;

            //フォーカスをメールアドレス入力欄に設定する
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(mailTb), mailTb);
            mailTb.SelectAll();

            Button nextButton = GetNextButtonOfPage(_nextPageName);
            Button skipButton = GetSkipButtonOfPage(_nextPageName);
            if (_userID.Equals(_tmpUserID))
            {
                if (string.IsNullOrEmpty(mailAddress))
                {
                    if (string.IsNullOrEmpty(mailTb.Text))
                    {
                        nextButton.IsEnabled = false;
                        skipButton.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(mailTb.Text))
                    {
                        mailTb.Text = mailAddress;
                    }
                    nextButton.IsEnabled = true;
                    skipButton.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(mailAddress))
                {
                    if (string.IsNullOrEmpty(mailTb.Text))
                    {
                        mailTb.Text = "";
                        nextButton.IsEnabled = false;
                        skipButton.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    mailTb.Text = mailAddress;
                    nextButton.IsEnabled = true;
                    skipButton.Visibility = Visibility.Hidden;
                }
            }
            _tmpUserID = _userID;
        }

        /// <summary>
        /// メールアドレス入力ページで次のページへボタン押下時に呼び出されるイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントの状態</param>
        private void OnInputMailAddressPageNextButton(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);

            // Next and skip both lead to the reason page; the mail address is read from
            // InputMailPageTextBox later, in SetConfirmPage and OnConfirmNextPageButton.
            _nextPageName = "ReasonPage";
            SetReasonPage();
            startSlideAnimation(true);
        }

        /// <summary>
        /// メールアドレス入力ページでスキップボタン押下時に呼び出されるイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントの状態</param>
        private void OnInputMailAddressPageSkipButton(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);

            _nextPageName = "ReasonPage";
            SetReasonPage();
            startSlideAnimation(true);
        }

        /// <summary>
        /// 理由入力画面を表示するための準備を行う
        /// </summary>
        private void SetReasonPage()
        {
            // Prepares the reason page, keeping any earlier text: with text, next is enabled and
            // skip hidden; without it, the reverse.
            TextBox reasonTb = this.FindName(ReasonTextBoxName) as TextBox;

            //フォーカスを理由入力欄に設定する
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(reasonTb), reasonTb);
            reasonTb.SelectAll();

            Button nextButton = GetNextButtonOfPage(_nextPageName);
            Button skipButton = GetSkipButtonOfPage(_nextPageName);
            if (reasonTb.Text.Length > 0)
            {
                nextButton.IsEnabled = true;
                skipButton.Visibility = Visibility.Hidden;
            }
            else
            {
                nextButton.IsEnabled = false;
                skipButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 理由入力ページで次のページへボタン押下時に呼び出されるイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントの状態</param>
        private void OnInputReasonPageNextButton(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);

            TextBox tB = GetTextBoxOfPage(_displayPageName);
            // The reason is read from "ReasonPageTextBox", found by the current page name plus
            // "TextBox".
            _applyReason = tB.Text;

            if (_isDeviceNote)
            {
                _nextPageName = "DeviceNotePage";
                SetDeviceNotePage();
            }
            else
            {
                SetConfirmPage();
                _nextPageName = "ConfirmPage";
            }

            startSlideAnimation(true);
        }

        /// <summary>
        /// 理由入力ページでスキップボタン押下時に呼び出されるイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントの状態</param>
        private void OnInputReasonPageSkipButton(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);

            TextBox tB = GetTextBoxOfPage(_displayPageName);
            _applyReason = tB.Text;

            if (_isDeviceNote)
            {
                _nextPageName = "DeviceNotePage";
                SetDeviceNotePage();
            }
            else
            {
                SetConfirmPage();
                _nextPageName = "ConfirmPage";
            }

            startSlideAnimation(true);
        }

        /// <summary>
        /// Prepares the device-note page with the title and default value from the server. Next or
        /// skip is shown depending on whether the value is empty.
        /// </summary>
        private void SetDeviceNotePage()
        {
            DeviceNotePageTitle.Text = _deviceNoteTitle;
            TextBox deviceNoteTb = this.FindName(DeviceNoteTextBoxName) as TextBox;

            deviceNoteTb.Text = _deviceNoteValue;

            //フォーカスを機器メモ入力欄に設定する
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(deviceNoteTb), deviceNoteTb);
            deviceNoteTb.SelectAll();

            Button nextButton = GetNextButtonOfPage(_nextPageName);
            Button skipButton = GetSkipButtonOfPage(_nextPageName);
            if (0 < deviceNoteTb.Text.Length)
            {
                nextButton.IsEnabled = true;
                skipButton.Visibility = Visibility.Hidden;
            }
            else
            {
                nextButton.IsEnabled = false;
                skipButton.Visibility = Visibility.Visible;
            }
        }

        private void OnDeviceNotePageNextButton(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);

            TextBox tB = GetTextBoxOfPage(_displayPageName);
            // The note value is read from the box on the current page, so an edited or empty value
            // goes to the confirmation page.
            _deviceNoteValue = tB.Text;

            SetConfirmPage();
            _nextPageName = "ConfirmPage";
            startSlideAnimation(true);
        }

        private void OnDeviceNotePageSkipButton(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);

            TextBox tB = GetTextBoxOfPage(_displayPageName);
            _deviceNoteValue = tB.Text;

            SetConfirmPage();
            _nextPageName = "ConfirmPage";
            startSlideAnimation(true);
        }

        /// <summary>
        /// The device-note page for auto-approved or invitation paths. Its next and skip handlers
        /// store the note through Set_DeviceNote_to_Request and then go to the completion page,
        /// with no confirmation page.
        /// </summary>
        private void SetDeviceNoteAutoPage()
        {
            DeviceNoteAutoPageTitle.Text = _deviceNoteTitle;
            TextBox deviceNoteTb = this.FindName(DeviceNoteAutoTextBoxName) as TextBox;

            deviceNoteTb.Text = _deviceNoteValue;

            //フォーカスを機器メモ入力欄に設定する
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(deviceNoteTb), deviceNoteTb);
            deviceNoteTb.SelectAll();

            Button nextButton = GetNextButtonOfPage(_nextPageName);
            Button skipButton = GetSkipButtonOfPage(_nextPageName);
            if (0 < deviceNoteTb.Text.Length)
            {
                nextButton.IsEnabled = true;
                skipButton.Visibility = Visibility.Hidden;
            }
            else
            {
                nextButton.IsEnabled = false;
                skipButton.Visibility = Visibility.Visible;
            }
        }

        private void OnDeviceNoteAutoPageNextButton(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);

            TextBox tB = GetTextBoxOfPage(_displayPageName);
            _deviceNoteValue = tB.Text;

            Connection connection = new Connection();
            // The note is sent without checking a result, and the pane moves on either way.
            connection.Set_DeviceNote_to_Request(_deviceNoteValue);

            _nextPageName = "ApplicationCompletePage";
            SetApplicationCompletePage(true);
            startSlideAnimation(true);
        }

        private void OnDeviceNotePageAutoSkipButton(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);

            TextBox tB = GetTextBoxOfPage(_displayPageName);
            _deviceNoteValue = tB.Text;

            Connection connection = new Connection();
            connection.Set_DeviceNote_to_Request(_deviceNoteValue);

            _nextPageName = "ApplicationCompletePage";
            SetApplicationCompletePage(true);
            startSlideAnimation(true);
        }

        /// <summary>
        /// 確認画面を表示するための準備を行う
        /// </summary>
        private void SetConfirmPage()
        {
            // Builds the summary for the confirmation page from the stored fields. The mail comes
            // from the mail box, and the device-note value from DeviceNotePageTextBox instead of
            // _deviceNoteValue. " :" is added to the title, and the note rows are hidden when no
            // device note applies.
            InfomationBeforeApplication info = new InfomationBeforeApplication();
            info.Host = _hostName;
            info.Port = _portNumber;
            info.UserID = _userID;
            if (_useLocalMachineStore)
            {
                info.StrageLocation = Rsc.commonComputer;
            }
            else
            {
                info.StrageLocation = Rsc.commonUser;
            }
            info.Mailaddress = InputMailPageTextBox.Text;
            info.ApplyReason = _applyReason;
            info.DeviceNoteTitle = _deviceNoteTitle + " :";
            info.DeviceNoteValue = DeviceNotePageTextBox.Text;

            if (_isDeviceNote)
            {
                ConfirmPageDeviceNoteTitleTextBlock.Visibility = Visibility.Visible;
                ConfirmPageDeviceNoteValueTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                ConfirmPageDeviceNoteTitleTextBlock.Visibility = Visibility.Hidden;
                ConfirmPageDeviceNoteValueTextBlock.Visibility = Visibility.Hidden;
            }

            ConfirmPage.DataContext = info;
        }

        /// <summary>
        /// 確認ページで次のページへボタン押下時に呼び出されるイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントの状態</param>
        private async void OnConfirmNextPageButton(object sender, RoutedEventArgs e)
        {
            // Sends the application with mail, reason and device note. A renewal also sends the
            // certificate id. The completion page is prepared first with the back-to-top label; on
            // failure the error is shown and the pane stays.
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);

            _nextPageName = "ApplicationCompletePage";
            SetApplicationCompletePage(false);

            _mailAddress = InputMailPageTextBox.Text;
            IndicaterShow(true);
            Connection connection = new Connection();
            StringBuilder message;
            StringBuilder state;
            message = connection.GetStringLength(StringKey.errorMessage);
            state = connection.GetStringLength(StringKey.state);
            string certificationid = null;

            if (_ReApplyingCertificateInfo != null)
            {
                certificationid = _ReApplyingCertificateInfo.ID;
            }

            bool isApplyReceipt = await connection.StartApplyConnectionAsync(_hostName, uint.Parse(_portNumber), _userID, _password, _useLocalMachineStore, _mailAddress, _applyReason, _deviceNoteValue, certificationid, state, message);
            IndicaterHide();
            if (!isApplyReceipt)
            {
                ErrorMessageBoxShow(message.ToString());
            }
            else
            {
                startSlideAnimation(true);
            }
        }
        /// <summary>
        /// 申請完了ページを表示するための準備を行う
        /// </summary>
        private void SetApplicationCompletePage(bool autoApproval)
        {
            // The label set here also decides what happens next, because OnProcedureButton
            // compares the clicked button's text with Rsc.appStartUsingProcedures to choose
            // between ProcedurePage and the top page.
            _isExpiredReApplyCompletion = true;

            Button b = GetNextButtonOfPage(_nextPageName);

            if (autoApproval)
            {
                b.DataContext = new Label<string>(Rsc.appStartUsingProcedures);
            }
            else
            {
                b.DataContext = new Label<string>(Rsc.btnBackTop);
            }
        }

        /// <summary>
        /// 招待コード入力画面を表示するための準備を行う
        /// </summary>
        /// <param name="logonInfo">招待コード情報</param>
        private void SetInvitationPage(string logonInfo)
        {
            // Prepares the invitation page with next disabled and the code box empty, and keeps
            // logonInfo for the accept call. A URL-scheme code fills the box, is shown read-only,
            // and presses next after 500.
            Button afterButton = GetNextButtonOfPage(_nextPageName);
            afterButton.IsEnabled = false;
            TextBox textBox = this.FindName(InvitationCodeTextBoxName) as TextBox;
            textBox.Clear();
            _logonInfo = logonInfo;

            // URLスキームで指定された項目はテキストボックス内を入力不可にする

            if (mC_launched_if.IsURLscheme())
            {
                String invitationCode = mC_launched_if.GetInvitationCode();
                textBox.Text = invitationCode;
                Show_TextBox_or_TextBlock(InvitationCodeTextBoxName, "InvitationPageTextBlock", invitationCode.Length == 0);
                if (0 < invitationCode.Length)
                {
                    afterButton.IsEnabled = true;
                    Butext.PerformClickByTimer(afterButton, 500);
                }
            }
        }

        /// <summary>
        /// Sends the stored logon information with the typed code. On success it sets the
        /// device-note state from the reply and goes to DeviceNoteAutoPage or straight to
        /// ApprovalCompletePage.
        /// </summary>
        private async void OnInvitationPageNextButton(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            TextBox textBox = this.FindName(InvitationCodeTextBoxName) as TextBox;
            IndicaterShow(true);
            Connection connection = new Connection();
            StringBuilder message;
            StringBuilder status;
            message = connection.GetStringLength(StringKey.errorMessage);
            status = connection.GetStringLength(StringKey.logonInfo);
            bool isConnected = await connection.StartAcceptInvitation(_logonInfo, textBox.Text, status, message);
            IndicaterHide();
            if (isConnected)
            {
                AcceptInvitationInfo userInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<AcceptInvitationInfo>(status.ToString());

                _deviceNoteTitle = "";
                _deviceNoteValue = "";
                _isDeviceNote = userInfo.deviceNoteTitle.Length > 0;
                if (_isDeviceNote)
                {
                    _deviceNoteTitle = userInfo.deviceNoteTitle;
                    _deviceNoteValue = userInfo.deviceNoteValue;
                }
                passSetDeviceNoteTitleEvent();

                if (_isDeviceNote)
                {
                    _nextPageName = "DeviceNoteAutoPage";
                    SetDeviceNoteAutoPage();
                }
                else
                {
                    _nextPageName = "ApprovalCompletePage";
                }
                startSlideAnimation(true);
            }
            else
            {
                ErrorMessageBoxShow(message.ToString());
            }
        }

        /// <summary>
        /// 申請状況確認ページを表示するための準備を行う
        /// </summary>
        private void SetApprovalConfirmationPage()
        {
            // Binds the status page to the selected request, or to the first stored request when
            // none is selected. LastUpdate is rewritten to yyyy/MM/dd in place.
            if (_ApplyingRequestInfo == null)
            {
                RequestManager requestManager = RequestManager.Instance();
                List<RequestInfo> requestInfos = requestManager.RequestItems();
                _ApplyingRequestInfo = requestInfos[0];
                passCertificateEvent(_ApplyingRequestInfo, false);
            }
            RequestInfo requestInfo = _ApplyingRequestInfo;
            requestInfo.LastUpdate = ConvertShowDateString(requestInfo.LastUpdate);
            ApprovalConfimationPage.DataContext = requestInfo;
        }

        private void OnConfirmationApplicationSituation(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            TextBlock tB1 = button.Content as TextBlock;
            Logger.AddButtonClickLog(_displayPageName, tB1.Text);

            _nextPageName = "InputPasswordPage";
            // Marks this password entry as a status check, so OnInputPasswordPageNextButton sends
            // the request id without the "drop:" prefix.
            _isConfirmationApply = true;
            SetInputPasswordPage();
            startSlideAnimation(true);
        }

        /// <summary>
        /// Binds the withdrawn page. A selected request is looked up again by Requestid so that the
        /// page shows its latest stored state; with none selected, the first stored request is
        /// used.
        /// </summary>
        private void SetWithdrawalAlreadyPage()
        {
            if (_ApplyingRequestInfo == null)
            {
                RequestManager requestManager = RequestManager.Instance();
                List<RequestInfo> requestInfos = requestManager.RequestItems();
                _ApplyingRequestInfo = requestInfos[0];
                passCertificateEvent(_ApplyingRequestInfo, false);
            }
            else
            {
                RequestManager requestManager = RequestManager.Instance();
                _ApplyingRequestInfo = requestManager.GetRequestInfoInTheID(_ApplyingRequestInfo.Requestid);
                passCertificateEvent(_ApplyingRequestInfo, false);
            }
            RequestInfo requestInfo = _ApplyingRequestInfo;
            requestInfo.LastUpdate = ConvertShowDateString(requestInfo.LastUpdate);
            WithdrawnAlradyPage.DataContext = requestInfo;
        }

        /// <summary>
        /// Asks the server for its service mode before withdrawing. In invitation mode the
        /// withdrawal is confirmed at once with the stored password. In application mode the
        /// password page opens first.
        /// </summary>
        private async void OnApprovalWithdrawnButton(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            TextBlock tB1 = button.Content as TextBlock;
            Logger.AddButtonClickLog(_displayPageName, tB1.Text);

            _isConfirmationApply = false;
            IndicaterShow(true);
            Connection connection = new Connection();

            // The host is stored as "host:port" and split into both parts for the call.
            string[] url = _ApplyingRequestInfo.Host.Split(':');
            string host = url[0];
            string port = url[1];

            StringBuilder infomation;
            StringBuilder errorMessage;
            infomation = connection.GetStringLength(StringKey.logonInfo);
            errorMessage = connection.GetStringLength(StringKey.errorMessage);

            // エンドポイント情報取得
            bool isCertified = await connection.StartGetEPSapInfoAsync(host, uint.Parse(port), infomation, errorMessage);
            IndicaterHide();


            if (!isCertified)
            {
                ErrorMessageBoxShow(errorMessage.ToString());
                return;
            }
            
            epsapInfo serverinfo = Newtonsoft.Json.JsonConvert.DeserializeObject<epsapInfo>(infomation.ToString());

            if (serverinfo.serviceMode.Equals(epsapInfoValue.invitation))
            {
                //取り下げ確認
                StringBuilder status;
                status = connection.GetStringLength(StringKey.logonInfo);
                string certificationid = "";

                // The confirmation id is "drop:" followed by the request id, for example "drop:R1"
                // for request "R1".
                certificationid = certificationid + "drop:";
                certificationid = certificationid + _ApplyingRequestInfo.Requestid;

                bool isCertifiedAndApplying = await connection.StartConfirmApprovalAsync(certificationid, _password, status, errorMessage);

                if (isCertifiedAndApplying)
                {
                    await WithDrawnAsync();
                }
                else
                {
                    ErrorMessageBoxShow(errorMessage.ToString());
                }
                return;
            }
            else if (serverinfo.serviceMode.Equals(epsapInfoValue.application))
            {
                _nextPageName = "InputPasswordPage";
                SetInputPasswordPage();
            }
            startSlideAnimation(true);
        }

        /// <summary>
        /// Restarts a withdrawn or rejected request. It fills the fields from the selected request
        /// and goes straight to the user-ID page, where the reapply flag moves focus to the
        /// password box.
        /// </summary>
        private void OnStartReapplyButton(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            TextBlock tB1 = button.Content as TextBlock;
            Logger.AddButtonClickLog(_displayPageName, tB1.Text);

            _isReApplyingProcedure = true;
            SetApplyInfomation();
            _nextPageName = "InputUserIDPage";
            SetInputUserIDPasswordPage();
            startSlideAnimation(true);
        }

        /// <summary>
        /// After confirmation, deletes the selected request and cross-fades to the top page even
        /// when the delete reports an error. If the user cancels, the pane cross-fades to the list
        /// only when more than one request remains; otherwise it stays.
        /// </summary>
        private void OnDeleteApplicationButton(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            TextBlock tB1 = button.Content as TextBlock;
            Logger.AddButtonClickLog(_displayPageName, tB1.Text);

            MessageBoxResult deleteReturn = SelectMessageBoxShow(Rsc.deleteSelectApplication, Rsc.deleteOfApplication, SKMMEssageBoxButtonType.Delete);
            if (deleteReturn == MessageBoxResult.OK)
            {
                Connection connection = new Connection();
                StringBuilder message;
                message = connection.GetStringLength(StringKey.errorMessage);
                if (!connection.DeleteRequest(_ApplyingRequestInfo.Requestid, message))
                {
                    ErrorMessageBoxShow(message.ToString());
                }
                SetTopPage();
                _nextPageName = "SelectItemPage";
                StartCrossFadeAnimation();
            }
            else
            {
                RequestManager requestManager = RequestManager.Instance();
                int requestCount = requestManager.RequestCount();
                if (requestCount > 1)
                {
                    _nextPageName = "RequestListPage";
                    SetRequestListPage();
                    StartCrossFadeAnimation();
                }
            }
        }

        /// <summary>
        /// パスワード入力画面を表示するための準備を行う
        /// </summary>
        private void SetInputPasswordPage()
        {
            // SetApplyInfomation runs first so that host, port and user match the selected
            // certificate or request. The page then binds to that item, with an empty password and
            // next disabled until the user types.
            SetApplyInfomation();
            if (_ReApplyingCertificateInfo != null)
            {
                InputPasswordPage.DataContext = _ReApplyingCertificateInfo;
            }
            else if (_ApplyingRequestInfo != null)
            {
                InputPasswordPage.DataContext = _ApplyingRequestInfo;
            }
            ClearPasswordBox();
            Button nextButton = GetNextButtonOfPage(_nextPageName);
            nextButton.IsEnabled = false;
        }

        /// <summary>
        /// パスワード入力画面で次へボタンを押下した際のイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントの状態</param>
        private async void OnInputPasswordPageNextButton(object sender, RoutedEventArgs e)
        {
            // Handles three cases, tested in this order. With both a renewal certificate and a
            // request selected, and no status check, it confirms and withdraws. With a renewal
            // certificate, it logs on and continues like the user-ID page, carrying the
            // certificate id. With only a request, it confirms with the request id, prefixed by
            // "drop:" unless this is a status check, and then checks status or withdraws.
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);
            StringBuilder message;
            StringBuilder status;

            if (_ReApplyingCertificateInfo != null && _ApplyingRequestInfo != null && !_isConfirmationApply)
            {
                IndicaterShow(true);
                Connection connection = new Connection();
                message = connection.GetStringLength(StringKey.errorMessage);
                status = connection.GetStringLength(StringKey.logonInfo);
                string certificationid = "";

                certificationid = certificationid + "drop:";
                certificationid = certificationid + _ApplyingRequestInfo.Requestid;

                bool isCertifiedAndApplying = await connection.StartConfirmApprovalAsync(certificationid, _password, status, message);

                UserInfo userInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<UserInfo>(status.ToString());

                IndicaterHide();
                if (isCertifiedAndApplying)
                {
                    await WithDrawnAsync();
                }
                else
                {
                    ErrorMessageBoxShow(message.ToString());
                    ClearPasswordBox();
                }
            }
            else if (_ReApplyingCertificateInfo != null)
            {
                IndicaterShow(true);
                Connection connection = new Connection();
                message = connection.GetStringLength(StringKey.errorMessage);
                status = connection.GetStringLength(StringKey.logonInfo);
                string certId = null;
                if (_ReApplyingCertificateInfo != null)
                {
                    certId = _ReApplyingCertificateInfo.ID;
                }

                bool isCertified = await connection.StartUserPasswordConnectionAsync(_hostName, uint.Parse(_portNumber), _userID, _password, _useLocalMachineStore, status, message);
                UserInfo userInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<UserInfo>(status.ToString());

                if (isCertified)
                {

                    _deviceNoteTitle = "";
                    _deviceNoteValue = "";
                    _isDeviceNote = userInfo.deviceNoteTitle.Length > 0;
                    if (_isDeviceNote)
                    {
                        _deviceNoteTitle = userInfo.deviceNoteTitle;
                        _deviceNoteValue = userInfo.deviceNoteValue;
                    }
                    passSetDeviceNoteTitleEvent();

                    if (userInfo.state.Equals(State.Approved))
                    {
                        // A renewal of an approved user applies at once and passes certId so that
                        // the server can link the new application to the existing certificate.
                        bool success = await connection.StartApplyConnectionAsync(_hostName, uint.Parse(_portNumber), _userID, _password, _useLocalMachineStore, "", "", _deviceNoteValue, certId, status, message);
                        IndicaterHide();
                        if (success)
                        {
                            if (status.ToString().Equals(State.Approved))
                            {
                                if (_isDeviceNote)
                                {
                                    _nextPageName = "DeviceNoteAutoPage";
                                    SetDeviceNoteAutoPage();
                                }
                                else
                                {
                                    _nextPageName = "ApplicationCompletePage";
                                    SetApplicationCompletePage(true);
                                }
                                // Only a chosen destination is slid in; otherwise this page stays.
                                startSlideAnimation(true);
                            }
                        }
                        else
                        {
                            // A Requested status after a failed apply marks the renewal as done,
                            // so going back no longer returns to the notification page.
                            if (status.ToString().Equals(State.Requested))
                            {
                                _isExpiredReApplyCompletion = true;
                            }
                            ErrorMessageBoxShow(message.ToString());
                        }
                    }
                    else if (userInfo.state.Equals(State.Requested))
                    {
                        //状態取得のため申請メッセージを送る
                        bool success = await connection.StartApplyConnectionAsync(_hostName, uint.Parse(_portNumber), _userID, _password, _useLocalMachineStore, "", "", _deviceNoteValue, certId, status, message);
                        IndicaterHide();
                        // The pending views are shown only when the apply call wrote a message.
                        if (message.ToString().Length > 0)
                        {
                            RefreshApplyInfo();
                            RequestManager requestManager = RequestManager.Instance();
                            int requestCount = requestManager.RequestCount();
                            if (requestCount > 1)
                            {
                                SetRequestListPage();
                                _nextPageName = "RequestListPage";
                            }
                            else
                            {
                                SetApprovalConfirmationPage();
                                _nextPageName = "ApprovalConfimationPage";
                            }
                            NoneObjectPageSlideAnimation();
                            InfoMessageBoxShow(Rsc.currentlyPendingApproval, Rsc.btnApprovalConf);
                            StartFadeInAnimation();
                        }
                    }
                    else
                    {
                        IndicaterHide();
                        if (userInfo.serviceMode.Equals(epsapInfoValue.invitation))
                        {
                            _nextPageName = "InvitationPage";
                            SetInvitationPage(status.ToString());
                        }
                        else
                        {
                            _nextPageName = "InputMailPage";
                            SetInputMailAddressPage(userInfo.mailAddress);
                        }

                        startSlideAnimation(true);
                    }
                }
                else
                {
                    IndicaterHide();
                    ErrorMessageBoxShow(message.ToString());
                    ClearPasswordBox();
                }
            }
            else
            {
                IndicaterShow(true);
                Connection connection = new Connection();
                message = connection.GetStringLength(StringKey.errorMessage);
                status = connection.GetStringLength(StringKey.logonInfo);
                string certificationid = "";
                // A status check sends "R1" and a withdrawal sends "drop:R1" for request id "R1".
                if (!_isConfirmationApply)
                {
                    certificationid = certificationid + "drop:";
                }
                certificationid = certificationid + _ApplyingRequestInfo.Requestid;

                bool isCertifiedAndApplying = await connection.StartConfirmApprovalAsync(certificationid, _password, status, message);

                UserInfo userInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<UserInfo>(status.ToString());
                IndicaterHide();
                if (isCertifiedAndApplying)
                {
                    _deviceNoteTitle = "";
                    _deviceNoteValue = "";
                    _isDeviceNote = userInfo.deviceNoteTitle.Length > 0;
                    if (_isDeviceNote)
                    {
                        _deviceNoteTitle = userInfo.deviceNoteTitle;
                        _deviceNoteValue = userInfo.deviceNoteValue;
                    }
                    passSetDeviceNoteTitleEvent();

                    // A status check on an invitation-mode server goes on to the invitation page
                    // with the returned status text.
                    if (userInfo.serviceMode.Equals(epsapInfoValue.invitation) && _isConfirmationApply)
                    {
                        _nextPageName = "InvitationPage";
                        SetInvitationPage(status.ToString());
                        startSlideAnimation(true);
                    }
                    else if (_isConfirmationApply)
                    {
                        ConfirmApply(userInfo.state);
                    }
                    else
                    {
                        await WithDrawnAsync();
                    }
                }
                else
                {
                    ErrorMessageBoxShow(message.ToString());
                    ClearPasswordBox();
                }
            }
        }

        /// <summary>
        /// 申請確認を行った際の画面遷移を行う関数
        /// </summary>
        /// <param name="status">認証が通った際のstatus</param>
        private void ConfirmApply(string status)
        {
            // Chooses where a status check leads. Approved goes to ApprovalCompletePage. Rejected
            // or failed shows the list or the withdrawn page with the rejection notice. Any other
            // state shows the list or the confirmation page with the pending notice.
            if (status.Equals(State.Approved))
            {
                _nextPageName = "ApprovalCompletePage";
                startSlideAnimation(true);
            }
            else if (status.Equals(State.Rejected) || status.Equals(State.Failure))
            {
                RequestManager requestManager = RequestManager.Instance();
                int requestCount = requestManager.RequestCount();
                if (requestCount > 1)
                {
                    _nextPageName = "RequestListPage";
                    SetRequestListPage();
                }
                else
                {
                    _nextPageName = "WithdrawnAlradyPage";
                    SetWithdrawalAlreadyPage();
                }
                NoneObjectPageSlideAnimation();
                InfoMessageBoxShow(Rsc.currentlyPendingRejected, Rsc.btnApprovalConf);
                StartFadeInAnimation();
            }
            else
            {
                RequestManager requestManager = RequestManager.Instance();
                int requestCount = requestManager.RequestCount();
                if (requestCount > 1)
                {
                    SetRequestListPage();
                    _nextPageName = "RequestListPage";
                }
                else
                {
                    _nextPageName = "ApprovalConfimationPage";
                }
                NoneObjectPageSlideAnimation();
                InfoMessageBoxShow(Rsc.currentlyPendingApproval, Rsc.btnApprovalConf);
                StartFadeInAnimation();
            }
        }

        /// <summary>
        /// 申請取り下げを行う関数
        /// </summary>
        private async Task WithDrawnAsync()
        {
            // Slides the current page out first, then asks for confirmation. On OK it withdraws
            // with the stored password; on success it shows the notice and fades in the list or
            // the withdrawn page, and on failure it shows the status page instead. On cancel it
            // cross-fades to the status page. The request count is read before the withdrawal and
            // decides both the target and which page is prepared.
            RequestManager requestManager = RequestManager.Instance();
            int requestCount = requestManager.RequestCount();
            if (requestCount > 1)
            {
                _nextPageName = "RequestListPage";
            }
            else
            {
                _nextPageName = "WithdrawnAlradyPage";
            }
            NoneObjectPageSlideAnimation();
            MessageBoxResult messageBoxResult = SelectMessageBoxShow(Rsc.withdrawSelectedApplication, Rsc.applicationWithdrawn, SKMMEssageBoxButtonType.Withdrown);
            if (messageBoxResult == MessageBoxResult.OK)
            {
                Connection connection = new Connection();
                IndicaterShow(false);
                StringBuilder message;
                message = connection.GetStringLength(StringKey.errorMessage);
                bool isApplicationWithdrawn = await connection.StartWithDrawnAsync(_ApplyingRequestInfo.Requestid, _password, message);
                IndicaterHide();
                if (isApplicationWithdrawn)
                {
                    InfoMessageBoxShow(Rsc.applicationHasBeenWithdrawn, Rsc.applicationWithdrawn);
                    if (requestCount > 1)
                    {
                        SetRequestListPage();
                    }
                    else
                    {
                        SetWithdrawalAlreadyPage();
                    }
                    StartFadeInAnimation();
                }
                else
                {
                    _nextPageName = "ApprovalConfimationPage";
                    NoneObjectPageSlideAnimation();
                    ErrorMessageBoxShow(message.ToString());
                    SetApprovalConfirmationPage();
                    StartFadeInAnimation();
                }
            }
            else
            {
                _nextPageName = "ApprovalConfimationPage";
                StartCrossFadeAnimation();
            }
        }

        /// <summary>
        /// 証明書一覧表示ページを表示するための準備を行う
        /// </summary>
        private void SetCertificateListPage()
        {
            // The selected renewal is kept only when coming from NotificationReApplyPage; the
            // condition reduces to the back name not being that page.
            if (_backPageName == null || _backPageName != null && !_backPageName.Equals("NotificationReApplyPage"))
            {
                RefreshApplyInfo();
            }

            List<CertificateInfo> certificateItems = CertificateManager.Instance().CertificateItems();
            List<CertificateInfo> certificateDisplayItems = new List<CertificateInfo>();
            foreach (CertificateInfo cert in certificateItems)
            {
                // Each certificate's Expired text is replaced with the display form from
                // ExpiretionString, and certificates that are part of a request are left out.
                cert.Expired = ExpiretionString(cert);
                if (!cert.InRequestList)
                {
                    certificateDisplayItems.Add(cert);
                }
            }
            // ItemsSource is cleared before Items, because WPF does not allow Items to be changed
            // while ItemsSource is set.
            CertificateListView.ItemsSource = null;
            CertificateListView.Items.Clear();
            CertificateListView.ItemsSource = certificateDisplayItems;

            if (mC_launched_if.IsURLscheme())
            {
                Butext.PerformClickByTimer(this.FindName("CertificationListPageNewApplyButton") as Button, 500);
            }
        }

        /// <summary>
        /// 更新申請ボタン押下時の処理
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントの状態</param>
        private void OnStartReApply(object sender, RoutedEventArgs e)
        {
            // Finds the certificate of the clicked row by walking up the visual tree to the first
            // element whose DataContext is a CertificateInfo. It checks that the certificate still
            // exists in its store before opening the password page.
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);
            var o = sender as FrameworkElement;

            while (o != null)
            {
                if (o.DataContext is CertificateInfo)
                {
                    _ReApplyingCertificateInfo = o.DataContext as CertificateInfo;
                    passCertificateEvent(_ReApplyingCertificateInfo, true);
                    break;
                }

                o = VisualTreeHelper.GetParent(o) as FrameworkElement;
            }

            Connection connection = new Connection();
            CertificateDetail certificateDetail = connection.GetDetailCertificate(_ReApplyingCertificateInfo.ID, _ReApplyingCertificateInfo.Type);
            if (!certificateDetail.isExist)
            {
                ErrorMessageBoxShow(certificateDetail.message.ToString());
                return;
            }
            _nextPageName = "InputPasswordPage";
            SetInputPasswordPage();
            startSlideAnimation(true);
        }

        /// <summary>
        /// CertificationListPageNewApplyButton　複数証明書所持ページ_新規申請ボタン押下時の処理
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントの状態</param>
        private void OnCertificationListPageNewApplyButton(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);

            // Starting a new application from the list drops any selection, so SetApplyInfomation
            // falls back to the config defaults.
            _nextPageName = "InputHostNamePage";
            RefreshApplyInfo();
            SetApplyInfomation();
            SetInputHostPage();
            startSlideAnimation(true);
        }

        /// <summary>
        /// 有効期限表示コントロール作成
        /// 有効期限１２０～０を表示
        /// </summary>
        /// <param name="certificateInfo">証明書画面情報クラス</param>
        /// <returns>有効期限情報</returns>
        private string ExpiretionString(CertificateInfo certificateInfo)
        {
            // Returns the expiry text shown in the list. When DaysBeforeExpired is between 1 and
            // 120 and the current time is past the expiry minus that many days, it shows the days
            // left, rounded up, or the expired text once none remain. Otherwise it shows the date.
            // For example, with a 30-day window and 10.2 days left it shows 11 days; a window of 0
            // or above 120 always shows the date.
            DateTime date = DateTime.Now;
            DateTime expired = DateTime.Parse(certificateInfo.Expired);
            // The copy drops fractions of a second, so the day count is based on whole seconds.
            DateTime dt = new DateTime(expired.Year, expired.Month, expired.Day, expired.Hour, expired.Minute, expired.Second);
            uint DaysBeforeExpired = certificateInfo.DaysBeforeExpired;

            string expiration;
            if (DaysBeforeExpired <= 120 && DaysBeforeExpired > 0)
            {
                if (dt.AddDays(-DaysBeforeExpired).CompareTo(date) == -1)
                {
                    TimeSpan diff = dt - date;
                    if (diff.TotalDays <= 0)
                    {
                        expiration = Rsc.expired;
                    }
                    else
                    {
                        double displayRemainTime = Math.Ceiling(diff.TotalDays);
                        expiration = Rsc.expireRemainingBefore + displayRemainTime + Rsc.expireRemainingAfter;
                    }
                }
                else
                {
                    expiration = expired.ToString("yyyy/MM/dd");
                }
            }
            else
            {
                expiration = expired.ToString("yyyy/MM/dd");
            }
            return expiration;
        }

        /// <summary>
        /// 申請状況確認一覧表示ページを表示するための準備を行う
        /// </summary>
        private void SetRequestListPage()
        {
            // Converts every stored request's LastUpdate to yyyy/MM/dd in place, then reloads the
            // list. Because the shared objects are rewritten, later calls parse the already
            // formatted text again.
            List<RequestInfo> requestItems = RequestManager.Instance().RequestItems();
            foreach (RequestInfo requestInfo in requestItems)
            {
                requestInfo.LastUpdate = ConvertShowDateString(requestInfo.LastUpdate);
            }
            RequestListView.ItemsSource = null;
            RequestListView.Items.Clear();
            RequestListView.ItemsSource = requestItems;
        }

        private void OnSelectRequest(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);
            // Finds the clicked request by walking up the visual tree. Rejected, dropped or failed
            // requests open the withdrawn page; others open the status page.
            var o = sender as FrameworkElement;

            while (o != null)
            {
                if (o.DataContext is RequestInfo)
                {
                    _ApplyingRequestInfo = o.DataContext as RequestInfo;
                    passCertificateEvent(_ApplyingRequestInfo, false);
                    break;
                }

                o = VisualTreeHelper.GetParent(o) as FrameworkElement;
            }
            if (_ApplyingRequestInfo.State.Equals(State.Rejected) || _ApplyingRequestInfo.State.Equals(State.Dropped) || _ApplyingRequestInfo.State.Equals(State.Failure))
            {
                _nextPageName = "WithdrawnAlradyPage";
                SetWithdrawalAlreadyPage();
            }
            else
            {
                _nextPageName = "ApprovalConfimationPage";
                SetApprovalConfirmationPage();
            }
            startSlideAnimation(true);
        }

        private void OnProcedureButton(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            string btnContent;
            if (button.Content is TextBlock)
            {
                TextBlock t = button.Content as TextBlock;
                btnContent = t.Text;
            }
            else 
            {
                btnContent = button.Content as string;
            } 
            Logger.AddButtonClickLog(_displayPageName, btnContent);

            // The button text, set by SetApplicationCompletePage, decides the target: the
            // start-of-use label goes to ProcedurePage, and any other text returns to the top.
            if (btnContent.Equals(Rsc.appStartUsingProcedures))
            {
                _nextPageName = "ProcedurePage";
            }
            else
            {
                SetTopPage();
                _nextPageName = "SelectItemPage";
            }

            startSlideAnimation(true);
        }

        private void OnProcedureCompleteButton(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            TextBlock tB1 = button.Content as TextBlock;
            Logger.AddButtonClickLog(_displayPageName, tB1.Text);

            // Finishing the procedure resets the top page before sliding to it.
            SetTopPage();
            _nextPageName = "SelectItemPage";
            startSlideAnimation(true);
        }

        /// <summary>
        /// Shows the newest certificate on the completion page with its formatted expiry and a
        /// serial number from the certificate details. Serial numbers longer than 29 characters
        /// move the expiry title and value to top margins of -10 and -26 instead of -40.
        /// </summary>
        private void SetProcedureCompletePage()
        {
            _isExpiredReApplyCompletion = true;
            if (!string.IsNullOrEmpty(_logonInfo))
            {
                _logonInfo = "";
            }

            Grid tC_grid = this.FindName("ProcedureCompletePage") as Grid;
            CertificateManager certificateManager = CertificateManager.Instance();
            Connection connection = new Connection();
            CertificateInfo certificateInfo = certificateManager.GetNewCertificateInfo();
            CertificateDetail certificateDetail = connection.GetDetailCertificate(certificateInfo.ID, certificateInfo.Type);
            certificateInfo.Expired = ConvertShowDateString(certificateInfo.Expired);

            certificateInfo.SerialNumber = certificateDetail.SerialNumber;

            tC_grid.DataContext = certificateInfo;

            titleExpired.Margin = new Thickness(200, -40, 0, 0);
            valueExpired.Margin = new Thickness(330, -40, 0, 0);
            if (29 < certificateInfo.SerialNumber.Length)
            {
                titleExpired.Margin = new Thickness(200, -10, 0, 0);
                valueExpired.Margin = new Thickness(330, -26, 0, 0);
            }
        }

        /// <summary>
        /// The same as SetProcedureCompletePage, with the device-note row added. Serial numbers
        /// longer than 29 characters use top margins of -15 and -28 instead of -45.
        /// </summary>
        private void SetProcedureCompleteAndDeviceNotePage()
        {
            _isExpiredReApplyCompletion = true;
            if (!string.IsNullOrEmpty(_logonInfo))
            {
                _logonInfo = "";
            }

            Grid tC_grid = this.FindName("ProcedureCompleteAndDeviceNotePage") as Grid;
            CertificateManager certificateManager = CertificateManager.Instance();
            Connection connection = new Connection();
            CertificateInfo certificateInfo = certificateManager.GetNewCertificateInfo();
            CertificateDetail certificateDetail = connection.GetDetailCertificate(certificateInfo.ID, certificateInfo.Type);
            certificateInfo.Expired = ConvertShowDateString(certificateInfo.Expired);
            certificateInfo.SerialNumber = certificateDetail.SerialNumber;

            tC_grid.DataContext = certificateInfo;

            DeviceNote_stackPanel.Visibility = Visibility.Visible;
            DeviceNoteTitleTextBlock.Text = _deviceNoteTitle;
            DeviceNoteValueTextBlock.Text = _deviceNoteValue;

            titleExpired2.Margin = new Thickness(200, -45, 0, 0);
            valueExpired2.Margin = new Thickness(330, -45, 0, 0);
            if (29 < certificateInfo.SerialNumber.Length)
            {
                titleExpired2.Margin = new Thickness(200, -15, 0, 0);
                valueExpired2.Margin = new Thickness(330, -28, 0, 0);
            }
        }

        /// <summary>
        /// 戻るボタン押下時の処理
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントの状態</param>
        private void OnBackPage(object sender, RoutedEventArgs e)
        {
            // Prepares the page being returned to, then slides back. The top page is refreshed,
            // the certificate list reloaded, and the invitation, mail and auto-note pages clear
            // the device-note state. From the auto-note page reached through an invitation, the
            // invitation page is rebuilt with the kept logon information. A renewal begun from a
            // notice returns to NotificationReApplyPage.
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);

            if (_displayPageName.Equals("SelectItemPage"))
            {
                SetTopPage();
            }
            else if (_displayPageName.Equals("InputPasswordPage") && !_isExpiredReApplyCompletion)
            {
                _backPageName = "NotificationReApplyPage";
            }
            else if (_displayPageName.Equals("CertificateListPage"))
            {
                SetCertificateListPage();
            }
            else if (_displayPageName.Equals("InvitationPage"))
            {
                _logonInfo = "";
                if (_ReApplyingCertificateInfo == null)
                {
                    _backPageName = "InputUserIDPage";
                }
                else
                {
                    _backPageName = "InputPasswordPage";
                }
                _isDeviceNote = false;
                _deviceNoteTitle = "";
                _deviceNoteValue = "";
                passSetDeviceNoteTitleEvent();
            }
            else if (_displayPageName.Equals("InputMailPage") || _displayPageName.Equals("DeviceNoteAutoPage"))
            {
                _isDeviceNote = false;
                _deviceNoteTitle = "";
                _deviceNoteValue = "";
                passSetDeviceNoteTitleEvent();

                if (_displayPageName.Equals("DeviceNoteAutoPage") && "InvitationPage" == _backPageName)
                {
                    SetInvitationPage(_logonInfo);
                }
            }

            startSlideAnimation(false);
        }

        private void OnNotificationReApply(object sender, RoutedEventArgs e)
        {
            if (_isProcessing)
            {
                e.Handled = true;
                return;
            }
            Button button = sender as Button;
            Logger.AddButtonClickLog(_displayPageName, button.Content as string);

            // The notice's renew button goes to the password page for the certificate that
            // NotificationStartUp selected.
            _nextPageName = "InputPasswordPage";
            SetInputPasswordPage();
            startSlideAnimation(true);
        }

        /// <summary>
        /// テキスト入力欄に変動があった際に呼び出されるイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントオブジェクト</param>
        private void text_Changed(object sender, TextChangedEventArgs e)
        {
            // Sorts text changes by control name. The host field only toggles next. The mail,
            // reason and device-note fields also show skip when empty and hide it otherwise. The
            // invitation code field reacts only while its page is shown. The reason and
            // device-note values are stored as they change.
            TextBox textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }
            string Name = textBox.Name;
            if (Name == HostNameTextBoxName)
            {
                changedInputText(textBox);
            }
            else if (Name == MailTextBoxName)
            {
                Button skipButton = GetSkipButtonOfPage(_displayPageName);
                if (skipButton == null) return;
                if (changedInputText(textBox) != null && changedInputText(textBox).Length == 0)
                {
                    skipButton.Visibility = Visibility.Visible;
                }
                else
                {
                    skipButton.Visibility = Visibility.Hidden;
                }
            }
            else if (Name == ReasonTextBoxName)
            {
                _applyReason = changedInputText(textBox);
                Button skipButton = GetSkipButtonOfPage(_displayPageName);
                if (skipButton == null) return;
                if (_applyReason != null && _applyReason.Length == 0)
                {
                    skipButton.Visibility = Visibility.Visible;
                }
                else
                {
                    skipButton.Visibility = Visibility.Hidden;
                }
            }
            else if (Name == InvitationCodeTextBoxName)
            {
                if (_displayPageName == "InvitationPage")
                {
                    changedInputText(textBox);
                }
            }
            else if (Name == DeviceNoteTextBoxName)
            {
                _deviceNoteValue = changedInputText(textBox);
                // The device-note boxes look up skip by their fixed page names, while next is
                // found through _displayPageName inside changedInputText.
                Button skipButton = GetSkipButtonOfPage("DeviceNotePage");
                if (skipButton == null) return;
                if (_deviceNoteValue != null && _deviceNoteValue.Length == 0)
                {
                    skipButton.Visibility = Visibility.Visible;
                }
                else
                {
                    skipButton.Visibility = Visibility.Hidden;
                }
            }
            else if (Name == DeviceNoteAutoTextBoxName)
            {
                _deviceNoteValue = changedInputText(textBox);
                Button skipButton = GetSkipButtonOfPage("DeviceNoteAutoPage");
                if (skipButton != null)
                {
                    if (_deviceNoteValue != null && _deviceNoteValue.Length == 0)
                    {
                        skipButton.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        skipButton.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// ユーザーID入力欄に変動があった際に呼び出されるイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントオブジェクト</param>
        private void userid_Changed(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // The user ID is stored on every change, and next depends on both user ID and
            // password.
            _userID = textBox.Text;
            changedEnableButton();
        }

        /// <summary>
        /// パスワード入力欄に変動があった際に呼び出されるイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントオブジェクト</param>
        private void password_Changed(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;

            // The password is stored only when the box is not empty; clearing the box also clears
            // _password and _isInputPassword.
            if (passwordBox.SecurePassword.Length > 0)
            {
                _password = passwordBox.Password;
                _isInputPassword = true;
            }
            else
            {
                _password = "";
                _isInputPassword = false;
            }
            changedEnableButton();
        }

        /// <summary>
        /// Keeps the port fields within 0 to 65535. The HTTPS field turns empty or a single space
        /// into "0" and anything above 65535 into "65535", then stores the result in _portNumber.
        /// The HTTP field applies the same limits without storing the value. Setting Text raises
        /// this handler again, and the second pass sees an in-range value: for example, "70000"
        /// becomes "65535".
        /// </summary>
        private void Portnumber_Changed(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // After IME composition starts, one change is skipped and the flag is cleared.
            if (textBox == null || _isConversionCompletion)
            {
                _isConversionCompletion = false;
                return;
            }

            Regex regex = new Regex("[0-9]");
            int value;
            int.TryParse(textBox.Text, out value);

            if (textBox.Name.Equals(HttpsPortNumberTextBoxName))
            {
                if (string.IsNullOrEmpty(textBox.Text) || textBox.Text.Equals(" "))
                {
                    textBox.Text = "0";
                }
                else if (int.Parse(textBox.Text) > 65535)
                {
                    textBox.Text = "65535";
                }
                var result = textBox.Text;
                if (result != null)
                {
                    _portNumber = result;
                }
            }
            else if (textBox.Name.Equals(HttpPortNumberTextBoxName))
            {
                if (textBox.Text == null || textBox.Text.Length <= 0 )
                {
                    textBox.Text = "0";
                    return;
                }
                if (int.Parse(textBox.Text) > 65535)
                {
                    textBox.Text = "65535";
                }
            }
        }

        /// <summary>
        /// テキストボックスの入力欄に何かしら入力があった際の処理
        /// </summary>
        /// <param name="textBox">テキストボックス入力情報</param>
        /// <returns>入力欄の内容</returns>
        private string changedInputText(TextBox textBox)
        {
            // Enables the current page's next button when the box has text and returns that text.
            // It returns null when the page has no next button, and callers check for this.
            Button button = GetNextButtonOfPage(_displayPageName);
            if (button == null)
            {
                return null;
            }
            if (textBox.Text.Length > 0)
            {
                button.IsEnabled = true;
            }
            else
            {
                button.IsEnabled = false;
            }

            return textBox.Text;
        }

        /// <summary>
        /// PortNumber  入力情報の制限
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントオブジェクト</param>
        private void portNumberTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[0-9]");
            // Typed text with no digit is dropped: "a" is dropped and "7" reaches the box.
            bool isReject = !regex.IsMatch(e.Text);
            if (isReject)
            {
                // A rejected input also clears the IME flag, so the next change is checked by
                // Portnumber_Changed.
                _isConversionCompletion = false;
            }
            e.Handled = isReject;
        }

        /// <summary>
        /// クリップボード周りの入力情報の制限
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントオブジェクト</param>
        private void portNumberTextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Paste)
            {
                IDataObject dataObject = Clipboard.GetDataObject();
                if (dataObject != null && dataObject.GetDataPresent(DataFormats.Text))
                {
                    TextBox textBox = sender as TextBox;
                    // The text after the paste is built by removing the selection and inserting
                    // the clipboard text at its start. For example, with "443" and "44" selected,
                    // pasting "80" gives "803".
                    var pasteValue = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, Clipboard.GetText());
                    // A paste goes through only if the text as it stands after it parses as a
                    // non-negative int: "8080" passes, while "-1" and "80a" are cancelled.
                    bool isReject = !int.TryParse(pasteValue, out int value1);
                    if (!isReject)
                    {
                        isReject = int.Parse(pasteValue) < 0;
                    }
                    e.Handled = isReject;
                }
            }
        }

        private void changedEnableButton()
        {
            // Next is enabled only when a user ID is present and a password has been typed.
            Button button = GetNextButtonOfPage(_displayPageName);
            if (button == null) return;
            if (_userID.Length > 0 && _isInputPassword)
            {
                button.IsEnabled = true;
            }
            else
            {
                button.IsEnabled = false;
            }
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Plain text input ends any composition state, so Portnumber_Changed checks the next
            // change again.
            _isConversionCompletion = false;
        }

        private void OnPreviewTextInputStart(object sender, TextCompositionEventArgs e)
        {
            _isConversionCompletion = true;
        }

        private void OnPreviewTextInputUpdate(object sender, TextCompositionEventArgs e)
        {
            // An empty composition clears the flag. Composition text that is not a whole number is
            // marked handled and does not reach the box.
            if (e.TextComposition.CompositionText.Length == 0)
            {
                _isConversionCompletion = false;
                return;
            }

            e.Handled = !int.TryParse(e.TextComposition.CompositionText, out int value);
        }

        private void OnPortNumberKeyDown(object sender, KeyEventArgs e)
        {
            // The space key is refused by key code in the port fields.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private Button GetNextButtonOfPage(string pageName)
        {
            // The button and field helpers build names by adding a suffix to the page name, for
            // example "ReasonPage" + "NextButton". Every page must name its controls this way, and
            // a missing control gives null.
            return this.FindName(pageName + "NextButton") as Button;
        }

        private Button GetBackButtonOfPage(string pageName)
        {
            return this.FindName(pageName + "BackButton") as Button;
        }

        private Button GetSkipButtonOfPage(string pageName)
        {
            return this.FindName(pageName + "SkipButton") as Button;
        }

        private TextBox GetTextBoxOfPage(string pageName)
        {
            return this.FindName(pageName + "TextBox") as TextBox;
        }
        private PasswordBox GetPasswordBoxOfPage(string pageName)
        {
            return this.FindName(pageName + "PasswordBox") as PasswordBox;
        }
        /// <summary>
        /// インジケーター表示
        /// </summary>
        /// <param name="isGrayOut">グレーアウトの有無</param>
        public void IndicaterShow(bool isGrayOut)
        {
            // Clears keyboard focus so typing cannot reach fields behind the indicator, and sets
            // _isProcessing so that clicks are turned away. The gray overlay uses alpha 120.
            Keyboard.ClearFocus();
            Border border = this.FindName("Indicater") as Border;
            border.Visibility = Visibility.Visible;
            _isProcessing = true;
            if (isGrayOut)
            {
                border.Background = new SolidColorBrush(Color.FromArgb(120, 173, 173, 173));
            }
            else
            {
                border.Background = Brushes.Transparent;
            }
        }

        /// <summary>
        /// インジケーター非表示
        /// </summary>
        public void IndicaterHide()
        {
            Border border = this.FindName("Indicater") as Border;
            border.Visibility = Visibility.Hidden;
            // Hiding also clears _isProcessing, so a click is accepted again right after any
            // server call.
            _isProcessing = false;
        }

        private string ConvertShowDateString(String date)
        {
            // Parses with the current culture and returns only the date as yyyy/MM/dd. Text that
            // cannot be parsed throws.
            return DateTime.Parse(date).ToString("yyyy/MM/dd");
        }

        private void CertificateListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Scrolls the nearest ScrollViewer, starting from the list itself, by a third of the
            // wheel delta. For example, a delta of 120 moves the view up 40 units.
            if (sender is ListView || sender is DataGrid)
            {
                UIElement element = sender as UIElement;

                for (UIElement parent = element; parent != null; parent = VisualTreeHelper.GetParent(parent) as UIElement)
                {
                    if (parent is ScrollViewer)
                    {
                        ScrollViewer scrollViewer = (ScrollViewer)parent;
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - (e.Delta / 3));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The three message helpers differ only in icon option and buttons. Each is owned by the
        /// window that holds this pane.
        /// </summary>
        private void ErrorMessageBoxShow(string errorMessage)
        {
            SKMMessageBox messageBox = new SKMMessageBox();
            messageBox.show(Rsc.error, errorMessage, SKMMessageBoxOption.Error, SKMMEssageBoxButtonType.OK, Window.GetWindow(this));
        }

        private MessageBoxResult SelectMessageBoxShow(string message, string title, string type)
        {
            SKMMessageBox messageBox = new SKMMessageBox();
            return messageBox.show(title, message, SKMMessageBoxOption.Warning, type, Window.GetWindow(this));
        }

        private void InfoMessageBoxShow(string message, string title)
        {
            SKMMessageBox messageBox = new SKMMessageBox();
            messageBox.show(title, message, SKMMessageBoxOption.Info, SKMMEssageBoxButtonType.OK, Window.GetWindow(this));
        }

        /// <summary>
        /// パスワード入力欄を初期化
        /// </summary>
        private void ClearPasswordBox()
        {
            // Clears and focuses the password box of the target page if it has one, otherwise of
            // the page shown. Neither the user-ID page nor the password page being involved means
            // nothing is cleared.
            if (_nextPageName.Equals("InputUserIDPage") || _nextPageName.Equals("InputPasswordPage"))
            {
                PasswordBox passwordBox = GetPasswordBoxOfPage(_nextPageName);
                passwordBox.Clear();
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(passwordBox), passwordBox);
            }
            else if (_displayPageName.Equals("InputUserIDPage") || _displayPageName.Equals("InputPasswordPage"))
            {
                PasswordBox passwordBox = GetPasswordBoxOfPage(_displayPageName);
                passwordBox.Clear();
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(passwordBox), passwordBox);
            }
        }

        /// <summary>
        /// カスタマイズ情報のロード
        /// </summary>
        /// <returns>カスタマイズ情報</returns>
        private CustomConfig LoadCustomConfig()
        {
            // Every call reads the config through a new Connection, and callers change the
            // returned object, such as its store flags, before binding it.
            Connection connection = new Connection();
            CustomConfig customConfig = connection.GetCustomConfig();
            return customConfig;
        }
    }
}
