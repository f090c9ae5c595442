/*
 * Provides a custom modal message dialog whose icon and buttons are chosen by string constants. A
 * caller creates the window and calls show, which draws a system icon for the option and binds
 * title, message, option and button type through a change-notifying data object. It then blocks in
 * ShowDialog until the dialog closes. The result starts as Cancel and becomes OK only when the
 * clicked button is named OKButton. Show and ShowDialog are hidden by versions that throw,
 * steering callers to show.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace keymanagerV2win
{
    /// <summary>
    /// Compared in ConvertBitmap; any string other than error or warning gets the information icon.
    /// </summary>
    public class SKMMessageBoxOption
    {
        public const string Info = "info";
        public const string Error = "error";
        public const string Warning = "warning";
    }

    /// <summary>
    /// These names are only stored in the bound data; nothing in this file interprets them.
    /// </summary>
    public class SKMMEssageBoxButtonType
    {
        public const string OK = "OK";
        public const string CancelOK = "CancelOK";
        public const string Delete = "Delete";
        public const string Withdrown = "Withdrown";
        public const string YesNo = "YesNo";
        public const string EndContinue = "EndContinue";
    }

    /// <summary>
    /// Base for bound data: notifyPropertyChanged raises PropertyChanged with the given name when
    /// anything is subscribed, and does nothing otherwise.
    /// </summary>
    public abstract class NotifyHelper : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void notifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    public partial class SKMMessageBox : Window
    {
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

#pragma warning disable 0549
#pragma warning disable 0169,414

        /// <summary>
        /// Stays Cancel unless an OK click changes it, so closing the dialog any other way reports
        /// Cancel.
        /// </summary>
        MessageBoxResult result { get; set; } = MessageBoxResult.Cancel;

        public SKMMessageBox()
        {
            this.InitializeComponent();

            // Zero depth with a blur radius of 20 draws an even, soft halo on all sides at 25%
            // opacity.
            var shadow = new DropShadowEffect();
            shadow.Color = Colors.Black;
            shadow.BlurRadius = 20.0; // ソフトさ
            shadow.ShadowDepth = 0.0;
            shadow.Opacity = 0.25; // 影の不透明度
            shadow.RenderingBias = System.Windows.Media.Effects.RenderingBias.Performance;
            this.Effect = shadow;
        }

        public MessageBoxResult
        show(string title, string message, string option, string buttonType, Window owner)
        {
            // The icon is set directly on the image, while the text values reach the view through
            // the DataContext.
            IconImage.Source = ConvertBitmap(option);

            this.DataContext = new BindingData
            {
                title = title,
                message = message,
                option = option,
                buttonType = buttonType
            };

            this.Owner = owner;
            // base.ShowDialog is required because this class's own ShowDialog throws; it blocks
            // until Button_Click or another close ends the dialog.
            base.ShowDialog();
            return result;
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            // OriginalSource identifies the pressed button even when the handler sits on a
            // container; a source that is not a Button is ignored and the dialog stays open.
            Button button = e.OriginalSource as Button;

            if (button == null)
            {
                return;
            }

            // Only the name OKButton counts as OK; every other button, whatever its label, yields
            // Cancel.
            if (button.Name.Equals("OKButton"))
            {
                result = MessageBoxResult.OK;
            }
            else
            {
                result = MessageBoxResult.Cancel;
            }

            this.Close();
        }

        private ImageSource
        ConvertBitmap(string option)
        {
            // The icon is drawn at the top-left corner of a 55 by 55 canvas, so the icon's own
            // size decides how much of it is filled.
            var b = new Bitmap(55, 55);
            var g = Graphics.FromImage(b);

            if (option.Equals(SKMMessageBoxOption.Error))
            {
                g.DrawIcon(SystemIcons.Error, 0, 0);
            }
            else if (option.Equals(SKMMessageBoxOption.Warning))
            {
                g.DrawIcon(SystemIcons.Warning, 0, 0);
            }
            else
            {
                g.DrawIcon(SystemIcons.Information, 0, 0);
            }
            g.Dispose();

            // The bitmap source holds its own copy, so the GDI handle and the bitmap are released.
            IntPtr hBitmap = b.GetHbitmap();
            ImageSource source = Imaging.CreateBitmapSourceFromHBitmap(
            hBitmap, IntPtr.Zero, Int32Rect.Empty,
            BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hBitmap);
            b.Dispose();
            return source;
        }

        /// <summary>
        /// new hides the Window method only for calls made through an SKMMessageBox reference;
        /// through a Window reference the base method still runs.
        /// </summary>
        new public void
        Show()
        {
            throw new NotSupportedException("Please use 'show' method.");
        }

        new public void
        ShowDialog()
        {
            throw new NotSupportedException("Please use 'show' method.");
        }

        private void
        Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user move the dialog by dragging anywhere that raises this event.
            this.DragMove();
        }

        /// <summary>
        /// Each setter stores the value and raises PropertyChanged with the property's own name, so
        /// bound elements refresh when show assigns the values.
        /// </summary>
        private class BindingData : NotifyHelper
        {
            string _title = "";
            string _message = "";
            string _option = "";
            string _buttonType = "";

            public string title
            {
                set
                {
                    _title = value;
                    notifyPropertyChanged("title");
                }
                get
                {
                    return (_title);
                }
            }

            public string message
            {
                set
                {
                    _message = value;
                    notifyPropertyChanged("message");
                }
                get
                {
                    return (_message);
                }
            }

            public string option
            {
                set
                {
                    _option = value;
                    notifyPropertyChanged("option");
                }
                get
                {
                    return (_option);
                }
            }

            public string buttonType
            {
                set
                {
                    _buttonType = value;
                    notifyPropertyChanged("buttonType");
                }
                get
                {
                    return (_buttonType);
                }
            }
        }
    }
}
