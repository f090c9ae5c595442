/*
 * Gives a TextBlock a tooltip only when its text is wider than the block. Setting the attached
 * ToolTipText value triggers a measurement of the block's Text in its current font. The tooltip
 * then shows that Text, not the attached value, and it is cleared when the text fits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace keymanagerV2win
{
    public static class ToolTip
    {
        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.RegisterAttached("ToolTipText", typeof(string), typeof(ToolTip), new PropertyMetadata(null, OnToolTipChanged));

        /// <summary>
        /// Runs only when the attached value changes, so the block's width at that moment decides;
        /// elements other than TextBlock are ignored.
        /// </summary>
        private static void OnToolTipChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TextBlock target = sender as TextBlock;

            if (target == null)
            {
                return;
            }

            // Uses the block's font family, style, weight, stretch and size; for example, text
            // measuring 120 in a block 80 wide gets a tooltip.
            var formattedText = new FormattedText(target.Text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(target.FontFamily, target.FontStyle, target.FontWeight, target.FontStretch), target.FontSize, target.Foreground);

            if (target.ActualWidth < formattedText.Width)
            {
                var tooltip = new TextBlock
                {
                    Text = target.Text
                };
                target.ToolTip = tooltip;
            }
            else
            {
                target.ToolTip = null;
            }
        }

        public static void
        SetToolTipText(TextBlock textBlock, string tooltip)
        {
            textBlock.SetValue(ToolTipTextProperty, tooltip);
        }

        public static string
        GetToolTipText(TextBlock textBlock)
        {
            return textBlock.GetValue(ToolTipTextProperty) as string;
        }
    }
}
