using System;
using System.Globalization;
using System.Xml.Serialization;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;

using WELLERO.Visuals.DisplayOnly;
using WELLERO.Visuals.Editable;

namespace WELLERO.PropertiesOfVisuals
{
    /// <summary>
    /// Properties of a text written from the top left corner of its box and wrapped at the box
    /// width, held in shape coordinates before any transform. The text takes the colour of the
    /// pen; the brush is kept but not drawn.
    /// </summary>
    [Serializable]
    public class PropertiesOfText : PropertiesOfRectangleBase
    {
        private String fText;
        private Double fTextFontSize;
        private String fTextFontFamilyName;
        private FontStyle fTextFontStyle;
        private FontWeight fTextFontWeight;
        private FontStretch fTextFontStretch;

        #region Serialization
        protected PropertiesOfText(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key names must match those written in GetObjectData; the font style, weight and
            // stretch are stored by name.
            Text = info.GetString("Text");
            TextFontSize = info.GetDouble("TextFontSize");
            TextFontFamilyName = info.GetString("TextFontFamilyName");
            TextFontStyleName = info.GetString("TextFontStyle");
            TextFontWeightName = info.GetString("TextFontWeight");
            TextFontStretchName = info.GetString("TextFontStretch");
        }
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Text", Text);
            info.AddValue("TextFontSize", TextFontSize);
            info.AddValue("TextFontFamilyName", TextFontFamilyName);
            info.AddValue("TextFontStyle", TextFontStyleName);
            info.AddValue("TextFontWeight", TextFontWeightName);
            info.AddValue("TextFontStretch", TextFontStretchName);
        }
        #endregion

        public PropertiesOfText()
            : base()
        {
        }
        public PropertiesOfText(Pen pen,
                                Double left, Double top, Double right, Double bottom,
                                String text, Double textFontSize, String textFontFamilyName,
                                FontStyle textFontStyle, FontWeight textFontWeight, FontStretch textFontStretch)
            : this(pen, left, top, right, bottom,
                   text, textFontSize, textFontFamilyName, textFontStyle, textFontWeight, textFontStretch, 0)
        {
        }
        public PropertiesOfText(Pen pen,
                                Double left, Double top, Double right, Double bottom,
                                String text, Double textFontSize, String textFontFamilyName,
                                FontStyle textFontStyle, FontWeight textFontWeight, FontStretch textFontStretch, int id)
            : base(pen, null,
                   left, top, right, bottom, null, null, true, id)
        {
            Text = text;
            TextFontSize = textFontSize;
            TextFontFamilyName = textFontFamilyName;
            TextFontStyle = textFontStyle;
            TextFontWeight = textFontWeight;
            TextFontStretch = textFontStretch;
        }
        public override T CreateVisual<T>()
        {
            // The display-only type is checked first; a T that could take either type receives a
            // DisplayOnlyText.
            if (typeof(T).IsAssignableFrom(typeof(DisplayOnlyText)))
            {
                var result = new DisplayOnlyText(Pen, Left, Top, Right, Bottom,
                                                 Text, TextFontSize, TextFontFamilyName, TextFontStyle, TextFontWeight, TextFontStretch);
                result.Properties.Brush = Brush;
                return CompleteVisual(result) as T;
            }
            else if (typeof(T).IsAssignableFrom(typeof(EditableText)))
            {
                var result = new EditableText(Pen, Left, Top, Right, Bottom,
                                              Text, TextFontSize, TextFontFamilyName, TextFontStyle, TextFontWeight, TextFontStretch);
                result.Properties.Brush = Brush;
                return CompleteVisual(result) as T;
            }
            else
            {
                string errMsg = "PropertiesOfText.Create<T> invalid type argument passed. Type " + typeof(T) + " is not correct.";
                throw new Exception(errMsg);
            }
        }
        public override PropertiesOfVisual Clone()
        {
            return CloneAsPropertiesOfText();
        }
        public PropertiesOfText CloneAsPropertiesOfText()
        {
            // Pen and brush are cloned; a null pen throws here, while the brush may be null.
            var result = new PropertiesOfText(Pen.CloneCurrentValue(), Left, Top, Right, Bottom,
                                              Text, TextFontSize, TextFontFamilyName, TextFontStyle, TextFontWeight, TextFontStretch, ID);
            result.Brush = Brush?.CloneCurrentValue();
            return CompleteClone(result);
        }
        /// <summary>
        /// Width of the laid out text at TextFontSize, without any transform; it is at most the
        /// box width. Example: a box 1000000 wide measures the text on one line.
        /// </summary>
        [XmlIgnore]
        public Double FormattedTextWidth
        {
            get
            {
                return CreateFormattedText(TextFontSize, Rectangle.Width).Width;
            }
        }
        /// <summary>
        /// The font size grows with scale, so size 100 at Scale 0.5 is drawn at 50.
        /// </summary>
        [XmlIgnore]
        public Double ActualTextFontSize
        {
            get
            {
                return IsScaleSet ? TextFontSize * Scale : TextFontSize;
            }
        }
        public String Text
        {
            get
            {
                return fText;
            }
            set
            {
                SetTextProperty(ref fText, value, "Text");
            }
        }
        public Double TextFontSize
        {
            get
            {
                return fTextFontSize;
            }
            set
            {
                SetTextProperty(ref fTextFontSize, value, "TextFontSize");
            }
        }
        public String TextFontFamilyName
        {
            get
            {
                return fTextFontFamilyName;
            }
            set
            {
                SetTextProperty(ref fTextFontFamilyName, value, "TextFontFamilyName");
            }
        }
        [XmlIgnore]
        public FontStyle TextFontStyle
        {
            get
            {
                return fTextFontStyle;
            }
            set
            {
                SetTextProperty(ref fTextFontStyle, value, "TextFontStyle");
            }
        }
        [XmlIgnore]
        public FontWeight TextFontWeight
        {
            get
            {
                return fTextFontWeight;
            }
            set
            {
                SetTextProperty(ref fTextFontWeight, value, "TextFontWeight");
            }
        }
        [XmlIgnore]
        public FontStretch TextFontStretch
        {
            get
            {
                return fTextFontStretch;
            }
            set
            {
                SetTextProperty(ref fTextFontStretch, value, "TextFontStretch");
            }
        }
        /// <summary>
        /// TextFontStyle by name ("Normal", "Italic", "Oblique"). XmlSerializer writes the three
        /// names in place of the font structs, which it cannot write.
        /// </summary>
        public String TextFontStyleName
        {
            get
            {
                return new FontStyleConverter().ConvertToInvariantString(TextFontStyle);
            }
            set
            {
                TextFontStyle = (FontStyle)new FontStyleConverter().ConvertFromInvariantString(value);
            }
        }
        /// <summary>
        /// TextFontWeight by name, e.g. "Bold", for XmlSerializer.
        /// </summary>
        public String TextFontWeightName
        {
            get
            {
                return new FontWeightConverter().ConvertToInvariantString(TextFontWeight);
            }
            set
            {
                TextFontWeight = (FontWeight)new FontWeightConverter().ConvertFromInvariantString(value);
            }
        }
        /// <summary>
        /// TextFontStretch by name, e.g. "Condensed", for XmlSerializer.
        /// </summary>
        public String TextFontStretchName
        {
            get
            {
                return new FontStretchConverter().ConvertToInvariantString(TextFontStretch);
            }
            set
            {
                TextFontStretch = (FontStretch)new FontStretchConverter().ConvertFromInvariantString(value);
            }
        }
        #region Internal methods
        /// <summary>
        /// Refuses the change when frozen; otherwise stores a different value and raises
        /// PropertyChanged, so a visual showing the text redraws.
        /// </summary>
        private void SetTextProperty<TValue>(ref TValue field, TValue value, String propertyName)
        {
            if (Freezed) ThrowPropertiesFreezedException("Text." + propertyName);
            if (!Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }
        /// <summary>
        /// The text laid out left to right in the pen's colour, wrapped at maxTextWidth when that
        /// is greater than zero.
        /// </summary>
        internal FormattedText CreateFormattedText(Double fontSize, Double maxTextWidth)
        {
            var typeface = new Typeface(new FontFamily(TextFontFamilyName), TextFontStyle, TextFontWeight, TextFontStretch);
            var result = new FormattedText(Text ?? String.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                           typeface, fontSize, Pen?.Brush);
            if (maxTextWidth > 0) result.MaxTextWidth = maxTextWidth;
            return result;
        }
        #endregion
    }
}
