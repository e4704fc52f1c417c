// Stand-in for MahApps.Metro's NumericUpDown: a text box with up/down buttons whose Value is kept
// between Minimum and Maximum and steps by Interval (buttons, arrow keys); typed text is parsed on
// Enter or when focus leaves.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    public class NumericUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double?), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MinValue, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MaxValue, OnRangeChanged));

        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register(
            "Interval", typeof(double), typeof(NumericUpDown), new PropertyMetadata(1d));

        private readonly TextBox textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        public NumericUpDown()
        {
            var up = new RepeatButton { Content = "\u25B2", FontSize = 7, Padding = new Thickness(3, 0, 3, 0) };
            var down = new RepeatButton { Content = "\u25BC", FontSize = 7, Padding = new Thickness(3, 0, 3, 0) };
            up.Click += (s, e) => Step(1);
            down.Click += (s, e) => Step(-1);

            var buttons = new UniformGrid { Rows = 2, Columns = 1 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);

            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Right);
            panel.Children.Add(buttons);
            panel.Children.Add(textBox);
            Content = panel;

            textBox.LostKeyboardFocus += (s, e) => ParseText();
            textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
        }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Interval
        {
            get { return (double)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ParseText();
            }
            else if (e.Key == Key.Up || e.Key == Key.Down)
            {
                ParseText();
                Step(e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
            }
        }

        private void Step(int direction)
        {
            // Summed as decimal so 0.1 steps give 0.3 and not 0.30000000000000004.
            decimal current = (decimal)(Value ?? Math.Max(0d, Minimum));
            Value = (double)(current + direction * (decimal)Interval);
        }

        private void ParseText()
        {
            double parsed;
            if (string.IsNullOrWhiteSpace(textBox.Text))
                Value = null;
            else if (double.TryParse(textBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out parsed))
                Value = parsed;

            // Shows the clamped value, or the old one when the text was not a number.
            ShowValue();
        }

        private void ShowValue()
        {
            textBox.Text = Value.HasValue ? Value.Value.ToString(CultureInfo.CurrentCulture) : "";
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var box = (NumericUpDown)d;
            var value = (double?)baseValue;
            if (!value.HasValue)
                return null;
            return Math.Max(box.Minimum, Math.Min(box.Maximum, value.Value));
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericUpDown)d).ShowValue();
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }
    }
}
