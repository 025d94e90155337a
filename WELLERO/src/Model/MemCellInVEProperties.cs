/*
 * Holds the settings for one memory cell shown next to a parent element in a display view, and
 * builds the visuals that draw it. FinishCreation sets Parent, looks up MemCell by MemCellName
 * among the parent's RAM or ROM cells, and adds this object to the parent's list. CreateVisuals
 * reads Parent, Graphics and MemCell, so those must be set before drawing. It draws a dashed line
 * between the two centres, copies of the graphic's sub-element visuals moved to this position, and
 * the cell value as text cut to three lines. When text is cut, an extra "more" line is drawn and
 * its area is saved in ClickableBoundingRect.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using HConvLib;
using WELLERO.Helpers;
using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.DisplayOnly;

namespace WELLERO.Model
{
	/// <summary>Aktuellinformation eines speziellen VE</summary>
	public class MemCellInVEProperties : SpecialVEProperties
	{
		/// <summary>Text der Datenzelle ausgeschrieben</summary>
		public string FullText;
		/// <summary>Wurde der Text gekürzt?</summary>
		public bool Cutted = false;

		/// <summary>Anzeigt, ob der Mouseklick in der Zahl gemacht wurde</summary>
		public Rect ClickableBoundingRect;

        /// <summary>Konstruktor</summary>
        /// <param name="defaultFontSize">Standard Schriftgröße</param>
        /// <param name="minFontSize">Minimale Schriftgröße</param>
        /// <param name="maxFontSize">Maximale Schriftgröße</param>
        public MemCellInVEProperties(int defaultFontSize, int minFontSize, int maxFontSize)
        {
            // This constructor only stores the font range; CreateVisuals maps TextFontSize
            // linearly between MinFontSize and MaxFontSize.
            TextFontSize = defaultFontSize;
            MinFontSize = minFontSize;
            MaxFontSize = maxFontSize;
        }

        /// <summary>
        /// Used when parent and cell are already known, so FinishCreation's lookup by name is not
        /// needed.
        /// </summary>
        public MemCellInVEProperties(VEInVDProperties parent, MEMCellData memCellData, MemCellType cellType, int defaultFontSize, int minFontSize, int maxFontSize)
            : this(defaultFontSize, minFontSize, maxFontSize)
        {
            Parent = parent;
            MemCell = memCellData;
            MemCellType = cellType;

            // Records the parent's object id as this object's ParentId.
            StandardROMObjectProperties.ParentId = parent.StandardROMObjectProperties.ObjectId;
        }

        /// <summary>Konstruktor</summary>
        public MemCellInVEProperties()
        {
        }
        /// <summary>Name der zu zeigenden Datenzelle</summary>
        private string memCellName;
        /// <summary>Name der Datenzelle
        /// <para>(für IOM-Datenzellen müssen Slot-Nummer und Kanal-Nummer eingetragen sein)</para>
        /// </summary>
        public string MemCellName
        {
            get
            {
                return memCellName;
            }
            set
            {
                // Setting the name does not look up the cell again; only FinishCreation resolves
                // MemCell from the name.
                memCellName = value;
            }
        }

        /// <summary>Vervollständigt Daten der Datenzelle
        /// <para>- referenziert <see cref="VEInVDProperties"/></para>
        /// <para>- referenziert <see cref="MemCell"/></para>
        /// <para>- registrierung <see cref="VEInVDProperties.MemCellInVEPropertiesList"/></para>
        /// </summary>
        /// <param name="parent">Das Parent-Objekt (muss ein <see cref="VEInVDProperties"/>-Objekt sein)</param>
        public override IRomObject FinishCreation(IRomObject parent)
        {
            // The parent must be a VEInVDProperties, because the steps below use its VE and its
            // MemCellInVEPropertiesList.
            Parent = parent as VEInVDProperties;

            // For any MemCellType other than RAM or ROM, MemCell keeps its current value.
            switch (MemCellType)
            {
                case MemCellType.RAM:
                    MemCell = Parent.VE.GetRAMCell(MemCellName);
                    break;
                case MemCellType.ROM:
                    MemCell = Parent.VE.GetROMCell(MemCellName);
                    break;
            }

            Parent.MemCellInVEPropertiesList.Add(this);

            // Returns null; no new object is created here.
            return null;
        }

        /// <summary>Erzeugt Darstellungsinstruktionen für Zeichnung im Displayview</summary>
        /// <param name="scale">aktueller maßstab im Displayview</param>
        /// <returns>Darstellungsinstruktionen für die Zeichnung</returns>
        public override IList<DisplayOnlyVisual> CreateVisuals(double scale)
        {

            // Liste der erzeugten Visuals
            List<DisplayOnlyVisual> displayOnlyVisuals =
                new List<DisplayOnlyVisual>(64);

            // Phasenweise Bestimmung der DisplayOnlyVisuals

            //Das visual role für VE-Bilder setzen
            VisualRole visualRole = VisualRole.SpecialVE | VisualRole.ConnectionToSpecialVE;
                //Das visual role für die einzelnen Visual Elemente der Bild nach VE Kategorie setzen
                if (Parent.VE.FilterCategory == VEFilterCategory.Drivers) visualRole |= VisualRole.VectorElementDriver;
                // Each category check ORs one more flag onto SpecialVE and ConnectionToSpecialVE;
                // the line and graphic visuals get this role, while the text visuals below get
                // only SpecialVE.
                if (Parent.VE.FilterCategory == VEFilterCategory.RFUnits) visualRole |= VisualRole.VectorElementRFUnit;
                if (Parent.VE.FilterCategory == VEFilterCategory.Displays) visualRole |= VisualRole.VectorElementDisplay;

            Brush myBrush = Brushes.YellowGreen;
            if (MemCellType == MemCellType.RAM)
                myBrush = Brushes.Black;
            else if (MemCellType == MemCellType.ROM)
                myBrush = Brushes.Aquamarine;

            // Centre of the parent's fixed rectangle, e.g. Left 100 and Width 40 give x 120.
            Point startPoint = new Point(Parent.FixedBoundingRect.Left + Parent.FixedBoundingRect.Width / 2,
                Parent.FixedBoundingRect.Top + Parent.FixedBoundingRect.Height / 2);

            // Centre of this object's BoundingRect, which sits at PosX/PosY and has the size of
            // Graphics.
            Point endPoint = new Point(BoundingRect.Left + BoundingRect.Width / 2,
                BoundingRect.Top + BoundingRect.Height / 2);

            // Half-transparent dark red pen, 5 wide; in WPF dash lengths are multiples of the pen
            // thickness, so dashes are 10 long with gaps of 40.
            Pen connectionPen = new Pen(new SolidColorBrush(Color.FromArgb(128, 128, 0, 0)), 5)
            {DashStyle = new DashStyle(new double[] {2, 8}, 0)};

            PropertiesOfLine propertiesOfLine =
                new PropertiesOfLine(connectionPen, endPoint, startPoint, 0) {Scale = scale};

            // Visual erzeugen
            DisplayOnlyVisual lineVisual = propertiesOfLine.CreateVisual<DisplayOnlyVisual>();
            

            // The line uses the same z-order priority as every other visual of this object.
            lineVisual.DisplayZOrderPriority = DisplayZOrderPriority; // Eigenschaft speziell für Special-VE-Objekt
            lineVisual.VisualRole = visualRole;
            displayOnlyVisuals.Add(lineVisual);

            double moveX = BoundingRect.Left;
            double moveY = BoundingRect.Top;
            // Scale, an offset to BoundingRect's top-left corner and visibility are set on a clone
            // of each sub-element's property set, not on the set held by Graphics.
            foreach (VSEInVEProperties vsePropertiesInVE in Graphics.VectorSubElements)
            {
                foreach (PropertiesOfVisual propertiesOfVisual in vsePropertiesInVE.VSE.Properties)
                {
                    PropertiesOfVisual newPropertiesOfVisual = propertiesOfVisual.Clone();

                    newPropertiesOfVisual.Scale = scale;
                    newPropertiesOfVisual.TranslateVector = new Vector(moveX, moveY);
                    // Visibility is forced on, whatever the source set says.
                    newPropertiesOfVisual.Visible = true;

                    DisplayOnlyVisual displayOnlyVisual = newPropertiesOfVisual.CreateVisual<DisplayOnlyVisual>();
                    displayOnlyVisual.Tag = vsePropertiesInVE.Name; // Eigenschaft zur Auswertung in der Steuerung (Lasche schalten)
                    
                    displayOnlyVisual.DisplayZOrderPriority = DisplayZOrderPriority; // Eigenschaft speziell für Special-VE-Objekt
                    displayOnlyVisual.VisualRole = visualRole;
                    displayOnlyVisuals.Add(displayOnlyVisual);
                }
            }

            //LCD-Texte für die Darstellung erstellen

            if ((MemCell.CellSize == MEMCellSize.Byte) || (MemCell.CellSize == MEMCellSize.Word)
                || (MemCell.CellSize == MEMCellSize.DWord))
            {
                // Byte, Word and DWord cells are formatted as numbers, InputOutput cells as
                // "SubType: value", and all other sizes as ASCII characters.
                FullText = MemValueFormatter.MemCellValueToStringIgnoreType(MemCell.Value);
            }
            else if (MemCell.CellSize == MEMCellSize.InputOutput)
            {
                FullText = string.Format("{0}: {1}", MemCell.SubType, MemValueFormatter.ModbusMemCellValueToString(MemCell));
            }
            else
            {
                FullText = MemCellHelper.GetAsciiCharacters(MemCell.Value);
            }

            // A null TextBeforeValue or TextAfterValue joins as an empty string; FullText then
            // keeps the whole uncut text, including prefix and suffix.
            string valueText = TextBeforeValue + FullText + TextAfterValue;
            FullText = valueText;

            // Line count is the number of '\n' characters plus one, e.g. "a\nb" gives 2.
            int textLines = valueText.Count(p => p == '\n') + 1;
            int widestLineCharsNr = valueText.Length;

            if (textLines > 1)
            {
                string[] lines = valueText.Split('\n');
                widestLineCharsNr = lines.Max(p => p.Length);
            }

            // Maps TextFontSize into 64..256; the cast makes the division fractional. Example: min
            // 8, max 24, size 16 gives 8/16*192+64 = 160.
            double dynamicFontSize = (double) (TextFontSize - MinFontSize)/(MaxFontSize - MinFontSize)*192 + 64;
            Typeface typeface = new Typeface("Arial");

            // The size of a single "A" is used as the estimate of each character's width and each
            // line's height for wrapping and layout.
            FormattedText ft =
                new FormattedText("A", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    typeface, dynamicFontSize, Brushes.Black);

            var textHeight = ft.Height;
            var textWidth = ft.Width;

            var maxLines = 3;
            // 1600 units of line width divided by the character width, e.g. a width of 100 gives
            // 16 characters per line.
            var charsPerLine = (800 * 2.0) / textWidth;
            var totalChars = widestLineCharsNr * textWidth;
            // Only single-line text wider than 1600 is wrapped; text with its own breaks is left
            // as it is and only cut below. Example: 40 characters × 100 = 4000 > 1600, so it
            // splits every 16 characters.
            if (totalChars > 800 * 2 && textLines == 1)
            {
                valueText = SplitTolines(valueText, (int)charsPerLine);
                textLines = valueText.Count(p => p == '\n') + 1;
            }

            Cutted = false;
            if (textLines > maxLines)
            {
                valueText = string.Join("\n", valueText.Split('\n').Select((value, index) => new { value, index }).Where(p => p.index < maxLines).Select(p => p.value));
                Cutted = true;
            }
                
                

            // The values 0, 150, 1600 and 150 plus 3.1 text heights match the 1600-unit width used
            // for wrapping and the three-line limit; the translation moves the text to PosX/PosY.
            PropertiesOfText propertiesOfText = new PropertiesOfText(new Pen(Brushes.Yellow, 5), 0, 150, 1600,
                150 + (int)(3.1 * textHeight),
                valueText,
                dynamicFontSize, "Arial", FontStyles.Normal, FontWeights.Normal, FontStretches.Normal, 0)
            {
                Scale = scale,
                TranslateVector = new Vector(StandardROMObjectProperties.PosX, StandardROMObjectProperties.PosY)
            };

            // Text visuals get only the SpecialVE role, without the connection or category flags.
            DisplayOnlyVisual displayOnlyVisual0 = propertiesOfText.CreateVisual<DisplayOnlyVisual>();
            displayOnlyVisual0.DisplayZOrderPriority = DisplayZOrderPriority;
            displayOnlyVisual0.VisualRole = VisualRole.SpecialVE;
            displayOnlyVisuals.Add(displayOnlyVisual0);

            // Cutted is set again on every call, so it follows the current value.
            if (Cutted)
            {
                // An italic text with the resource string More is placed just under the three
                // lines, from 3.15 to 4.5 text heights below 150.
                PropertiesOfText propertiesOfText2 = new PropertiesOfText(new Pen(Brushes.Yellow, 5), 0,
                    150 + (3.15 * textHeight),
                    1600,
                    150 + (int)(4.5 * textHeight),
                    WELLERO_Res.More,
                    dynamicFontSize, "Arial", FontStyles.Italic, FontWeights.Normal, FontStretches.Normal, 0)
                {
                    Scale = scale,
                    TranslateVector = new Vector(StandardROMObjectProperties.PosX, StandardROMObjectProperties.PosY)
                };

                DisplayOnlyVisual displayOnlyVisual = propertiesOfText2.CreateVisual<DisplayOnlyVisual>();
                displayOnlyVisual.DisplayZOrderPriority = DisplayZOrderPriority;
                displayOnlyVisual.VisualRole = VisualRole.SpecialVE;
                displayOnlyVisuals.Add(displayOnlyVisual);

                // The hit area is the "more" text's bounds, grown by 1/scale on each side (at
                // scale 0.5, by 2), then moved by PosX/PosY. When the text is not cut,
                // ClickableBoundingRect keeps its earlier value.
                Rect bounding = displayOnlyVisual.BoundingRect;
                bounding.Inflate(new Size(1/scale, 1/scale));
                bounding.Offset(new Vector(StandardROMObjectProperties.PosX, StandardROMObjectProperties.PosY));
                ClickableBoundingRect = bounding;
            }


            return displayOnlyVisuals;
        }

        /// <summary>
        /// Example: "abcdefg" with 3 inserts at 3 and then at 7, giving "abc\ndef\ng"; the loop
        /// then stops because 9 is not less than 9 - 2.
        /// </summary>
        private string SplitTolines(string txt, int charsPerLine)
        {
            // Inserts a break after every charsPerLine characters of the original text; the
            // positions allow for the breaks already inserted, so every full line holds
            // charsPerLine characters. A charsPerLine of zero would throw.
            for (int i = 1; i * charsPerLine < txt.Length - (i - 1); i++)
                txt = txt.Insert(i * charsPerLine + (i - 1), "\n");

            return txt;
        }

        /// <summary>Erzeugt Darstellungsinstruktionen für Zeichnung im Displayview ohne öblich translate</summary>
        /// <param name="scale">aktueller maßstab im Displayview</param>
        /// <returns>Darstellungsinstruktionen für die Zeichnung</returns>
        public override IList<DisplayOnlyVisual> CreateVisualsWithoutTranslation(double scale)
        {
            // Always returns an empty list, so nothing is drawn in this mode.
            return new List<DisplayOnlyVisual>();
        }

        public VEProperties Graphics { get; set; }
        public MEMCellData MemCell { get; set; }
        public MemCellType MemCellType { get; set; }
        public override Rect BoundingRect
        {
            get
            {
                // The size comes from Graphics and the position from PosX/PosY, e.g. PosX 10, PosY
                // 20 and graphics 50×30 give Rect(10, 20, 50, 30); Graphics must be set.
                var width = Graphics.BoundingRect.Width;
                var height = Graphics.BoundingRect.Height;
                double x = StandardROMObjectProperties.PosX;
                double y = StandardROMObjectProperties.PosY;
                return new Rect(x, y, width, height);
            }
        }
        /// <summary>
        /// Text davor
        /// </summary>
        public string TextBeforeValue { get; set; }
        /// <summary>
        /// Text danach
        /// </summary>
        public string TextAfterValue { get; set; }
        /// <summary>
        /// Bounds of the linear font mapping in CreateVisuals; the mapping divides by MaxFontSize
        /// minus MinFontSize.
        /// </summary>
        public int TextFontSize { get; set; }
        public int MinFontSize { get; set; }
        public int MaxFontSize { get; set; }
	}
}
