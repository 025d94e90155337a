// Stands in for Xceed.Wpf.Toolkit.ColorPicker and ColorItem of the Extended WPF Toolkit.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A named colour of a ColorPicker palette.
    /// </summary>
    public class ColorItem
    {
        /// <param name="name">The toolkit's caption of the colour; this picker shows swatches only.</param>
        public ColorItem(Color? color, string name)
        {
            Color = color;
        }

        public Color? Color { get; set; }
    }

    /// <summary>
    /// Picks a colour from the standard palette, shown as a drop-down of swatches beside the selected colour.
    /// </summary>
    public class ColorPicker : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((ColorPicker)d).ShowColor()));

        private readonly ComboBox iPalette = new ComboBox { MinWidth = 60 };
        private readonly Rectangle iSwatch = new Rectangle { Width = 40, Height = 20, Stroke = Brushes.Gray, Margin = new Thickness(0, 0, 4, 0) };

        public ColorPicker()
        {
            StandardColors = new ObservableCollection<ColorItem>
            {
                new ColorItem(Colors.Transparent, "Transparent"), new ColorItem(Colors.White, "White"),
                new ColorItem(Colors.Gray, "Gray"), new ColorItem(Colors.Red, "Red"),
                new ColorItem(Colors.Orange, "Orange"), new ColorItem(Colors.Yellow, "Yellow"),
                new ColorItem(Colors.Green, "Green"), new ColorItem(Colors.Blue, "Blue"),
                new ColorItem(Colors.Indigo, "Indigo"), new ColorItem(Colors.Violet, "Violet")
            };
            var swatch = new FrameworkElementFactory(typeof(Rectangle));
            swatch.SetValue(WidthProperty, 40.0);
            swatch.SetValue(HeightProperty, 16.0);
            swatch.SetBinding(Shape.FillProperty, new System.Windows.Data.Binding("Color") { Converter = new ColorToBrush() });
            iPalette.ItemTemplate = new DataTemplate { VisualTree = swatch };
            iPalette.ItemsSource = StandardColors;
            iPalette.SelectionChanged += (s, e) =>
            {
                var item = iPalette.SelectedItem as ColorItem;
                if (item != null) SelectedColor = item.Color;
            };
            Content = new StackPanel { Orientation = Orientation.Horizontal, Children = { iSwatch, iPalette } };
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public ObservableCollection<ColorItem> StandardColors { get; private set; }

        /// <summary>
        /// Whether the toolkit's list of all named colours is offered; this picker offers only StandardColors.
        /// </summary>
        public bool ShowAvailableColors { get; set; }

        /// <summary>
        /// Whether the toolkit's list of recently picked colours is offered; this picker offers only StandardColors.
        /// </summary>
        public bool ShowRecentColors { get; set; }

        private void ShowColor()
        {
            iSwatch.Fill = SelectedColor.HasValue ? new SolidColorBrush(SelectedColor.Value) : null;
        }

        private class ColorToBrush : System.Windows.Data.IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return value is Color ? new SolidColorBrush((Color)value) : null;
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new System.NotSupportedException();
            }
        }
    }
}
