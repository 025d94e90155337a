using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Serialization;
using ALDADEX.Dialogs;
using ALDADEX.HVG;
using ALDADEX.TELBENIA;
using HEL;
using Microsoft.Win32;
using WpfPropertyGrid;

namespace AldadexExample
{
    /// <summary>
    /// Hosts the shape editor canvas with its tools, edit operations and preview, and the element
    /// composer canvas with the property editors of the composed element.
    /// </summary>
    public partial class MainWindow : Window
    {
        private const string FileFilter = "XML file (*.xml)|*.xml";

        private readonly Dictionary<string, Func<HVGEditToolObject>> iTools = new Dictionary<string, Func<HVGEditToolObject>>
        {
            { "Rectangle", () => new HVGEditToolRectangle() },
            { "Ellipse", () => new HVGEditToolEllipse() },
            { "Triangle", () => new HVGEditToolTriangle() },
            { "Bezier", () => new HVGEditToolBezier() },
            { "Polyline", () => new HVGEditToolPolygon() },
        };

        public MainWindow()
        {
            InitializeComponent();
            ShowComposerProperties();
        }

        private void toolChecked(object sender, RoutedEventArgs e)
        {
            hvgCanvas.Tool = iTools[(string)((RadioButton)sender).Tag]();
        }

        private void hvgUndoClicked(object sender, RoutedEventArgs e)
        {
            hvgCanvas.Undo();
        }

        private void hvgRedoClicked(object sender, RoutedEventArgs e)
        {
            hvgCanvas.Redo();
        }

        /// <summary>
        /// Writes the drawn shapes as a vector sub-element file, by default into the library's
        /// sub-element folder, where the composer finds it.
        /// </summary>
        private void hvgSaveClicked(object sender, RoutedEventArgs e)
        {
            LibraryDirectories.EnsureDirectoriesExist();
            var dialog = new SaveFileDialog { Filter = FileFilter, InitialDirectory = LibraryDirectories.LibraryVectorSubElementsDir };
            if (dialog.ShowDialog(this) == true)
                hvgCanvas.VectorSubElement.XmlSerialize(dialog.FileName);
        }

        private void selectAllClicked(object sender, RoutedEventArgs e)
        {
            hvgCanvas.SelectAll();
        }

        private void unselectAllClicked(object sender, RoutedEventArgs e)
        {
            hvgCanvas.UnselectAll();
        }

        private void deleteSelectionClicked(object sender, RoutedEventArgs e)
        {
            hvgCanvas.DeleteSelection();
        }

        private void deleteAllClicked(object sender, RoutedEventArgs e)
        {
            hvgCanvas.DeleteAll();
        }

        private void toFrontClicked(object sender, RoutedEventArgs e)
        {
            hvgCanvas.MoveSelectionToFront();
        }

        private void toBackClicked(object sender, RoutedEventArgs e)
        {
            hvgCanvas.MoveSelectionToBack();
        }

        /// <summary>
        /// The pen, brush and font picked become those of new shapes and go to the selected ones.
        /// </summary>
        private void penPicked(object sender, SelectionChangedEventArgs e)
        {
            hvgCanvas.Pen = new Pen(Brushes.Black, (double)penBox.SelectedItem);
            hvgCanvas.ApplyPen(hvgCanvas.Pen);
            hvgChanged(sender, e);
        }

        private void brushClicked(object sender, RoutedEventArgs e)
        {
            var dialog = new BrushDialog { Owner = this, StartingBrush = hvgCanvas.Brush as SolidColorBrush ?? Brushes.White };
            if (dialog.ShowDialog() == true)
            {
                hvgCanvas.Brush = dialog.SelectedBrush;
                hvgCanvas.ApplyBrush(hvgCanvas.Brush);
            }
        }

        private void fontFamilyPicked(object sender, SelectionChangedEventArgs e)
        {
            hvgCanvas.TextFontFamilyName = ((FontFamily)fontFamilyBox.SelectedItem).Source;
            hvgCanvas.ApplyFontFamily(hvgCanvas.TextFontFamilyName);
            hvgChanged(sender, e);
        }

        private void fontStylePicked(object sender, SelectionChangedEventArgs e)
        {
            hvgCanvas.TextFontStyle = (FontStyle)fontStyleBox.SelectedItem;
            hvgCanvas.ApplyFontStyle(hvgCanvas.TextFontStyle);
            hvgChanged(sender, e);
        }

        private void fontWeightPicked(object sender, SelectionChangedEventArgs e)
        {
            hvgCanvas.TextFontWeight = (FontWeight)fontWeightBox.SelectedItem;
            hvgCanvas.ApplyFontWeight(hvgCanvas.TextFontWeight);
            hvgChanged(sender, e);
        }

        private void fontStretchPicked(object sender, SelectionChangedEventArgs e)
        {
            hvgCanvas.TextFontStretch = (FontStretch)fontStretchBox.SelectedItem;
            hvgCanvas.ApplyFontStretch(hvgCanvas.TextFontStretch);
            hvgChanged(sender, e);
        }

        private void fontSizePicked(object sender, SelectionChangedEventArgs e)
        {
            hvgCanvas.TextFontSize = (double)fontSizeBox.SelectedItem;
            hvgCanvas.ApplyFontSize(hvgCanvas.TextFontSize);
            hvgChanged(sender, e);
        }

        private void applyPropertiesClicked(object sender, RoutedEventArgs e)
        {
            hvgCanvas.ApplyProperties();
        }

        /// <summary>
        /// After each change of the shapes the preview shows them again, and Apply properties is
        /// enabled while a selected shape differs from the pen, brush or font picked.
        /// </summary>
        private void hvgChanged(object sender, RoutedEventArgs e)
        {
            hvgPreview.SynchronizeWith(hvgCanvas);
            applyPropertiesButton.IsEnabled = hvgCanvas.CanApplyProperties;
        }

        private void previewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            hvgPreview.RefreshClip();
        }

        /// <summary>
        /// Places a shape file of the library, named after the file; the composer finds it by its
        /// path below the library folder.
        /// </summary>
        private void composeAddClicked(object sender, RoutedEventArgs e)
        {
            LibraryDirectories.EnsureDirectoriesExist();
            var dialog = new OpenFileDialog { Filter = FileFilter, InitialDirectory = LibraryDirectories.LibraryVectorSubElementsDir };
            if (dialog.ShowDialog(this) != true)
                return;
            string root = LibraryDirectories.LibraryRootDir + Path.DirectorySeparatorChar;
            if (!dialog.FileName.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show(this, "Pick a shape file below " + root, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            composeCanvas.PlaceVectorSubElement(new TELBENIA_VSESerializationHelper
            {
                VisualsInVSELibRelativePath = dialog.FileName.Substring(root.Length),
                Name = Path.GetFileNameWithoutExtension(dialog.FileName) + (composeCanvas.VectorSubElements.Count + 1)
            });
        }

        private void composeUndoClicked(object sender, RoutedEventArgs e)
        {
            composeCanvas.Undo();
        }

        private void composeRedoClicked(object sender, RoutedEventArgs e)
        {
            composeCanvas.Redo();
        }

        /// <summary>
        /// Writes the composed element with its placed sub-elements as a vector element file.
        /// </summary>
        private void composeSaveClicked(object sender, RoutedEventArgs e)
        {
            LibraryDirectories.EnsureDirectoriesExist();
            var dialog = new SaveFileDialog { Filter = FileFilter, InitialDirectory = LibraryDirectories.LibraryVectorElementsDir };
            if (dialog.ShowDialog(this) != true)
                return;
            TELBENIAComposeSerializationHelper xml = composeCanvas.TELBENIAComposeXML;
            xml.InitializeFrom(composeCanvas.VectorSubElements);
            using (Stream stream = File.Create(dialog.FileName))
                new XmlSerializer(typeof(TELBENIAComposeSerializationHelper)).Serialize(stream, xml);
        }

        /// <summary>
        /// The last selected sub-element is the one the sub-element editor works on.
        /// </summary>
        private void composeSelectionChanged(object sender, RoutedEventArgs e)
        {
            composeCanvas.TELBENIAComposeXML.SelectedVectorSubElement = composeCanvas.Selection.LastOrDefault();
        }

        /// <summary>
        /// Plays the property grid's part: each property of the composed element that names an
        /// editor shows the editor's inline template, and its extended one below, over the value
        /// of the property, shown anew when the property changes; any other property gets the
        /// grid's plain editor.
        /// </summary>
        private void ShowComposerProperties()
        {
            TELBENIAComposeSerializationHelper xml = composeCanvas.TELBENIAComposeXML;
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(xml))
            {
                var editor = (PropertyValueEditor)descriptor.GetEditor(typeof(PropertyValueEditor));
                if (editor == null)
                {
                    propertyPanel.Children.Add(new GroupBox { Header = descriptor.DisplayName, Content = PlainEditor(xml, descriptor) });
                    continue;
                }
                var views = new StackPanel();
                foreach (DataTemplate template in new[] { editor.InlineEditorTemplate, editor.ExtendedEditorTemplate }.Where(t => t != null))
                    views.Children.Add(new ContentControl { ContentTemplate = template });
                Action show = () =>
                {
                    var value = new PropertyItemValue(new PropertyItem(xml, descriptor));
                    foreach (ContentControl view in views.Children)
                        view.Content = value;
                };
                show();
                xml.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == descriptor.Name)
                        show();
                };
                propertyPanel.Children.Add(new GroupBox { Header = descriptor.DisplayName, Content = views });
            }
        }

        /// <summary>
        /// The grid's plain editor of a property: a drop-down of an enum's values, else a text
        /// box, read only where the property cannot be set from text; both show the element's
        /// validation error.
        /// </summary>
        private static Control PlainEditor(object component, PropertyDescriptor descriptor)
        {
            bool readOnly = descriptor.IsReadOnly || !descriptor.Converter.CanConvertFrom(typeof(string));
            var binding = new Binding(descriptor.Name) { Source = component, Mode = readOnly ? BindingMode.OneWay : BindingMode.TwoWay, ValidatesOnDataErrors = true };
            if (descriptor.PropertyType.IsEnum)
            {
                var box = new ComboBox { ItemsSource = Enum.GetValues(descriptor.PropertyType) };
                box.SetBinding(ComboBox.SelectedItemProperty, binding);
                return box;
            }
            var text = new TextBox { IsReadOnly = readOnly };
            text.SetBinding(TextBox.TextProperty, binding);
            return text;
        }
    }
}
