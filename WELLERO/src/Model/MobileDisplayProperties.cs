/*
 * Models a mobile display as a grid of RowCount by ColumnCount cells of fixed size, and draws it.
 * Per-cell descriptions and attached VE properties are stored by row-major cell index.
 * CreateVisuals draws, in order, a background canvas, each cell with its optional description
 * text, and a centred header. BoundingRect and CellRectangles are recomputed from the counts on
 * every read, so after the counts change ReindexDescriptions and
 * CompactAttachedVesAndReturnThoseOutsideCellCount must remap the stored indices. Attaching a VE,
 * detaching it or editing a description also writes row, column, parent id or description bytes
 * into that VE's ROM cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.DisplayOnly;
namespace WELLERO.Model
{
    public class MobileDisplayProperties : SpecialVEProperties
    {
        public MobileDisplayProperties() : base()
        {
            // -1 matches no cell, because cell indices start at 0, so no cell is drawn as a drop
            // target until a caller sets an index.
            this.IndexOfCellMarkedForDrop = -1;
            this.CellDescriptions = new Dictionary<Int32, String>();
            this.AttachedVeProperties = new Dictionary<Int32, VEInVDProperties>();
            // Each pen uses the same colour as its brush, so rectangle outlines merge into their
            // fill.
            this.BackgroundPen = new Pen(new SolidColorBrush(Color.FromArgb(255, 250, 250, 250)), 1);
            this.BackgroundBrush = new SolidColorBrush(Color.FromArgb(255, 250, 250, 250));

            this.CellNormalPen = new Pen(new SolidColorBrush(Color.FromArgb(255, 228, 228, 228)), 1);
            this.CellNormalBrush = new SolidColorBrush(Color.FromArgb(255, 228, 228, 228));

            this.CellMarkedPen = new Pen(new SolidColorBrush(Color.FromArgb(255, 0, 255, 0)), 1);
            this.CellMarkedBrush = new SolidColorBrush(Color.FromArgb(255, 0, 255, 0));

            // The width of 80 only matters for the no-entry circle and stroke drawn on a forbidden
            // drop cell, because that case skips the cell rectangle.
            this.CellForbiddenPen = new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 0, 0)), 80);
            this.CellForbiddenBrush = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
        }

        public override IRomObject FinishCreation(IRomObject parent)
        {
            // Adds nothing to the parent and hands back the same object.
            return parent;
        }

        /// <summary>
        /// Creating visuals for mobile display
        /// </summary>
        /// <param name="scale"></param>
        /// <returns></returns>
        public override IList<DisplayOnlyVisual> CreateVisuals(double scale)
        {
            // The add order sets the list order: canvas first, then cells with their descriptions,
            // then the header last. The capacity of 64 is only an initial size.
            List<DisplayOnlyVisual> ret = new List<DisplayOnlyVisual>(64);
            CreateAndAddBackgroundCanvas(scale, ret);
            CreateAndAddCells(scale, ret);
            CreateAndAddDescriptionHeader(scale, ret);
            return ret;
        }

        public override IList<DisplayOnlyVisual> CreateVisualsWithoutTranslation(double scale)
        {
            // No untranslated visuals exist for this element, so each call returns a new empty
            // list.
            return new List<DisplayOnlyVisual>();
        }

        private void CreateAndAddBackgroundCanvas(double scale, List<DisplayOnlyVisual> ret)
        {
            // Covers the whole BoundingRect with corner radii of 50, so this visual's extent
            // follows RowCount and ColumnCount.
            PropertiesOfRectangle canvasProp = new PropertiesOfRectangle(this.BackgroundPen, this.BackgroundBrush, this.BoundingRect.Left, this.BoundingRect.Top, this.BoundingRect.Left + this.BoundingRect.Width, this.BoundingRect.Top + this.BoundingRect.Height, 50, 50, 0);
            canvasProp.Scale = scale;
            DisplayOnlyVisual visual = canvasProp.CreateVisual<DisplayOnlyVisual>();
            visual.DisplayZOrderPriority = this.DisplayZOrderPriority;
            visual.VisualRole = VisualRole.VectorElementPartVSE;
            ret.Add(visual);

        }

        /// <summary>
        /// Creating cells for elements in regards to actual row count and column count
        /// </summary>
        /// <param name="scale"></param>
        /// <param name="ret"></param>
        private void CreateAndAddCells(double scale, List<DisplayOnlyVisual> ret)
        {
            // CellRectangles yields cells row by row, so this counter equals row * ColumnCount +
            // column, the same key used by CellDescriptions and AttachedVeProperties.
            int cellIndex = 0;
            foreach (Rect cellRect in this.CellRectangles)
            {
                List<DisplayOnlyVisual> specialCellElements = null;
                Pen pen = this.CellNormalPen;
                Brush background = this.CellNormalBrush;
                if (cellIndex == this.IndexOfCellMarkedForDrop)
                {
                    if (!this.IsCellEmpty(cellIndex))
                    {
                        // This writes the property itself, so an occupied marked cell leaves
                        // AllowDrop false after drawing, not only for this pass.
                        this.AllowDrop = false;
                    }
                    if (this.AllowDrop)
                    {
                        pen = this.CellMarkedPen;
                        background = this.CellMarkedBrush;
                    }
                    else
                    {
                        pen = this.CellForbiddenPen;
                        background = this.CellForbiddenBrush;

                        specialCellElements = new List<DisplayOnlyVisual>();
                        // The circle is inset 50 from each cell edge. The stroke runs from near
                        // the top-right to near the bottom-left, about 70 further in horizontally
                        // and 100 vertically, so the two shapes form a no-entry sign.
                        PropertiesOfEllipse ell1Prop = new PropertiesOfEllipse(pen, null, cellRect.Left + 50, cellRect.Top + 50, cellRect.Right - 50, cellRect.Bottom - 50, 0);
                        PropertiesOfLine lineProp = new PropertiesOfLine(pen, new Point(cellRect.Right - 50 - 70, cellRect.Top + 50 + 100), new Point(cellRect.Left + 50 + 70, cellRect.Bottom - 50 - 100), 0);
                        ell1Prop.Scale = scale;
                        lineProp.Scale = scale;
                        DisplayOnlyVisual ell1 = ell1Prop.CreateVisual<DisplayOnlyVisual>();
                        ell1.DisplayZOrderPriority = this.DisplayZOrderPriority;
                        ell1.VisualRole = VisualRole.VectorElementPartVSE;
                        specialCellElements.Add(ell1);

                        DisplayOnlyVisual lne = lineProp.CreateVisual<DisplayOnlyVisual>();
                        lne.DisplayZOrderPriority = this.DisplayZOrderPriority;
                        lne.VisualRole = VisualRole.VectorElementPartVSE;
                        specialCellElements.Add(lne);
                    }
                }

                // A forbidden cell is drawn with only the no-entry shapes and gets no rectangle.
                // Every other cell, marked green or normal grey, gets a rectangle with corner
                // radius 25.
                if (specialCellElements == null)
                {
                    PropertiesOfRectangle cellProp = new PropertiesOfRectangle(pen, background, cellRect.Left, cellRect.Top, cellRect.Left + cellRect.Width, cellRect.Top + cellRect.Height, 25, 25, 0);
                    cellProp.Scale = scale;
                    DisplayOnlyVisual visual = cellProp.CreateVisual<DisplayOnlyVisual>();
                    visual.DisplayZOrderPriority = this.DisplayZOrderPriority;
                    visual.VisualRole = VisualRole.VectorElementPartVSE;
                    ret.Add(visual);
                }

                if (specialCellElements != null)
                {
                    foreach (DisplayOnlyVisual visual in specialCellElements)
                    {
                        ret.Add(visual);
                    }
                }

                // Description text is added after the cell's shapes, for any cell with a non-empty
                // description, whether or not a VE is attached.
                if (!String.IsNullOrEmpty(GetCellDescription(cellIndex)))
                {
                    AddCellDescription(cellRect, cellIndex, scale, ret);
                }
                ++cellIndex;
            }
        }

        public int RowCount
        {
            get
            {
                return _rowCount;
            }
            set
            {
                this._rowCount = value;
            }
        }

        public int ColumnCount
        {
            get
            {
                return _columnCount;
            }
            set
            {
                _columnCount = value;
            }
        }

        public String Description { get; set; }

        public Dictionary<Int32, VEInVDProperties> AttachedVeProperties { get; private set; }

        const Int32 VE_MAX_SIZE = 800;
        const Int32 DESCRIPTION_HEADER_SIZE = 400;
        const Int32 BORDER_SIZE = 100;
        const Int32 GAP_WIDTH = 150;
        private int _rowCount;
        private int _columnCount;

        public Int32 CellCount
        {
            get
            {
                // Zero if either count is zero.
                return RowCount * ColumnCount; ;
            }
        }

        private Dictionary<Int32, String> CellDescriptions { get; set; }

        public override Rect BoundingRect
        {
            get
            {
                // Adds 100 of border on each side, 800 per column and 150 per gap between columns.
                // For example, 2 columns give 200 + 1600 + 150 = 1950.
                Double width = 200 + MobileDisplayProperties.VE_MAX_SIZE * (Double)this.ColumnCount + ((Double)this.ColumnCount - 1) * MobileDisplayProperties.GAP_WIDTH;
                // Adds a 400-high header to the height. For example, 1 row gives 200 + 800 + 400 +
                // 0 = 1400.
                Double length = 200 + MobileDisplayProperties.VE_MAX_SIZE * (Double)this.RowCount + MobileDisplayProperties.DESCRIPTION_HEADER_SIZE + ((Double)this.RowCount - 1) * MobileDisplayProperties.GAP_WIDTH;
                
                Double posX = this.StandardROMObjectProperties.PosX;
                Double posY = this.StandardROMObjectProperties.PosY;
                return new Rect(posX, posY, width, length);
            }
        }

        public List<Rect> CellRectangles
        {
            get
            {
                Rect boundingRect = this.BoundingRect;
                List<Rect> ret = new List<Rect>();
                for (Int32 sR = 0; sR < RowCount; ++sR)
                {
                    // Rows start below the 400 header and the 100 border, one 950 step (cell plus
                    // gap) apart. Row 1 starts at Top + 1450.
                    Double top = boundingRect.Top + MobileDisplayProperties.DESCRIPTION_HEADER_SIZE + MobileDisplayProperties.BORDER_SIZE + (Double)MobileDisplayProperties.VE_MAX_SIZE * sR + sR * MobileDisplayProperties.GAP_WIDTH;
                    for (Int32 sC = 0; sC < ColumnCount; ++sC)
                    {
                        // Columns start after the 100 border, 950 apart. With 2 columns the second
                        // cell ends at Left + 1850, which leaves the 100 right border inside the
                        // 1950 width.
                        Double left = boundingRect.Left + MobileDisplayProperties.BORDER_SIZE + (Double)MobileDisplayProperties.VE_MAX_SIZE * sC + sC * MobileDisplayProperties.GAP_WIDTH;
                        ret.Add(new Rect(left, top, (Double)MobileDisplayProperties.VE_MAX_SIZE, (Double)MobileDisplayProperties.VE_MAX_SIZE));
                    }
                }
                return ret;
            }
        }
        private Pen BackgroundPen { get; set; }
        private Brush BackgroundBrush { get; set; }

        private Pen CellNormalPen { get; set; }
        private Brush CellNormalBrush { get; set; }

        private Pen CellMarkedPen { get; set; }
        private Brush CellMarkedBrush { get; set; }

        private Pen CellForbiddenPen { get; set; }
        private Brush CellForbiddenBrush { get; set; }

        public Int32 IndexOfCellMarkedForDrop { get; set; }
        public Boolean AllowDrop { get; set; }

        public void UpdateCellDescription(Int32 cellIndex, String cellDescription)
        {
            
            // Adds or replaces the entry, unlike SetCellDescription, which only replaces an entry
            // that already exists.
            this.CellDescriptions[cellIndex] = cellDescription;
            if (this.AttachedVeProperties.ContainsKey(cellIndex))
            {
                // The attached VE's description cell gets the text as UTF-16 bytes, so the stored
                // text and the VE stay in step.
                this.AttachedVeProperties[cellIndex].VE.ROMCells[VEProperties.DESCRIPTIONCELLINDEX].Value = Encoding.Unicode.GetBytes(this.GetCellDescription(cellIndex));
            }
        }

        public String GetCellDescription(Int32 cellIndex)
        {
            // A missing index reads as "", so callers test IsNullOrEmpty rather than catching a
            // missing key.
            return this.CellDescriptions.ContainsKey(cellIndex) ? this.CellDescriptions[cellIndex] : "";
        }

        public void SetCellDescription(Int32 cellIndex, String desc)
        {
            // An index that has no description yet is not added here. The attached VE is still
            // rewritten, with "" in that case.
            if (this.CellDescriptions.ContainsKey(cellIndex))
            {
                this.CellDescriptions[cellIndex] = desc;
            }
            if (AttachedVeProperties.ContainsKey(cellIndex))
            {
                this.AttachedVeProperties[cellIndex].VE.ROMCells[VEProperties.DESCRIPTIONCELLINDEX].Value = Encoding.Unicode.GetBytes(this.GetCellDescription(cellIndex));
            }
        }

        public void ReindexDescriptions(Int32 oldRowCount, Int32 oldColumnCount)
        {
            // Remaps row-major indices from the old column count to the current one, because index
            // + row * delta equals row * ColumnCount + column. For example, going from 3 columns
            // to 2, index 4 (row 1, column 1) becomes 3. Index 5 (column 2) is dropped.
            // oldColumnCount must be non-zero.
            Int32 indexDelta = this.ColumnCount - oldColumnCount;
            Dictionary<Int32, String> newIndex = new Dictionary<Int32, String>();
            foreach (var index in this.CellDescriptions.Keys)
            {
                //get cell row and cell column
                Int32 cellRow = index / oldColumnCount;
                Int32 cellColumn = index - cellRow * oldColumnCount;

                // Cells whose row or column no longer fits inside the current grid lose their
                // description.
                if (cellRow < this.RowCount && cellColumn < this.ColumnCount)
                {
                    newIndex.Add(index + cellRow * indexDelta, this.CellDescriptions[index]);
                }
            }
            // Swapping in a new dictionary avoids changing CellDescriptions while its keys are
            // being enumerated.
            this.CellDescriptions = newIndex;
        }

        public List<VEInVDProperties> CompactAttachedVesAndReturnThoseOutsideCellCount(Int32 oldRowCount, Int32 oldColumnCount)
        {
            // Uses the same index remapping as ReindexDescriptions. For example, from 3 columns to
            // 2, index 4 moves to 3.
            Int32 indexDelta = this.ColumnCount - oldColumnCount;
            Dictionary<Int32, VEInVDProperties> newIndex = new Dictionary<Int32, VEInVDProperties>();
            List<Int32> toBeRemoved = new List<Int32>();
            foreach (var index in this.AttachedVeProperties.Keys)
            {
                //get cell row and cell column
                Int32 cellRow = index / oldColumnCount;
                Int32 cellColumn = index - cellRow * oldColumnCount;

                if (cellRow < this.RowCount && cellColumn < this.ColumnCount)
                {
                    newIndex[index + cellRow * indexDelta] = this.AttachedVeProperties[index];
                    // Keys are collected here and removed after the loop, because removing from
                    // AttachedVeProperties while enumerating it throws InvalidOperationException.
                    toBeRemoved.Add(index);
                }
            }

            foreach (var rem in toBeRemoved)
            {
                this.AttachedVeProperties.Remove(rem);
            }

            // After the removals, the old dictionary holds only VEs whose cell fell outside the
            // new grid. These are handed back to the caller, and the remapped dictionary replaces
            // the old one.
            var unplacedVes = this.AttachedVeProperties.Values.ToList();
            this.AttachedVeProperties = newIndex;
            return unplacedVes;
        }
        /// <summary>
        /// Setting description for given cell
        /// </summary>
        /// <param name="cellIndex"></param>
        private void AddCellDescription(Rect cellRect, Int32 cellIndex, Double scale, List<DisplayOnlyVisual> ret)
        {
            String desc = this.GetCellDescription(cellIndex);
            // The text box spans the cell's width and sits along its bottom edge, font size 128
            // plus 20 above the cell bottom.
            PropertiesOfText cellDescProp = new PropertiesOfText(new Pen(Brushes.Yellow, 5), cellRect.Left, cellRect.Top + cellRect.Height - MobileDisplayProperties.CellDescriptionFontSize - 20, cellRect.Left + cellRect.Width, cellRect.Top + cellRect.Height, desc, MobileDisplayProperties.CellDescriptionFontSize, "Arial", FontStyles.Normal, FontWeights.Normal, FontStretches.Normal, 0)
            {
                Scale = scale
            };

            //wyśrodkowanie poziome
            Double horMiddle = (cellRect.Width - cellDescProp.FormattedTextWidth) / 2.0;
            // Centres the text in the cell. For example, a cell width of 800 and a text width of
            // 400 give a shift of 200.
            Double DX = horMiddle;
            cellDescProp.TranslateVector = new Vector(DX, 0);

            DisplayOnlyVisual ret1 = cellDescProp.CreateVisual<DisplayOnlyVisual>();
            // One above the cell's priority, so the text draws over the cell rectangle.
            ret1.DisplayZOrderPriority = this.DisplayZOrderPriority + 1;
            ret1.VisualRole = VisualRole.VectorElementPartVSE;
            ret.Add(ret1);
        }
        /// <summary>
        /// Creating header of a mobile display with description
        /// </summary>
        /// <param name="scale"></param>
        /// <param name="ret"></param>
        private void CreateAndAddDescriptionHeader(double scale, List<DisplayOnlyVisual> ret)
        {
            string desc = string.IsNullOrEmpty(this.Description) ? "" : this.Description;
            // The box starts at 0,0 and is placed only through TranslateVector below, so the
            // element's position enters just once, through DX and DY.
            PropertiesOfText headerDescProp = new PropertiesOfText(new Pen(Brushes.Yellow, 5), 0, 0, this.BoundingRect.Left + this.BoundingRect.Width, this.BoundingRect.Top + MobileDisplayProperties.DESCRIPTION_HEADER_SIZE, desc, MobileDisplayProperties.HeaderDescriptionFontSize, "Arial", FontStyles.Normal, FontWeights.Normal, FontStretches.Normal, 0)
            {
                Scale = scale
            };
            //x - wyśrodkowanie h-poziomy
            //y - 150 od góry bounding recta
            Double horMiddle = (this.BoundingRect.Width - headerDescProp.FormattedTextWidth) / 2.0;
            // Centres the header across the whole bounding width. For example, a width of 1950 and
            // a text width of 950 give PosX + 500.
            Double DX = (this.StandardROMObjectProperties.PosX + horMiddle);
            // Places the text 150 below the element's top, inside the 400-high header band.
            Double DY = (this.StandardROMObjectProperties.PosY + 150);

            headerDescProp.TranslateVector = new Vector(DX, DY);
            DisplayOnlyVisual ret1 = headerDescProp.CreateVisual<DisplayOnlyVisual>();
            ret1.DisplayZOrderPriority = this.DisplayZOrderPriority;
            ret1.VisualRole = VisualRole.VectorElementPartVSE;
            ret.Add(ret1);
        }
        /// <summary> Funkcja do kwalifikacji czy przypisałem do danej komórki jakiś wskaznik do ve </summary>
        /// <param name="cellIndex"></param>
        /// <returns></returns>
        public Boolean IsCellEmpty(Int32 cellIndex)
        {
            // A key holding null also counts as empty, as well as a missing key.
            return !this.AttachedVeProperties.ContainsKey(cellIndex) || this.AttachedVeProperties[cellIndex] == null;
        }

        private const double HeaderDescriptionFontSize = 212;
        private const double CellDescriptionFontSize = 128;

        /// <summary>
        /// Dodajemy vd do komórki
        /// </summary>
        /// <param name="cellIndex"></param>
        /// <param name="ve"></param>
        public void AttachVeToCell(Int32 cellIndex, VEInVDProperties ve)
        {
            // Writes the cell's current description, or an empty byte array when it has none, into
            // the VE as UTF-16.
            ve.VE.ROMCells[VEProperties.DESCRIPTIONCELLINDEX].Value = Encoding.Unicode.GetBytes(((!String.IsNullOrEmpty(this.GetCellDescription(cellIndex)))) ? this.GetCellDescription(cellIndex) : String.Empty);
            // Row-major decoding, for example index 4 with 3 columns gives row 1, column 1.
            // ColumnCount must be non-zero.
            Int32 cellRow = cellIndex / this.ColumnCount;
            Int32 cellColumn = cellIndex - cellRow * this.ColumnCount;
            MEMCellData mem = ve.VE.ROMCells[VEProperties.ROWCELLINDEX];
            // Convert.ToByte throws OverflowException for a row outside 0..255. The value is then
            // stored as a 2-byte Int16.
            mem.Value = BitConverter.GetBytes((Int16)Convert.ToByte(cellRow));
            mem = ve.VE.ROMCells[VEProperties.COLCELLINDEX];
            mem.Value = BitConverter.GetBytes((Int16)Convert.ToByte(cellColumn));
            // Convert.ToInt16 throws OverflowException if the display's ObjectId does not fit in
            // 16 bits.
            ve.VE.ROMCells[VEProperties.PARENTIDCELLINDEX].Value = BitConverter.GetBytes(Convert.ToInt16(this.StandardROMObjectProperties.ObjectId));
            // Replaces any VE already stored at this index without detaching it.
            this.AttachedVeProperties[cellIndex] = ve;
            // An attached VE stays fixed in its cell until DetachVeFromCell makes it movable
            // again.
            ve.IsMovable = false;
        }
        /// <summary>
        /// Usuwanie vd z mobilnego displayu
        /// </summary>
        /// <param name="ve"></param>
        public void DetachVeFromCell(VEInVDProperties ve)
        {
            // Clears the first two bytes of the parent id, the 2-byte value written by
            // AttachVeToCell. This happens even when the VE is not found in any cell.
            ve.VE.ROMCells[VEProperties.PARENTIDCELLINDEX].Value[0] = 0;
            ve.VE.ROMCells[VEProperties.PARENTIDCELLINDEX].Value[1] = 0;
            // Matches by ObjectId rather than by reference. Only the first matching cell is freed.
            var keys = this.AttachedVeProperties.Where(pair => pair.Value.StandardROMObjectProperties.ObjectId == ve.StandardROMObjectProperties.ObjectId).Select(pair => pair.Key).ToList();
            if (keys.Count > 0)
            {
                this.AttachedVeProperties[keys[0]].IsMovable = true;
                this.AttachedVeProperties.Remove(keys[0]);
            }
        }
    }
}
