/*
 * Shows the help text from the string table as one wrapped TextBlock per line inside TextPanel,
 * and lets the user shrink or grow all of those lines together. Both font buttons go through
 * AdjustFontSize, which finds the TextBlocks by walking the panel's visual tree rather than
 * keeping a list, so every TextBlock under the panel is resized.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StringTable = App.Text.StringTable;

namespace TelsaTo.WPF.Views
{
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            Icon = AppIcon.Source;
            InitializeComponent();
            // 帮助正文：每行一个 TextBlock
            foreach (var line in StringTable.GetString1300().Split('\n'))
            {
                TextPanel.Children.Add(new TextBlock { Text = line, FontSize = 14, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) });
            }
        }

        private void DecreaseFont_Click(object sender, RoutedEventArgs e)
        {
            AdjustFontSize(-1);
        }

        private void IncreaseFont_Click(object sender, RoutedEventArgs e)
        {
            AdjustFontSize(1);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 遍历所有 TextBlock 并调字号
        /// </summary>
        private void AdjustFontSize(double delta)
        {
            foreach (var tb in EnumerateTextBlocks(TextPanel))
            {
                double newSize = tb.FontSize + delta;
                // Clamps each block to 10–26 on its own: a block at 26 given +1 becomes 27 and is
                // kept at 26, and a block at 10 given −1 becomes 9 and is kept at 10.
                tb.FontSize = Math.Max(10, Math.Min(26, newSize));
            }
        }

        /// <summary>
        /// Walks depth-first. It yields a TextBlock and then also descends into it, so nested
        /// TextBlocks are returned too. Only children already present in the visual tree are found.
        /// </summary>
        private static IEnumerable<TextBlock> EnumerateTextBlocks(DependencyObject parent)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is TextBlock tb)
                {
                    yield return tb;
                }
                foreach (var sub in EnumerateTextBlocks(child))
                {
                    yield return sub;
                }
            }
        }
    }
}
