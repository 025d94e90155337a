/*
 * Builds its content in code: two repeat buttons stacked in a grid, docked to the right of a text
 * box. Every edit goes through the Value dependency property. Its coerce callback clamps the value
 * to Minimum..Maximum, and its change callback rewrites the text and raises the bubbling
 * ValueChanged routed event. The text box is not bound; its text is refreshed only by that
 * callback and by CommitText.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ALDADEX.StandardControls
{
    /// <summary>
    /// Decimal spinner: a text box with up and down buttons. Up/Down keys and the buttons step by
    /// Increment; typed text is taken on Enter or when focus leaves. Values are held between
    /// Minimum and Maximum.
    /// </summary>
    public class NumericUpDown : UserControl
    {
        /// <summary>
        /// Binds two-way by default, so a binding without a Mode pushes clamped values back to its
        /// source. Coercion runs before the change callback, so listeners only ever see clamped
        /// values.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(decimal), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<decimal>), typeof(NumericUpDown));

        private readonly TextBox iTextBox = new TextBox { Text = "0", MinWidth = 40, VerticalContentAlignment = VerticalAlignment.Center };

        public NumericUpDown()
        {
            // RepeatButton keeps raising Click while it is held, so holding a button steps again
            // and again.
            var up = new RepeatButton { Content = "\u25B2", FontSize = 7, Padding = new Thickness(3, 0, 3, 0) };
            var down = new RepeatButton { Content = "\u25BC", FontSize = 7, Padding = new Thickness(3, 0, 3, 0) };
            up.Click += (s, e) => Step(Increment);
            down.Click += (s, e) => Step(-Increment);
            iTextBox.LostFocus += (s, e) => CommitText();
            iTextBox.PreviewKeyDown += OnTextBoxKeyDown;

            var buttons = new UniformGrid { Rows = 2, Columns = 1 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            DockPanel.SetDock(buttons, Dock.Right);
            var panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(iTextBox);
            Content = panel;
        }

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Changing Minimum or Maximum does not re-coerce the current Value; the new range applies
        /// from the next set.
        /// </summary>
        public decimal Minimum { get; set; } = decimal.MinValue;

        public decimal Maximum { get; set; } = decimal.MaxValue;

        public decimal Increment { get; set; } = 1;

        public event RoutedPropertyChangedEventHandler<decimal> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// A step past Minimum or Maximum stops there (see CoerceValue).
        /// </summary>
        private void Step(decimal delta)
        {
            Value += delta;
        }

        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter: CommitText(); break;
                // Marking Up and Down as handled in the preview event keeps the text box from
                // acting on those keys itself.
                case Key.Up: Step(Increment); e.Handled = true; break;
                case Key.Down: Step(-Increment); e.Handled = true; break;
            }
        }

        /// <summary>
        /// Text that is not a number is replaced by the current value.
        /// </summary>
        private void CommitText()
        {
            decimal value;
            if (decimal.TryParse(iTextBox.Text, out value))
                Value = value;
            // The text is written back even when no change callback fires. Example: with Maximum
            // 10 and Value already 10, typing 25 coerces to 10 and changes nothing, so without
            // this line "25" would stay visible.
            iTextBox.Text = Value.ToString();
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var n = (NumericUpDown)d;
            // Example: with Minimum 0 and Maximum 10, stepping up by 1 from 10 gives 11, which is
            // clamped back to 10.
            return Math.Max(n.Minimum, Math.Min(n.Maximum, (decimal)value));
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var n = (NumericUpDown)d;
            n.iTextBox.Text = e.NewValue.ToString();
            n.RaiseEvent(new RoutedPropertyChangedEventArgs<decimal>((decimal)e.OldValue, (decimal)e.NewValue, ValueChangedEvent));
        }
    }
}
