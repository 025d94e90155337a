/*
 * A WPF dialog for editing a line's color, thickness, tag text and anchor flag, followed by three
 * string-resource accessor classes. The constructor copies the caller's values into both the
 * public fields and the controls. OK copies the controls back into the fields and closes; Cancel
 * only closes, so the fields keep what the constructor stored. The caller reads the fields after
 * the window closes. Each resource class creates its ResourceManager lazily on first use and looks
 * up strings by key, using the optional Culture override.
 */
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System;
using System.Text;
using System.Data;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;


namespace VelviBex.View.Dialogs
{
    public partial class GetColorLine : Window
    {
        /// <summary>
        /// Starts as the color passed to the constructor; only OK replaces it with the picker's
        /// selection.
        /// </summary>
        public System.Windows.Media.Color SelectedLineColor;
        /// <summary>
        /// After OK this is always 8, 16, 24 or 32; before that it is only the truncated
        /// constructor argument, e.g. 12.7 gives 12.
        /// </summary>
        public int LineThickness;
        /// <summary>
        /// This public field hides the inherited FrameworkElement.Tag, so code that reaches the
        /// dialog through a base-class reference reads the other member.
        /// </summary>
        public String Tag;
        public bool AnchorTag;
        public GetColorLine(System.Windows.Media.Color colorFrom, double lineThickness, String tag, bool anchorTag)
        {
            // Must run before the lines below, because it creates ColorPicker, W1–W4,
            // TagFromTextBox and AnchorDescriptionLine.
            InitializeComponent();

            this.SelectedLineColor = colorFrom;

            // The field was set on the line above, so closing with Cancel still returns the
            // original color.
            ColorPicker.SelectedColor = colorFrom;
            // Only the standard palette remains visible; the available and recent sections are
            // hidden.
            ColorPicker.ShowAvailableColors = false;
            ColorPicker.ShowRecentColors = false;

            // The first ten entries are recolored in place and ten more are appended, giving
            // twenty; skipping when the count is already twenty keeps a second set from being
            // appended. The index writes require at least ten existing entries.
            if (this.ColorPicker.StandardColors.Count != 20)
            {
                this.ColorPicker.StandardColors[0].Color = System.Windows.Media.Color.FromRgb(0x00, 0x00, 0x00);
                this.ColorPicker.StandardColors[1].Color = System.Windows.Media.Color.FromRgb(0x7f, 0x7f, 0x7f);
                this.ColorPicker.StandardColors[2].Color = System.Windows.Media.Color.FromRgb(0xc3, 0xc3, 0xc3);
                this.ColorPicker.StandardColors[3].Color = System.Windows.Media.Color.FromRgb(0x88, 0x00, 0x15);
                this.ColorPicker.StandardColors[4].Color = System.Windows.Media.Color.FromRgb(0xb9, 0x7a, 0x57);
                this.ColorPicker.StandardColors[5].Color = System.Windows.Media.Color.FromRgb(0xa3, 0x49, 0xa4);
                this.ColorPicker.StandardColors[6].Color = System.Windows.Media.Color.FromRgb(0xff, 0xf2, 0x00);
                this.ColorPicker.StandardColors[7].Color = System.Windows.Media.Color.FromRgb(0xff, 0xc9, 0x0e);
                this.ColorPicker.StandardColors[8].Color = System.Windows.Media.Color.FromRgb(0xff, 0x7f, 0x27);
                this.ColorPicker.StandardColors[9].Color = System.Windows.Media.Color.FromRgb(0xed, 0x1c, 0x24);
                // Appended entries carry an empty name, unlike the recolored entries, which keep
                // whatever name they already had.
                this.ColorPicker.StandardColors.Add(new ColorItem(System.Windows.Media.Color.FromRgb(0xff, 0x00, 0xff), ""));
                this.ColorPicker.StandardColors.Add(new ColorItem(System.Windows.Media.Color.FromRgb(0xff, 0xae, 0xc9), ""));
                this.ColorPicker.StandardColors.Add(new ColorItem(System.Windows.Media.Color.FromRgb(0xc8, 0xbf, 0xe7), ""));
                this.ColorPicker.StandardColors.Add(new ColorItem(System.Windows.Media.Color.FromRgb(0x99, 0xd9, 0xea), ""));
                this.ColorPicker.StandardColors.Add(new ColorItem(System.Windows.Media.Color.FromRgb(0x00, 0xa2, 0xe8), ""));
                this.ColorPicker.StandardColors.Add(new ColorItem(System.Windows.Media.Color.FromRgb(0x3f, 0x48, 0xcc), ""));
                this.ColorPicker.StandardColors.Add(new ColorItem(System.Windows.Media.Color.FromRgb(0x70, 0x92, 0xbe), ""));
                this.ColorPicker.StandardColors.Add(new ColorItem(System.Windows.Media.Color.FromRgb(0xb5, 0xe6, 0x1d), ""));
                this.ColorPicker.StandardColors.Add(new ColorItem(System.Windows.Media.Color.FromRgb(0x22, 0xb1, 0x4c), ""));
                this.ColorPicker.StandardColors.Add(new ColorItem(System.Windows.Media.Color.FromRgb(0x80, 0x80, 0x00), ""));
            }

            // Casting truncates toward zero, so a fractional thickness loses its fraction even if
            // the user cancels.
            LineThickness = (int)lineThickness;
            
            //Test which of the buttons to select
            switch ((int)((lineThickness / 8) - 1))
            {
                // The switch value is thickness/8 − 1, truncated toward zero: 8 gives 0 (W1), 16
                // gives 1 (W2), 32 gives 3 (W4). Any value from 1 to 15 lands on case 0, e.g. 4
                // gives −0.5, which truncates to 0. A value of 0 gives −1 and 40 gives 4; neither
                // matches a case, so no button is checked.
                case 0:
                    W1.IsChecked = true;
                    break;
                case 1:
                    W2.IsChecked = true;
                    break;
                case 2:
                    W3.IsChecked = true;
                    break;
                case 3:
                    W4.IsChecked = true;
                    break;
            }


            Tag = tag;
            TagFromTextBox.Text = tag;
            // Focus is requested from Loaded rather than here, so the text box is already in the
            // live element tree when it takes focus.
            TagFromTextBox.Loaded += TagFromTextBox_Loaded;

            AnchorTag = anchorTag;
            // The checkbox shows the caller's flag; the field itself only changes on OK.
            AnchorDescriptionLine.IsChecked = anchorTag;

        }

        /// <summary>
        /// Selecting all the text after focusing lets the first keystroke replace the existing tag.
        /// </summary>
        void TagFromTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TagFromTextBox.Focus();
            TagFromTextBox.SelectAll();
        }

        private void Button_Click_Ok(object sender, RoutedEventArgs e)
        {
            // SelectedColor is nullable; when nothing is selected, the previous color is kept.
            if (ColorPicker.SelectedColor != null) SelectedLineColor = (System.Windows.Media.Color)ColorPicker.SelectedColor;

            // The default of 0 means that W1, or no checked button at all, both produce thickness
            // 8.
            int lineWidth = 0;
            if (W2.IsChecked == true) lineWidth = 1;
            else if (W3.IsChecked == true) lineWidth = 2;
            else if (W4.IsChecked == true) lineWidth = 3;

            // Reverses the constructor's mapping, e.g. W3 checked gives lineWidth 2 and (2 + 1) ×
            // 8 = 24.
            LineThickness = (lineWidth + 1) * 8;

            Tag = TagFromTextBox.Text;
            // The nullable IsChecked is cast straight to bool for the stored flag.
            AnchorTag = (bool)AnchorDescriptionLine.IsChecked;

            // No DialogResult is set; results are passed back only through the public fields.
            this.Close();
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            // Closes without copying any control state, so every field keeps the value the
            // constructor assigned.
            this.Close();
        }

        /// <summary>
        /// Makes the width toggle buttons behave as one exclusive group: it clears every
        /// ToggleButton sibling of the sender, then checks the sender. This is why the clicked
        /// button ends up checked even if the click had just toggled it off.
        /// </summary>
        private void LineWidth_Click(object sender, RoutedEventArgs e)
        {
            //uncheck all toggle buttons
            int count = VisualTreeHelper.GetChildrenCount((sender as ToggleButton).Parent);
            // Walks the children of the sender's parent, which includes the sender itself.
            for (int i = 0; i < count; i++)
            {
                ToggleButton button = null;
                button = VisualTreeHelper.GetChild((sender as ToggleButton).Parent, i) as ToggleButton;
                
                // Siblings that are not ToggleButtons cast to null and are left untouched.
                if(button != null) button.IsChecked = false;
            }
            (sender as ToggleButton).IsChecked = true;
        }

        /// <summary>
        /// Handler for the preset color rectangles. Each rectangle's Tag holds a color string that
        /// is parsed and pushed into the picker.
        /// </summary>
        private void ViewLineDefaultColourSelected(object sender, RoutedEventArgs args)
        {
            Object tag = ((Rectangle)sender).Tag;
            // FromHtml parses the Tag string, e.g. "#FF0000" becomes A=255, R=255, G=0, B=0. The
            // System.Drawing color is then rebuilt as a WPF color with the same four channels.
            System.Drawing.Color ec = System.Drawing.ColorTranslator.FromHtml(tag.ToString());
            ColorPicker.SelectedColor =
                System.Windows.Media.Color.FromArgb(ec.A, ec.R, ec.G, ec.B);
        }
    }



    #region Class: GetColorLine_Res
    /// <summary>
    /// Provides strongly typed, read-only string properties for the GetColorLine dialog. Each
    /// property is a GetString lookup by key against the "VelviBex.View.Dialogs.GetColorLine_Res"
    /// resource set.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class GetColorLine_Res {

        /// <summary>
        /// Null until the ResourceManager getter first runs; after that it is reused for every
        /// lookup.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// When this is left null, ResourceManager.GetString uses the thread's current UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        /// The constructor is internal and nothing here calls it, because every member is static.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal GetColorLine_Res() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Lazy creation: the first access builds the manager from this assembly, and later
                // accesses return the same instance.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VelviBex.View.Dialogs.GetColorLine_Res", typeof(GetColorLine_Res).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Setting this changes the culture for all later property reads in this class, not only
        /// for one call.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// GetString returns null when the key is missing from both the chosen culture and its
        /// fallbacks.
        /// </summary>
        public static string AnchorDescriptionLabel {
            get {
                return ResourceManager.GetString("AnchorDescriptionLabel", resourceCulture);
            }
        }

        public static string buttonCancelLabel {
            get {
                return ResourceManager.GetString("buttonCancelLabel", resourceCulture);
            }
        }

        public static string buttonOkLabel {
            get {
                return ResourceManager.GetString("buttonOkLabel", resourceCulture);
            }
        }

        /// <summary>
        /// The property name and key are used exactly as given; this string is looked up the same
        /// way as the others.
        /// </summary>
        public static string ConnectionPropertiesTitle {
            get {
                return ResourceManager.GetString("ConnectionPropertiesTitle", resourceCulture);
            }
        }

        public static string LineColorLabel {
            get {
                return ResourceManager.GetString("LineColorLabel", resourceCulture);
            }
        }

        public static string LineNameLabel {
            get {
                return ResourceManager.GetString("LineNameLabel", resourceCulture);
            }
        }

        public static string LineThicknessLabel {
            get {
                return ResourceManager.GetString("LineThicknessLabel", resourceCulture);
            }
        }
    }
    #endregion
    #region Class: AboutDialog_Res
    /// <summary>
    /// Provides the same lazy, culture-aware accessor pattern for the About dialog's strings, using
    /// its own resource base name.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class AboutDialog_Res {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AboutDialog_Res() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the embedded resource name, or each lookup fails
                    // when the resources cannot be found.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VelviBex.View.Dialogs.AboutDialog_Res", typeof(AboutDialog_Res).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Like its siblings, this is read fresh through ResourceManager on every access; the class
        /// does not cache the string itself.
        /// </summary>
        public static string Company {
            get {
                return ResourceManager.GetString("Company", resourceCulture);
            }
        }

        public static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }

        public static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }

        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }

        public static string WindowTitle {
            get {
                return ResourceManager.GetString("WindowTitle", resourceCulture);
            }
        }
    }
    #endregion
    #region Class: ChangeConnAuthKeyDialog_Res
    /// <summary>
    /// Provides the same accessor pattern for the dialog that changes a connection authorization
    /// key. Its strings cover the action buttons and the changing, success and failure panels.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class ChangeConnAuthKeyDialog_Res {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ChangeConnAuthKeyDialog_Res() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The manager is stored in this class's own static field, so it is separate
                    // from the managers of the other two classes.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VelviBex.View.Dialogs.ChangeConnAuthKeyDialog_Res", typeof(ChangeConnAuthKeyDialog_Res).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Keys here follow a control-name, text-name, property-name pattern, and the key string
        /// matches the property name exactly.
        /// </summary>
        public static string btnChange_Change_Content {
            get {
                return ResourceManager.GetString("btnChange_Change_Content", resourceCulture);
            }
        }

        public static string btnExit_Exit_Content {
            get {
                return ResourceManager.GetString("btnExit_Exit_Content", resourceCulture);
            }
        }

        public static string ChangeConnectionAuthorizationKey_Title {
            get {
                return ResourceManager.GetString("ChangeConnectionAuthorizationKey_Title", resourceCulture);
            }
        }

        public static string NewAuthorizationKey_Content {
            get {
                return ResourceManager.GetString("NewAuthorizationKey_Content", resourceCulture);
            }
        }

        public static string pnlChanging_Changing_Text {
            get {
                return ResourceManager.GetString("pnlChanging_Changing_Text", resourceCulture);
            }
        }

        public static string pnlError_ChangeFailed_Text {
            get {
                return ResourceManager.GetString("pnlError_ChangeFailed_Text", resourceCulture);
            }
        }

        public static string pnlSuccess_Success_Text {
            get {
                return ResourceManager.GetString("pnlSuccess_Success_Text", resourceCulture);
            }
        }
    }
    #endregion
}
