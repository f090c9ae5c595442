/*
 * Adds an attached PlaceHolderText property for text boxes that shows grey hint text while the box
 * is empty. When the property gets a non-empty value, a TextChanged handler is attached. While the
 * text is empty, that handler paints a VisualBrush of a label holding the hint into the template's
 * TextBoxBorder element, and it paints plain white once text is entered. The registered name is
 * PlaceHolderText, taken from the field name with Property removed.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

using System.Windows;

namespace keymanagerV2win
{
    public static class PlaceHolder
    {
        /// <summary>
        /// PlaceHolderの添付プロパティを定義します
        /// </summary>
        public static readonly DependencyProperty PlaceHolderTextProperty =
            DependencyProperty.RegisterAttached(
                nameof(PlaceHolderTextProperty).Replace("Property", ""),
                typeof(string),
                typeof(PlaceHolder),
                new PropertyMetadata(default(string), OnPlaceHolderChanged));

        /// <summary>
        /// PlaceHolderプロパティに指定される値が変更された際コールされます
        /// </summary>
        private static void OnPlaceHolderChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Only TextBox targets are handled; on any other element, setting the property has no
            // visible effect.
            if (!(sender is TextBox textBox)) return;
            var placeHolder = e.NewValue as string;
            // Each change builds a new handler that captures the hint text in effect at that
            // moment.
            var eventHandler = CreateEventHandler(placeHolder);
            if (string.IsNullOrEmpty(placeHolder))
            {
                textBox.TextChanged -= eventHandler;
                return;
            }
            textBox.TextChanged += eventHandler;
            // The first paint is done here because no TextChanged has fired yet for a box that
            // starts empty.
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Background = CreateVisualBrush(placeHolder, textBox.Width);
            }
        }

        /// <summary>
        /// 引数で渡された文字列を元に背景色にプレースホルダーを表示する
        /// VisualBrush に変換して返却する
        /// </summary>
        /// <param name="placeHolder">プレースホルダーの文言</param>
        /// <returns></returns>
        private static VisualBrush CreateVisualBrush(string placeHolder, double width)
        {
            // The label has its own white background and takes the box's Width, so the brush
            // covers that width with white behind the grey hint.
            VisualBrush vb = new VisualBrush(new System.Windows.Controls.Label()
            {

                Content = placeHolder,
                Padding = new Thickness(5, 1, 1, 1),
                Foreground = new SolidColorBrush(Colors.LightGray),
                Background = new SolidColorBrush(Colors.White),
                Width = width,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
            });

            // With Stretch None and no tiling, the label is drawn at its own size, anchored at the
            // left and centred vertically, instead of being scaled to the box.
            vb.Stretch = Stretch.None;
            vb.TileMode = TileMode.None;
            vb.AlignmentX = AlignmentX.Left;
            vb.AlignmentY = AlignmentY.Center;
            return vb;
        }

        /// <summary>
        /// TextChangedEventHandler を作成する
        /// </summary>
        /// <param name="placeHolder">プレースホルダーの文言</param>
        /// <returns></returns>
        private static TextChangedEventHandler CreateEventHandler(string placeHolder)
        {
            return (sender, e) =>
            {
                var textBox = sender as TextBox;
                // Looks up the element named TextBoxBorder in the box's control template, so the
                // box's template needs a Border with that name.
                var textBoxBorder = textBox.Template.FindName("TextBoxBorder", textBox) as Border;

                if (string.IsNullOrEmpty(textBox.Text))
                {
                    textBoxBorder.Background = CreateVisualBrush(placeHolder, textBox.Width);
                }
                else
                {
                    textBoxBorder.Background = new SolidColorBrush(Colors.White);
                }
            };
        }

        /// <summary>
        /// 添付プロパティを設定するためのクラスメソッド
        /// </summary>
        public static void SetPlaceHolderText(TextBox textBox, string placeHolder) =>
            textBox.SetValue(PlaceHolderTextProperty, placeHolder);

        /// <summary>
        /// 添付プロパティを取得するためのクラスメソッド
        /// </summary>
        public static string GetPlaceHolderText(TextBox textBox) => textBox.GetValue(PlaceHolderTextProperty) as string;
    }
}
