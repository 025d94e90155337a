// Stands in for Microsoft.Samples.CustomControls.ColorPicker, the colour picker control of the
// WPF SDK samples.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Samples.CustomControls
{
    /// <summary>
    /// Picks a colour with alpha, red, green and blue sliders over a swatch of the result.
    /// </summary>
    public class ColorPicker : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorPicker));

        private readonly Slider[] iSliders = new Slider[4];
        private readonly Border iSwatch = new Border { Height = 40, Margin = new Thickness(0, 0, 0, 5) };
        private bool iShowing;

        public ColorPicker()
        {
            var panel = new StackPanel { MinWidth = 200 };
            panel.Children.Add(iSwatch);
            for (int i = 0; i < iSliders.Length; i++)
            {
                iSliders[i] = new Slider { Minimum = 0, Maximum = 255, IsSnapToTickEnabled = true, TickFrequency = 1 };
                iSliders[i].ValueChanged += (s, e) =>
                {
                    if (!iShowing)
                    {
                        SelectedColor = Color.FromArgb((byte)iSliders[0].Value, (byte)iSliders[1].Value, (byte)iSliders[2].Value, (byte)iSliders[3].Value);
                    }
                };
                panel.Children.Add(new DockPanel { Children = { new TextBlock { Text = "ARGB".Substring(i, 1), Width = 15 }, iSliders[i] } });
            }
            Content = panel;
            ShowColor(SelectedColor);
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            picker.ShowColor((Color)e.NewValue);
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue, SelectedColorChangedEvent));
        }

        /// <summary>
        /// Sets the swatch and the sliders; the sliders moved here do not write the colour back.
        /// </summary>
        private void ShowColor(Color color)
        {
            iSwatch.Background = new SolidColorBrush(color);
            byte[] parts = { color.A, color.R, color.G, color.B };
            iShowing = true;
            for (int i = 0; i < iSliders.Length; i++)
            {
                iSliders[i].Value = parts[i];
            }
            iShowing = false;
        }
    }
}
