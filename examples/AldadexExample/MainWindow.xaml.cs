using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ALDADEX.HVG;
using Microsoft.Win32;

namespace AldadexExample
{
    /// <summary>
    /// Hosts the shape editor canvas with a tool picker and the element composer canvas.
    /// </summary>
    public partial class MainWindow : Window
    {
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
        /// Writes the drawn shapes as a vector sub-element file.
        /// </summary>
        private void hvgSaveClicked(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog { Filter = "Vector sub-element (*.xml)|*.xml" };
            if (dialog.ShowDialog(this) == true)
                hvgCanvas.VectorSubElement.XmlSerialize(dialog.FileName);
        }

        private void composeUndoClicked(object sender, RoutedEventArgs e)
        {
            composeCanvas.Undo();
        }

        private void composeRedoClicked(object sender, RoutedEventArgs e)
        {
            composeCanvas.Redo();
        }
    }
}
