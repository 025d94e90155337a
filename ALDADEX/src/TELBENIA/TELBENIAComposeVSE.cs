/*
 * Keeps a display-only vector sub-element that can be marked as selected. Selecting it overlays
 * two dashed rectangles drawn just outside its bounding box, and deselecting removes them. A
 * separate flag records whether the overlay is currently attached, so setting the same state twice
 * never adds or removes the rectangles twice. It can also produce a serialization helper that
 * captures its identifying fields.
 */
using System.Windows;
using System.Windows.Media;
using HEL;
using Utils.IO;
using WELLERO.Visuals;
using WELLERO.Visuals.DisplayOnly;
using WELLERO.VectorSubElements;

namespace ALDADEX.TELBENIA
{
    public class TELBENIAComposeVSE : DisplayOnlyVectorSubElement
    {
        private bool fIsSelected;
        /// <summary>
        /// True while iDOR and iDOR2 are children of this element; checked before adding or
        /// removing them.
        /// </summary>
        private bool iSelectedShapePresent;
        DisplayOnlyRectangle iDOR;
        DisplayOnlyRectangle iDOR2;
        /// <summary>
        /// Scale given to both overlay rectangles through their Properties.
        /// </summary>
        private const double iScale = 0.5;

        /// <summary>
        /// Ctor..
        /// </summary>
        public TELBENIAComposeVSE(Visual parent) : base(parent) { }

        public bool IsSelected
        {
            get
            { return fIsSelected; }

            set
            {
                fIsSelected = value;

                if (value)
                {
                    if (!iSelectedShapePresent)
                        AddSelectedShape();
                    iSelectedShapePresent = true;
                }
                else
                {
                    if (iSelectedShapePresent)
                        RemoveSelectedShape();

                    iSelectedShapePresent = false;
                }

                // Runs on every assignment, even when the value does not change.
                Refresh(value);
            }
        }
        private void AddSelectedShape()
        {
            Pen p = new Pen(Brushes.Black, 3);
            DashStyle ds = new DashStyle();
            ds.Dashes.Add(4);
            p.DashStyle = ds;

            Rect currentBR = BoundingRect;
            // Inflate grows each side by 2, so a rectangle from (0,0) to (10,10) becomes (-2,-2)
            // to (12,12). The bounds are read once here, so the overlay does not follow later
            // changes to BoundingRect.
            currentBR.Inflate(2, 2);
            iDOR = new DisplayOnlyRectangle(p,
                null,
                currentBR.Left,
                currentBR.Top,
                currentBR.Right,
                currentBR.Bottom,
                0.0, 0.0);
            iDOR.Properties.Scale = iScale;
            Add(iDOR);

            p = new Pen(Brushes.Gold, 3);
            ds = new DashStyle();
            ds.Dashes.Add(4);
            // Shifting the gold pattern by the dash length moves its dashes into the gaps of the
            // black rectangle, which sits at the same position.
            ds.Offset = 4;
            p.DashStyle = ds;

            iDOR2 = new DisplayOnlyRectangle(p,
                null,
                currentBR.Left,
                currentBR.Top,
                currentBR.Right,
                currentBR.Bottom,
                0.0, 0.0);
            iDOR2.Properties.Scale = iScale;
            Add(iDOR2);
        }

        private void RemoveSelectedShape()
        {
            // Relies on AddSelectedShape having run, which the IsSelected setter guarantees
            // through iSelectedShapePresent.
            Remove(iDOR);
            Remove(iDOR2);
        }

        /// <summary>
        ///     XML ,       <see cref="TELBENIAComposeVSE"/>.
        /// </summary>
        /// <returns>      TELBENIAComposeVSE</returns>
        public TELBENIA_VSESerializationHelper CreateSerializationHelper()
        {
            return new TELBENIA_VSESerializationHelper(this);
        }
    }
}
