/*
 * Computes and draws the link between two named sub-elements that belong to two elements, both
 * looked up by id through a correlations manager. When both elements share a floor,
 * CreateHelperPoint places a point just outside each element. CreateRoutes may add a detour point,
 * CalculateConnectionPoints adds one or two corner points, and CreateVisuals draws the resulting
 * orthogonal polyline with chamfered corners. That polyline is kept in MemPointsPosition and
 * reused until either endpoint centre moves more than 15 units from the remembered centres. When
 * the floors differ, each end instead gets a short diagonal stub and an icon. Optional description
 * text goes either near the cursor or over the widest stored segment.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WELLERO.Model;
using WELLERO.Visuals;
using WELLERO.Visuals.DisplayOnly;
using WELLERO.VectorSubElements;
using Utils.Extensions;
using VelviBex.Extensions;
using WELLERO.PropertiesOfVisuals;
using System.Linq;

namespace VelviBex.Model
{
    /// <summary>
    /// One connection between a sub-element of a source element and a sub-element of a target
    /// element. It holds the last computed route and the visuals produced from it, so it is built
    /// on each redraw and also carries state between redraws.
    /// </summary>
    public class MemCellsConnection : IVisualRepresentation
    {
        /// <summary>
        /// Used to resolve SourceId and TargetId into elements and their floors, to reach the
        /// connection descriptors in GetTarget, and to read IsOnRemote when deciding whether to
        /// show the permanent description.
        /// </summary>
        private readonly CorrelationsManager iCorrelations;

        /// <summary>
        /// Ends by running CreateVisuals, so both element ids must already resolve through the
        /// correlations manager. It also throws when either named sub-element is not found. This
        /// overload stores the two Guids and leaves IsRichConnection false.
        /// </summary>
        public MemCellsConnection(int id, CorrelationsManager corManager, int sourceId, int targetId, int sourceMemCellId,
            int targetMemCellId, string sourceVSEName, string targetVSEName, Color lineColor, double brushSize, string lineDescription, bool descriptionAlwaysVisible,
                List<Point> linePoints, bool shapeChanged, Guid srcGuid, Guid destGuid)
        {
            DisplayZOrderPriority = Utils.Consts.MemCellsConnectionDisplayZOrderPriority;
            VisualRepresentationId = id;
            this.iCorrelations = corManager;

            Visible = true;

            VisibleLineDescription = false;
            DescriptionAlwaysVisible = descriptionAlwaysVisible;
            TemporaryPositionOfTheCursor = new Point(0, 0);

            SourceId = sourceId;
            TargetId = targetId;

            SourceMemCellId = sourceMemCellId;
            TargetMemCellId = targetMemCellId;

            SourceVSEName = sourceVSEName;
            TargetVSEName = targetVSEName;

            LineColor = lineColor;
            BrushSize = brushSize;
            LineDescription = lineDescription;

            // The caller's list is stored by reference, not copied. A later route rebuild in
            // CreateVisuals clears and refills that same list object. Clearing VEMoved here means
            // the passed route is kept unless the endpoint drift test in CreateVisuals overrides
            // it.
            if (linePoints != null)
            {
                MemPointsPosition = linePoints;
                VEMoved = false;
            }
            else
            {
                // With no stored points, VEMoved keeps its initial value of true, so the first
                // CreateVisuals call builds a fresh route.
                MemPointsPosition = new List<Point>();
            }

            SrcGuid = srcGuid;
            DestGuid = destGuid;
            // Seeds the remembered endpoint centres from the first and last stored points; this
            // needs a non-empty list, or indexing throws. When shapeChanged is false, both stay at
            // (0,0). The drift test then fires unless both centres lie within 15 units of the
            // origin, so the stored points get replaced.
            if (shapeChanged)
            {
                MemPositionOfSourcePoint = MemPointsPosition[0];
                MemPositionOfTargetPoint = MemPointsPosition[MemPointsPosition.Count - 1];
            }

            UpdateData();
        }


        /// <summary>
        /// Same as the other constructor, except that it sets IsRichConnection from its argument
        /// and does not assign SrcGuid or DestGuid.
        /// </summary>
        public MemCellsConnection(int id, CorrelationsManager corManager, int sourceId, int targetId, int sourceMemCellId,
            int targetMemCellId, string sourceVSEName, string targetVSEName, Color lineColor, double brushSize, string lineDescription, bool descriptionAlwaysVisible,
                List<Point> linePoints, bool shapeChanged, bool isRichConnection)
        {
            DisplayZOrderPriority = Utils.Consts.MemCellsConnectionDisplayZOrderPriority;
            VisualRepresentationId = id;
            this.iCorrelations = corManager;

            Visible = true;

            VisibleLineDescription = false;
            DescriptionAlwaysVisible = descriptionAlwaysVisible;
            TemporaryPositionOfTheCursor = new Point(0, 0);

            SourceId = sourceId;
            TargetId = targetId;

            SourceMemCellId = sourceMemCellId;
            TargetMemCellId = targetMemCellId;

            SourceVSEName = sourceVSEName;
            TargetVSEName = targetVSEName;

            LineColor = lineColor;
            BrushSize = brushSize;
            LineDescription = lineDescription;
            IsRichConnection = isRichConnection;

            if (linePoints != null)
            {
                MemPointsPosition = linePoints;
                VEMoved = false;
            }
            else
            {
                MemPointsPosition = new List<Point>();
            }

            if (shapeChanged)
            {
                MemPositionOfSourcePoint = MemPointsPosition[0];
                MemPositionOfTargetPoint = MemPointsPosition[MemPointsPosition.Count - 1];
            }

            UpdateData();
        }

        /// <summary>
        /// Calls CreateVisuals for its side effects only: floor ids, PointsConnection,
        /// MemPointsPosition, the remembered centres and the step icon rectangles. The returned
        /// visuals are discarded.
        /// </summary>
        private void UpdateData()
        {
            CreateVisuals(1d);
        }

        #region IVisualRepresentation Members

        public Guid DestGuid { get; set; }

        public Guid SrcGuid { get; set; }

        public int VisualRepresentationId { get; private set; }
        public bool Visible { get; set; }
        public VisualRepresentationState VisualRepresentationState { get; set; }

        public bool active { get; set; }

        public int DisplayZOrderPriority { get; set; }

        public bool VisibleLineDescription { get; set; }
        public bool DescriptionAlwaysVisible { get; set; }

        /// <summary>
        /// Used only by the cursor-following description: each line number past the first moves
        /// that text up by 100 units.
        /// </summary>
        public int NumberOfTheDisplayDescriptionLine { get; set; }

        /// <summary>
        /// Anchor for the description shown while VisibleLineDescription is set.
        /// </summary>
        public Point TemporaryPositionOfTheCursor { get; set; }

        public void ResetRepresentationState()
        {
            VisualRepresentationState = VisualRepresentationState.None;
        }

        /// <summary>
        /// Tests whether the line leaving helperBeginPoint in direction turn would have to double
        /// back past helperEndPoint. If so, it returns a list with one detour point beside the
        /// source box and updates turn to the new exit side. It returns an empty list when the
        /// detour is reverted, and null when no backward case applies. The out value holds a
        /// coordinate, not a distance: first a point beyond the starting side, then the box edge of
        /// the new side.
        /// </summary>
        private List<Point> CreateRoutes(Pen pn, Point helperBeginPoint, Point helperEndPoint, Rect srcBoundingBox, Rect destBoundingBox, ref Turn turn, out double length)
        {
            const double l = 30;
            const double k = 2;
            List<Point> ret = null;
            length = 0;

            Turn srcSideToConnect = turn;

            double srcBrX = srcBoundingBox.GetCenterPoint().X;
            double srcBrY = srcBoundingBox.GetCenterPoint().Y;
            double destBrX = destBoundingBox.GetCenterPoint().X;
            double destBrY = destBoundingBox.GetCenterPoint().Y;

            double destBrWidth = destBoundingBox.Width;
            double destBrHeight = destBoundingBox.Height;
            double srcBrWidth = srcBoundingBox.Width;
            double srcBrHeight = srcBoundingBox.Height;

            double beginX = helperBeginPoint.X;
            double beginY = helperBeginPoint.Y;
            double endX = helperEndPoint.X;
            double endY = helperEndPoint.Y;

            // Example for the right side: centre X 100 and height 40 give 100 + 30 + 40 / 2 / 2 =
            // 140. The top and bottom cases use the box width in the same formula.
            if (turn == Turn.right)
            {
                length = srcBrX + l + srcBrHeight / k / 2;
            }
            else if (turn == Turn.left)
            {
                length = srcBrX - l - srcBrHeight / k / 2;
            }
            else if (turn == Turn.top)
            {
                length = srcBrY - l - srcBrWidth / k / 2;
            }
            else
            {
                length = srcBrY + l + srcBrWidth / k / 2;
            }

            // Horizontal backward case: the helper exits left while the end lies to its right, or
            // exits right while the end lies to its left. The start is moved above or below the
            // source box instead.
            if ((turn == Turn.left && beginX < endX) || (turn == Turn.right && beginX > endX))
            {
                //begin point
                ret = new List<Point>();
                var ogBeginX = beginX;
                var ogBeginY = beginY;
                // When the end's Y falls inside the source box's vertical band, or the begin's Y
                // falls inside the destination box's band, the detour side follows which side of
                // the source centre the helper is on. Otherwise it follows whether the end lies
                // below or above the begin.
                if ((srcBrY - srcBrHeight / 2 < endY && endY < srcBrY + srcBrHeight / 2) ||
                    (destBrY - destBrHeight / 2 < beginY && beginY < destBrY + destBrHeight / 2))
                {
                    if (beginY - srcBrY > 0)
                    {
                        // Example: centre Y 100, height 40, beginY 100 gives 100 + 20 + (0 + 20) /
                        // 2 = 130. That is 10 units below the box bottom at 120, and in WPF larger
                        // Y is lower.
                        beginY = srcBrY + srcBrHeight / 2 + (beginY - srcBrY + srcBrHeight / 2) / k;
                        turn = Turn.bottom;
                        length = srcBoundingBox.Bottom;
                    }
                    else
                    {
                        // With the same numbers this gives 100 - 20 - (0 + 20) / 2 = 70, which is
                        // 10 units above the box top at 80.
                        beginY = srcBrY - srcBrHeight / 2 - (beginY - srcBrY + srcBrHeight / 2) / k;
                        turn = Turn.top;
                        length = srcBoundingBox.Top;
                    }
                    // The detour is undone when the end sits horizontally between the source box's
                    // far edge and the begin point and also vertically between the box edge and
                    // the new beginY. It is also undone when the original begin Y lies inside the
                    // destination box's band. Then the original Y and original side are restored.
                    switch (srcSideToConnect)
                    {
                        case Turn.right:
                            if (endX > srcBrX - srcBrWidth / 2 && endX < beginX)
                            {
                                if (turn == Turn.bottom)
                                {
                                    if ((endY > srcBrY - srcBrHeight / 2 && endY < beginY) ||
                                        (ogBeginY > destBrY - destBrHeight / 2 && ogBeginY < destBrY + destBrHeight / 2))
                                    {
                                        beginY = ogBeginY;
                                        turn = srcSideToConnect;
                                    }
                                }
                                else
                                {
                                    if ((endY < srcBrY + srcBrHeight / 2 && endY > beginY) ||
                                        (ogBeginY > destBrY - destBrHeight / 2 && ogBeginY < destBrY + destBrHeight / 2))
                                    {
                                        beginY = ogBeginY;
                                        turn = srcSideToConnect;
                                    }
                                }
                            }
                            break;
                        case Turn.left:
                            if (endX < srcBrX + srcBrWidth / 2 && endX > beginX)
                            {
                                if (turn == Turn.bottom)
                                {
                                    if ((endY > srcBrY - srcBrHeight / 2 && endY < beginY) ||
                                        (ogBeginY > destBrY - destBrHeight / 2 && ogBeginY < destBrY + destBrHeight / 2))
                                    {
                                        beginY = ogBeginY;
                                        turn = srcSideToConnect;
                                    }
                                }
                                else
                                {
                                    if ((endY < srcBrY + srcBrHeight / 2 && endY > beginY) ||
                                        (ogBeginY > destBrY - destBrHeight / 2 && ogBeginY < destBrY + destBrHeight / 2))
                                    {
                                        beginY = ogBeginY;
                                        turn = srcSideToConnect;
                                    }
                                }
                            }
                            break;
                    }
                }
                else if (beginY < endY)
                {
                    beginY = srcBrY + srcBrHeight / 2 + (beginY - srcBrY + srcBrHeight / 2) / k;
                    turn = Turn.bottom;
                    length = srcBoundingBox.Bottom;
                }
                else
                {
                    beginY = srcBrY - srcBrHeight / 2 - (beginY - srcBrY + srcBrHeight / 2) / k;
                    turn = Turn.top;
                    length = srcBoundingBox.Top;
                }
                // Only X or only Y changes in each branch, so when the switch restores the
                // original value, nothing is added and the result is an empty list rather than
                // null.
                if (ogBeginX != beginX || ogBeginY != beginY)
                    ret.Add(new Point(beginX, beginY));
            }
            else if ((turn == Turn.top && beginY < endY) || (turn == Turn.bottom && beginY > endY))
            {
                ret = ret ?? new List<Point>();
                //begin point
                var ogBeginX = beginX;
                var ogBeginY = beginY;
                if ((srcBrX - srcBrWidth / 2 < endX && endX < srcBrX + srcBrWidth / 2) ||
                    (destBrX - destBrWidth / 2 < beginX && beginX < destBrX + destBrWidth / 2))
                {
                    if (beginX - srcBrX > 0)
                    {
                        beginX = srcBrX + srcBrWidth / 2 + (beginX - srcBrX + srcBrWidth / 2) / k;
                        turn = Turn.right;
                        length = srcBoundingBox.Right;
                    }
                    else
                    {
                        beginX = srcBrX - srcBrWidth / 2 - (beginX - srcBrX + srcBrWidth / 2) / k;
                        turn = Turn.left;
                        length = srcBoundingBox.Left;
                    }
                    switch (srcSideToConnect)
                    {
                        case Turn.bottom:
                            if (endY > srcBrY - srcBrHeight / 2 && endY < beginY)
                            {
                                if (turn == Turn.right)
                                {
                                    if ((endX > srcBrX - srcBrWidth / 2 && endX < beginX) ||
                                        (ogBeginX > destBrX - destBrWidth / 2 && ogBeginX < destBrX + destBrWidth / 2))
                                    {
                                        beginX = ogBeginX;
                                        turn = srcSideToConnect;
                                    }
                                }
                                else
                                {
                                    if ((endX < srcBrX + srcBrWidth / 2 && endX > beginX) ||
                                        (ogBeginX > destBrX - destBrWidth / 2 && ogBeginX < destBrX + destBrWidth / 2))
                                    {
                                        beginX = ogBeginX;
                                        turn = srcSideToConnect;
                                    }
                                }
                            }
                            break;
                        case Turn.top:
                            if (endY < srcBrY + srcBrHeight / 2 && endY > beginY)
                            {
                                if (turn == Turn.right)
                                {
                                    if ((endX > beginX - srcBrWidth / 2 && endX < beginX) ||
                                        (ogBeginX > destBrX - destBrWidth / 2 && ogBeginX < destBrX + destBrWidth / 2))
                                    {
                                        beginX = ogBeginX;
                                        turn = srcSideToConnect;
                                    }
                                }
                                else
                                {
                                    if ((endX < srcBrX + srcBrWidth / 2 && endX > beginX) ||
                                        (ogBeginX > destBrX - destBrWidth / 2 && ogBeginX < destBrX + destBrWidth / 2))
                                    {
                                        beginX = ogBeginX;
                                        turn = srcSideToConnect;
                                    }
                                }
                            }
                            break;
                    }
                }
                else if (beginX < endX)
                {
                    beginX = srcBrX + srcBrWidth / 2 + (beginX - srcBrX + srcBrWidth / 2) / k;
                    turn = Turn.right;
                    length = srcBoundingBox.Right;
                }
                else
                {
                    beginX = srcBrX - srcBrWidth / 2 - (beginX - srcBrX + srcBrWidth / 2) / k;
                    turn = Turn.left;
                    length = srcBoundingBox.Left;
                }
                if (ogBeginX != beginX || ogBeginY != beginY)
                    ret.Add(new Point(beginX, beginY));
            }

            // Null means the helper already faces the end; callers check for both null and empty.
            return ret;
        }

        /// <summary>
        /// Picks the side of the element's bounding box nearest to the sub-element's centre and
        /// returns a point pushed outward from that centre, plus the chosen side. relX1, relX2,
        /// relY1 and relY2 are the distances to the left, right, top and bottom edges. On a tie the
        /// checks prefer left, then right, then top, then bottom.
        /// </summary>
        private Point CreateHelperPoint(VEInVDProperties sourceVE, Rect sourceBR, out Turn turn)
        {
            const double l = 30;
            const double k = 2;
            Point srcBrCenter = sourceVE.FixedBoundingRect.GetCenterPoint();
            double srcBrX = srcBrCenter.X;
            double srcBrY = srcBrCenter.Y;
            // The full width and height; every use divides them by 2.
            double srcBrWidth = sourceVE.FixedBoundingRect.Width;
            double srcBrHeight = sourceVE.FixedBoundingRect.Height;

            Point destBrCenter = sourceBR.GetCenterPoint();
            double destBrX = destBrCenter.X - srcBrCenter.X;
            double destBrY = destBrCenter.Y - srcBrCenter.Y;
            double relX1 = Math.Abs(srcBrWidth / 2 + destBrX);
            double relX2 = Math.Abs(srcBrWidth / 2 - destBrX);
            double relY1 = Math.Abs(srcBrHeight / 2 + destBrY);
            double relY2 = Math.Abs(srcBrHeight / 2 - destBrY);

            // Example: element centre (0,0), width 100, height 60, sub-element centre (45,0). This
            // gives relX1 95, relX2 5, relY1 30, relY2 30, so the right side wins.
            double xRelativeDistance = Math.Min(relX1, relX2);
            double yRelativeDistance = Math.Min(relY1, relY2);
            double resultRelativeDistance = Math.Min(xRelativeDistance, yRelativeDistance);
            if (resultRelativeDistance == relX1)
            {
                destBrX = -l - (srcBrHeight / 2 - destBrY) / k;
                destBrY = 0;
                turn = Turn.left;
            }
            else if (resultRelativeDistance == relX2)
            { 
                // Continuing the example: 30 + (30 + 0) / 2 = 45, so the helper lands at (90,0).
                // With a sub-element centre of (45,10), the offset becomes 30 + 40 / 2 = 50.
                // Sub-elements at different positions along one side therefore get helper points
                // at different distances.
                destBrX = l + (srcBrHeight / 2 + destBrY) / k;                
                destBrY = 0;
                turn = Turn.right;
            }
            else if (resultRelativeDistance == relY1)
            {
                destBrY = -l - (srcBrWidth / 2 - destBrX) / k;
                destBrX = 0;
                turn = Turn.top;
            }
            else
            {
                destBrY = l + (srcBrWidth / 2 + destBrX) / k;
                destBrX = 0;
                turn = Turn.bottom;
            }
            // The offset is applied to the sub-element's centre, not the element's, so only one
            // coordinate moves away from that centre.
            Point helperPoint = sourceBR.GetCenterPoint();
            return new Point(helperPoint.X + destBrX, helperPoint.Y + destBrY);
        }

        #region Nested types

        /// <summary>
        /// The numeric values matter to CalculateConnectionPoints. The values run clockwise from 0,
        /// so opposite sides differ by exactly 2, and the odd values (right, left) are the
        /// horizontal exits.
        /// </summary>
        private enum Turn
        {
            top,
            right,
            bottom,
            left
        }

        #endregion

        /// <summary>
        /// Returns the corner points joining beginPoint, which leaves through side beginTurn, to
        /// endPoint, which arrives through side endTurn. It returns one corner when the sides are
        /// equal or perpendicular and two when they are opposite. The route argument is not read.
        /// </summary>
        List<Point> CalculateConnectionPoints(Point beginPoint, Turn beginTurn, Point endPoint, Turn endTurn, double route)
        {
            var ret = new List<Point>();
            var b = (int)beginTurn;
            var e = (int)endTurn;

            double beginX = beginPoint.X;
            double beginY = beginPoint.Y;
            double endX = endPoint.X;
            double endY = endPoint.Y;

            double pX = 0;
            double pY = 0;

            // Same side: the corner sits level with whichever point is farther out in that
            // direction, so both legs reach that extreme first. Example for top: begin (0,10), end
            // (50,40) gives corner (50,10).
            if (b == e)
            {
                switch (b)
                {
                    case 0:
                        if (beginY < endY)
                        {
                            pY = beginY;
                            pX = endX;
                        }
                        else
                        {
                            pY = endY;
                            pX = beginX;
                        }
                        break;
                    case 1:
                        if (beginX < endX)
                        {
                            pY = beginY;
                            pX = endX;
                        }
                        else
                        {
                            pY = endY;
                            pX = beginX;
                        }
                        break;
                    case 2:
                        if (beginY > endY)
                        {
                            pX = endX;
                            pY = beginY;
                        }
                        else
                        {
                            pX = beginX;
                            pY = endY;
                        }
                        break;
                    case 3:
                        if (beginX > endX)
                        {
                            pY = beginY;
                            pX = endX;
                        }
                        else
                        {
                            pY = endY;
                            pX = beginX;
                        }
                        break;
                }
                ret.Add(new Point(pX, pY));
            }
            else
            {
                // Opposite sides: a Z-shaped path whose middle leg lies one third of the way from
                // begin toward end. Example: begin (0,0) exiting right, end (90,60) entering from
                // the left, gives x = (0 + 0 + 90) / 3 = 30 and corners (30,0), (30,60).
                if (Math.Abs(b - e) == 2)
                {
                    double x2;
                    double y2;
                    if (b % 2 > 0)
                    {
                        // The begin faces away from the end, so the middle leg is horizontal
                        // instead. It sits at one third of the vertical distance, and the corners
                        // are directly above or below each point.
                        if ((b == 1 && beginX > endX) || (b == 3 && beginX < endX))
                        {
                            pX = beginX;
                            x2 = endX;
                            pY = y2 = (beginY + beginY + endY) / 3;
                        }
                        else
                        {
                            pX = x2 = (beginX + beginX + endX) / 3;
                            pY = beginY;
                            y2 = endY;
                        }
                    }
                    else
                    {
                        if ((b == 0 && beginY < endY) || (b == 2 && beginY > endY))
                        {
                            pY = beginY;
                            y2 = endY;
                            pX = x2 = (beginX + beginX + endX) / 3;
                        }
                        else
                        {
                            pY = y2 = (beginY + beginY + endY) / 3;
                            pX = beginX;
                            x2 = endX;
                        }
                    }
                    ret.Add(new Point(pX, pY));
                    ret.Add(new Point(x2, y2));
                }
                else
                {
                    // Perpendicular sides: one L-corner. It usually takes X from one point and Y
                    // from the other so that the begin leg runs along its exit direction. The
                    // inner test swaps the corner when the end lies behind the begin.
                    switch (b)
                    {
                        case 0: // top
                        case 2: // bott
                            if ((e == 1 && beginX > endX) || (e == 3 && beginX < endX))
                            {
                                if ((b == 0 && beginY > endY) || (b == 2 && beginY < endY))
                                {
                                    pX = beginX;
                                    pY = endY;
                                }
                                else
                                {
                                    pX = endX;
                                    pY = beginY;
                                }
                            }
                            else
                            {
                                pX = endX; pY = beginY;
                            }
                            break;

                        case 1: // right
                        case 3: // left
                            if ((e == 0 && beginY < endY) || (e == 2 && beginY > endY))
                            {
                                if ((b == 1 && beginX < endX) || (b == 3 && beginX > endX))
                                {
                                    pY = beginY;
                                    pX = endX;
                                }
                                else
                                {
                                    pY = endY;
                                    pX = beginX;
                                }
                            }
                            else
                            {
                                pY = endY;
                                pX = beginX;
                            }
                            break;
                    }
                    ret.Add(new Point(pX, pY));
                }
            }
            return ret;
        }


        /// <summary>
        /// Resolves both sub-elements, rebuilds the stored route when needed, and returns line and
        /// icon visuals followed by any description text. It also updates the floor ids,
        /// PointsConnection, the remembered centres, and, for different floors, the step icon
        /// rectangles. It throws when either named sub-element cannot be found.
        /// </summary>
        public IList<DisplayOnlyVisual> CreateVisuals(double scale)
        {
            var ret = new List<DisplayOnlyVisual>(64);

            string sourceVSEName = SourceVSEName;
            string targetVSEName = TargetVSEName;

            VEInVDProperties source = (VEInVDProperties)iCorrelations.IdsToReferences[SourceId];
            VSEInVEProperties sourceVSE = source.VE.GetVSEByName(sourceVSEName);

            VEInVDProperties dest = (VEInVDProperties)iCorrelations.IdsToReferences[TargetId];
            VSEInVEProperties destVSE = dest.VE.GetVSEByName(targetVSEName);

            if (sourceVSE == null || destVSE == null)
                throw new Exception(@"ConnectionDescriptor.MemCellsConnection.CreateVisuals error!");

            // While either marker flag is set, the line is drawn 8 units thicker than BrushSize.
            Pen pn = !MarkerSelectedLineMoverPointer && !MarkerSelectedLineButtonDown
                ? new Pen(new SolidColorBrush(LineColor), BrushSize)
                : new Pen(new SolidColorBrush(LineColor), BrushSize + 8);

            VSEInVEProperties beforeVSE = null;
            VSEInVEProperties nextVSE = null;
            // point from
            if (sourceVSE.Type == VectorSubElementType.Beginning)
            {
                beforeVSE = sourceVSE;
                nextVSE = destVSE;
                isSource = true;
            }
            else
            {
                beforeVSE = destVSE;
                nextVSE = sourceVSE;
                isSource = false;
            }

            // Tolerance is 15 units per axis on each end. Example: a start centre that moved from
            // (100,100) to (110,120) differs by 20 in Y. That forces a rebuild and re-remembers
            // both current centres.
            if (Math.Abs(MemPositionOfSourcePoint.X - beforeVSE.FixedBoundingRect.GetCenterPoint().X) > 15
                || Math.Abs(MemPositionOfSourcePoint.Y - beforeVSE.FixedBoundingRect.GetCenterPoint().Y) > 15
                || Math.Abs(MemPositionOfTargetPoint.X - nextVSE.FixedBoundingRect.GetCenterPoint().X) > 15
                || Math.Abs(MemPositionOfTargetPoint.Y - nextVSE.FixedBoundingRect.GetCenterPoint().Y) > 15)
            {
                VEMoved = true;
                MemPositionOfSourcePoint = beforeVSE.FixedBoundingRect.GetCenterPoint();
                MemPositionOfTargetPoint = nextVSE.FixedBoundingRect.GetCenterPoint();
            }

            // Each filter category found on either element adds its flag, so one line can carry
            // several radar roles at once.
            VisualRole role = VisualRole.BuildingConnection;
            if (source.VE.FilterCategory == VEFilterCategory.FireSystem || dest.VE.FilterCategory == VEFilterCategory.FireSystem)
            {
                role |= VisualRole.RadarView_FireSystem;
            }
            if (source.VE.FilterCategory == VEFilterCategory.Electro || dest.VE.FilterCategory == VEFilterCategory.Electro)
            {
                role |= VisualRole.RadarView_Electro;
            }
            if (source.VE.FilterCategory == VEFilterCategory.Water || dest.VE.FilterCategory == VEFilterCategory.Water)
            {
                role |= VisualRole.RadarView_Water;
            }

            // The floor ids are refreshed on every call and then used as tags on the visuals.
            // GetTarget relies on them.
            var sourceFloor = source.GetParentFloor(iCorrelations);
            var destFloor = dest.GetParentFloor(iCorrelations);
            SourceFloorId = sourceFloor.StandardROMObjectProperties.ObjectId;
            TargetFloorId = destFloor.StandardROMObjectProperties.ObjectId;

            // are on same floor
            if (sourceFloor == destFloor)
            {
                pn.DashStyle = DashStyles.Solid;

                #region A-B beams situation

                VEInVDProperties ve1 = null;
                VEInVDProperties ve2 = null;
                VSEInVEProperties vse1 = null;
                VSEInVEProperties vse2 = null;
                if (sourceVSE.Type == VectorSubElementType.Beginning)
                {
                    ve1 = source;
                    ve2 = dest;
                    vse1 = sourceVSE;
                    vse2 = destVSE;
                }
                else
                {
                    ve1 = dest;
                    ve2 = source;
                    vse1 = destVSE;
                    vse2 = sourceVSE;
                }
                Rect vseRect1 = vse1.FixedBoundingRect;
                Rect vseRect2 = vse2.FixedBoundingRect;
                Point srcPoint = vseRect1.GetCenterPoint();
                Point destPoint = vseRect2.GetCenterPoint();
                var connPoints = new List<Point>();

                // A rebuilt route is stored in this order: start centre, start helper, optional
                // start detour, corner points, optional end detour, end helper, end centre. Both
                // lists receive the same points. Point is a struct, so later changes to connPoints
                // do not reach MemPointsPosition.
                if (VEMoved)
                {
                    MemPointsPosition.Clear();
                    Turn turn;
                    Point helperBegin = CreateHelperPoint(ve1, vseRect1, out turn);
                    connPoints.Add(srcPoint);
                    MemPointsPosition.Add(srcPoint);
                    connPoints.Add(helperBegin);
                    MemPointsPosition.Add(helperBegin);

                    Turn helperEndTurn;
                    Point helperEnd = CreateHelperPoint(ve2, vseRect2, out helperEndTurn);
                    Point mem1 = helperBegin;
                    Point mem2 = helperEnd;
                    double route1 = 0;
                    double route2 = 0;

                    // The first call may replace turn with the detour's exit side, and
                    // CalculateConnectionPoints then starts from that updated side.
                    var routePoints = CreateRoutes(pn, helperBegin, helperEnd, ve1.FixedBoundingRect, ve2.FixedBoundingRect, ref turn, out route1);
                    if (routePoints != null && routePoints.Count > 0)
                    {
                        mem1 = routePoints[0];
                        connPoints.Add(routePoints[0]);
                        MemPointsPosition.Add(routePoints[0]);
                    }

                    // The end side is routed toward mem1, which is the start detour when there is
                    // one, so the two detours and the corners line up. Its detour point is placed
                    // after the corner points.
                    var routePoints2 = CreateRoutes(pn, helperEnd, mem1, ve2.FixedBoundingRect, ve1.FixedBoundingRect, ref helperEndTurn, out route2);
                    if (routePoints2 != null && routePoints2.Count > 0)
                    {
                        mem2 = routePoints2[0];
                    }
                    var pointsInside = CalculateConnectionPoints(mem1, turn, mem2, helperEndTurn, route2);

                    connPoints.AddRange(pointsInside);
                    MemPointsPosition.AddRange(pointsInside);

                    // mem2 still equals helperEnd when no end detour was made, and the check keeps
                    // that point from being listed twice.
                    if (!mem2.Equals(helperEnd))
                    {
                        connPoints.Add(mem2);
                        MemPointsPosition.Add(mem2);
                    }

                    connPoints.Add(helperEnd);
                    MemPointsPosition.Add(helperEnd);
                    connPoints.Add(destPoint);
                    MemPointsPosition.Add(destPoint);

                    // Clearing the flag makes later calls reuse the stored points until the drift
                    // test sets it again.
                    VEMoved = false;
                }
                else
                {
                    connPoints.AddRange(MemPointsPosition);
                }
            
                // Draws each consecutive pair as one segment. For the last pair, p3 falls back to
                // p2.
                for (int i = 0; i < connPoints.Count - 1; i++)
                {
                    Point p1 = connPoints[i];
                    Point p2 = connPoints[i + 1];
                    Point p3 = p2;
                    if (i + 2 < connPoints.Count)
                    {
                        p3 = connPoints[i + 2];
                    }

                    // At a corner, the segment is split: a straight part ends k before the corner,
                    // and a diagonal chamfer joins it to a point k past the corner. Example: p1
                    // (0,0), p2 (0,100), p3 (60,100) gives k = min(20, 50, 30) = 20, chamfer from
                    // (0,80) to (20,100).
                    if (IsTurn(p1, p2, p3))
                    {
                        double k = Math.Min(Math.Min(20, Math.Abs(p1.Y - p3.Y) / 2), Math.Abs(p1.X - p3.X) / 2);

                        Point p2c = p2;
                        // Taken before p2 is moved, because p2.X changes below and the padding
                        // step needs the original orientation.
                        bool isVertical = p1.X == p2.X;

                        if (p1.X == p2.X)
                        {
                            p2c.Y += Math.Sign(p1.Y - p2.Y) * k;
                            p2.X += Math.Sign(p3.X - p2.X) * k;
                        }
                        else
                        {
                            p2c.X += Math.Sign(p1.X - p2.X) * k;
                            p2.Y += Math.Sign(p3.Y - p2.Y) * k;
                        }

                        var masterLine = new PropertiesOfLine(pn, p2c, p2, 0);
                        masterLine.Scale = scale;
                        var vs = masterLine.CreateVisual<DisplayOnlyVisual>();
                        vs.DisplayZOrderPriority = DisplayZOrderPriority;
                        vs.Tag = SourceFloorId;
                        ret.Add(vs);
                        vs.VisualRole = role;

                        // The straight part is pulled 30 % of the pen thickness into the chamfer
                        // so the two overlap. With thickness 2 in the example, the straight part
                        // ends at (0,80.6) and the next segment starts at (19.4,100).
                        var lineOffsetPadding = pn.Thickness * 0.3;
                        if (isVertical)
                        {
                            p2c.Y -= Math.Sign(p1.Y - p2.Y) * lineOffsetPadding;
                            p2.X -= Math.Sign(p3.X - p2.X) * lineOffsetPadding;
                        }
                        else
                        {
                            p2c.X -= Math.Sign(p1.X - p2.X) * lineOffsetPadding;
                            p2.Y -= Math.Sign(p3.Y - p2.Y) * lineOffsetPadding;
                        }

                        masterLine = new PropertiesOfLine(pn, p1, p2c, 0);
                        masterLine.Scale = scale;
                        vs = masterLine.CreateVisual<DisplayOnlyVisual>();
                        vs.DisplayZOrderPriority = DisplayZOrderPriority;
                        vs.Tag = SourceFloorId;
                        ret.Add(vs);
                        vs.VisualRole = role;

                        // The next segment starts after the chamfer, not at the original corner.
                        // Only the drawing copy changes, not the stored route.
                        connPoints[i + 1] = p2;
                    }
                    else
                    {
                        var masterLine = new PropertiesOfLine(pn, p1, p2, 0);
                        masterLine.Scale = scale;
                        var vs = masterLine.CreateVisual<DisplayOnlyVisual>();
                        vs.DisplayZOrderPriority = DisplayZOrderPriority;
                        vs.Tag = SourceFloorId;
                        ret.Add(vs);
                        vs.VisualRole = role;
                    }
                }
                #endregion A-B beams situation End
            }
            else
            // different floors
            {
                // Points on different floors are not joined. Each end gets its own stub and icon,
                // tagged with its own floor id.
                Rect vseRect1 = sourceVSE.FixedBoundingRect;
                Rect vseRect2 = destVSE.FixedBoundingRect;

                Point srcPoint = vseRect1.GetCenterPoint();
                Point destPoint = vseRect2.GetCenterPoint();

                // The icon is loaded from the application's pack resources. Aliased edges and
                // nearest-neighbour scaling keep it pixel-sharp when scaled.
                var connImage = new BitmapImage();
                connImage.BeginInit();
                connImage.UriSource = new Uri("pack://application:,,,/Resources/Icons/16/FloorConnection.png", UriKind.Absolute);
                connImage.EndInit();
                RenderOptions.SetEdgeMode(connImage, EdgeMode.Aliased);
                RenderOptions.SetBitmapScalingMode(connImage, BitmapScalingMode.NearestNeighbor);

                // line and conn bitmap for source VE
                CreateConnLineAndStepsBitmap(ret, srcPoint, source, SourceFloorId, scale, pn, connImage, true, role, sourceVSE.Type);
                // line and conn bitmap for dest VE
                CreateConnLineAndStepsBitmap(ret, destPoint, dest, TargetFloorId, scale, pn, connImage, false, role, destVSE.Type);
            }

            // PointsConnection holds only the line and icon visuals; description text is added to
            // the returned list alone.
            PointsConnection = ret;

            var displayLines = new List<DisplayOnlyVisual>(64);
            var linesWithDescritions = new List<DisplayOnlyVisual>(64);
            if (VisibleLineDescription && !DescriptionAlwaysVisible)
            {
                var lineDescriptionPixelSize = 50 * LineDescription.Length;
                var description = new PropertiesOfText(new Pen(Brushes.Yellow, 5), TemporaryPositionOfTheCursor.X,
                                TemporaryPositionOfTheCursor.Y + 120 - 80, TemporaryPositionOfTheCursor.X + 200 + lineDescriptionPixelSize,
                                TemporaryPositionOfTheCursor.Y - 80,
                                LineDescription, 80, "Arial", FontStyles.Normal, FontWeights.Normal, FontStretches.Normal, 0);
                description.Scale = scale;
                var margines = (10 - description.FormattedTextWidth) / 2;
                var x = margines;
                var y = 100 * (-1) * (NumberOfTheDisplayDescriptionLine - 1);
                description.TranslateVector = new Vector(x, y);
                var vs = description.CreateVisual<DisplayOnlyVisual>();
                vs.Tag = SourceFloorId;
                displayLines.Add(vs);
            }

            // The permanent description is skipped on remote and needs at least two stored points
            // to have a segment to sit on.
            if (DescriptionAlwaysVisible && !iCorrelations.IsOnRemote && MemPointsPosition.Count > 1)
            {
                var descriptionLine = 80.0d;
                var lineDescriptionPixelSize = 50 * LineDescription.Length;
                var lineDescriptionIndex = 0;
                var maxLengthLine = 0d;

                for (int i = 0; i < MemPointsPosition.Count - 1; i++)
                {
                    // Only the horizontal extent is compared, so vertical segments count as 0.
                    // Example: points (0,0), (0,50), (120,50) give lengths 0 and 120, so index 1
                    // is chosen. Ties keep the earlier segment, and all-vertical routes use
                    // segment 0.
                    var lenghtOfMemLine = MemPointsPosition[i].X - MemPointsPosition[i + 1].X;
                    if (lenghtOfMemLine < 0)
                        lenghtOfMemLine = lenghtOfMemLine * (-1);

                    if (maxLengthLine < lenghtOfMemLine)
                    {
                        maxLengthLine = lenghtOfMemLine;
                        lineDescriptionIndex = i;
                    }
                }

                // This needs at least two stored points, which the condition above ensures.
                var description = new PropertiesOfText(new Pen(Brushes.Yellow, 5), (MemPointsPosition[lineDescriptionIndex].X + MemPointsPosition[lineDescriptionIndex + 1].X) / 2,
                    (MemPointsPosition[lineDescriptionIndex].Y + MemPointsPosition[lineDescriptionIndex + 1].Y) / 2 + 160 - descriptionLine,
                    (MemPointsPosition[lineDescriptionIndex].X + MemPointsPosition[lineDescriptionIndex + 1].X) / 2 + 200 + lineDescriptionPixelSize,
                    (MemPointsPosition[lineDescriptionIndex].Y + MemPointsPosition[lineDescriptionIndex + 1].Y) / 2 - 0, LineDescription, descriptionLine, "Arial", FontStyles.Normal, FontWeights.Normal,
                    FontStretches.Normal, 0);
                description.Scale = scale;
                var margines = (10 - description.FormattedTextWidth) / 2;
                var x = margines;
                // Lifts the text by its 80-unit line height plus 20.
                var y = (descriptionLine + 20) * (-1);
                description.TranslateVector = new Vector(x, y);
                var vs = description.CreateVisual<DisplayOnlyVisual>();
                vs.Tag = SourceFloorId;
                displayLines.Add(vs);
            }

            // Route visuals come first, then description text.
            linesWithDescritions.AddRange(ret);
            linesWithDescritions.AddRange(displayLines);
            return linesWithDescritions;
        }

        /// <summary>
        /// Returns false when all three points share X within 1 unit or all share Y within 1 unit,
        /// meaning they lie on one axis-parallel line. Example: (0,0), (0,50), (0.5,100) is not a
        /// turn, while (0,0), (0,50), (30,50) is.
        /// </summary>
        private bool IsTurn(Point from, Point via, Point to)
        {
            if (Math.Abs(from.X - via.X) < 1 && Math.Abs(from.X - to.X) < 1)
                return false;
            else if (Math.Abs(from.Y - via.Y) < 1 && Math.Abs(from.Y - to.Y) < 1)
                return false;
            else
                return true;
        }

        #region AdornerPaint event

        /// <summary>
        /// Occurs when the Adorner should paint itself
        /// </summary>
        public event EventHandler<AdornerPaintEventArgs> AdornerPaint;

        /// <summary>
        /// Raises the <see cref="AdornerPaint"/> event.
        /// </summary>
        /// <param name="ea">The <see cref="AdornerPaintEventArgs"/> instance containing the event data.</param>
        protected void OnAdornerPaint(AdornerPaintEventArgs ea)
        {
            if (AdornerPaint != null) AdornerPaint(this, ea);
        }

        #endregion
        public int SourceId { get; set; }
        public int TargetId { get; set; }

        public int SourceMemCellId { get; private set; }
        public int TargetMemCellId { get; private set; }

        public string SourceVSEName { get; set; }
        public string TargetVSEName { get; set; }

        public int SourceFloorId { get; private set; }
        public int TargetFloorId { get; private set; }

        public Rect SourceStepsIconRect { get; set; }
        public Rect TargetStepsIconRect { get; set; }
        public IList<DisplayOnlyVisual> LinesToCheckSelectedLines { get; set; }
        /// <summary>
        /// When either flag is true, CreateVisuals draws with BrushSize + 8.
        /// </summary>
        public bool MarkerSelectedLineMoverPointer { get; set; }
        public bool MarkerSelectedLineButtonDown { get; set; }
        /// <summary>
        /// When built by CreateVisuals, the first and last entries are the start and end
        /// sub-element centres. The two Mem*Point fields are compared against the current centres
        /// to decide whether this list is still valid.
        /// </summary>
        public List<Point> MemPointsPosition = new List<Point>();
        public Point MemPositionOfSourcePoint;
        public Point MemPositionOfTargetPoint;
        /// <summary>
        /// Replaced on every CreateVisuals call with that call's line and icon visuals.
        /// </summary>
        public List<DisplayOnlyVisual> PointsConnection;
        public bool isSource;
        /// <summary>
        /// Starts true so a connection without supplied points builds its route on first draw.
        /// </summary>
        public bool VEMoved = true;
        public Color LineColor;
        public double BrushSize;
        public string LineDescription;
        public bool IsRichConnection { get; set; }
        #endregion

        #region Bitmaps and connection lines on different floors.

        /// <summary>
        /// Draws a stub from the sub-element centre to an offset point and a 128 by 128 icon
        /// centred on that point, mirrored about its own centre. Example: centre (500,300), type
        /// End, rotation 0 gives a stub to (650,450) and an icon from (586,386) to (714,514). The
        /// icon's rectangle is stored as the source or target step rect according to sourceCalc.
        /// </summary>
        private void CreateConnLineAndStepsBitmap(ICollection<DisplayOnlyVisual> ret, Point centerConn,
            VEInVDProperties connVE, int floorId, double scale, Pen pn, ImageSource bi, bool sourceCalc, VisualRole role, VectorSubElementType type)
        {
            Point conLineEnd = centerConn;
            Point conImagePos = centerConn;

            double imageOffsetX = 0;
            double imageOffsetY = 0;

            MirrorType mirror = CalcConnLineEndAndStepsBitmapPosition(centerConn, connVE.FixedBoundingRect, ref conImagePos,
                                      out imageOffsetX, out imageOffsetY, type, connVE.Rotate);

            var sourceLine = new PropertiesOfLine(pn, conLineEnd, conImagePos, 0);
            // Anti-aliasing is turned off for the stub, matching the aliased icon.
            sourceLine.IsAntiAliased = false;
            sourceLine.Scale = scale;
            var vs = sourceLine.CreateVisual<DisplayOnlyVisual>();
            vs.DisplayZOrderPriority = DisplayZOrderPriority;
            vs.Tag = floorId;
            vs.VisualRole = role;
            ret.Add(vs);

            var sourceImage = new PropertiesOfImageSource(pn, bi, conImagePos.X + imageOffsetX, conImagePos.Y + imageOffsetY,
                conImagePos.X + imageOffsetX + 128, conImagePos.Y + imageOffsetY + 128, 0);
            sourceImage.Scale = scale;
            sourceImage.SetMirror(mirror, new Point(conImagePos.X + imageOffsetX + 64, conImagePos.Y + imageOffsetY + 64));
            var vsImage = sourceImage.CreateVisual<DisplayOnlyVisual>();
            vsImage.DisplayZOrderPriority = DisplayZOrderPriority;
            vsImage.Tag = floorId;
            vsImage.VisualRole = role;
            ret.Add(vsImage);

            if (sourceCalc)
            {
                SourceStepsIconRect = sourceImage.Rectangle;
            }
            else
            {
                TargetStepsIconRect = sourceImage.Rectangle;
            }
        }

        /// <summary>
        /// Rotation is split into quarter turns by integer division: 0 to 89 gives 0, 90 to 179
        /// gives 1, and so on. Negative values or values of 360 and above match no case and leave
        /// the stub with zero length. End and Beginning point in diagonally opposite directions,
        /// and each quarter turn rotates the offset by 90 degrees. Only Beginning sets a mirror;
        /// other types keep the default and get no offset. The image offsets are always -64 to
        /// centre the icon.
        /// </summary>
        private MirrorType CalcConnLineEndAndStepsBitmapPosition(Point center, Rect veRect, ref Point sourceLineEnd, out double sourceImageOffsetX, out double sourceImageOffsetY, VectorSubElementType type, int Rotate)
        {
            MirrorType mirrorType = default(MirrorType);
            int r = Rotate / 90;
            sourceLineEnd = center;
            switch (type)
            {
                case VectorSubElementType.End:
                    {
                        switch (r)
                        {
                            case 0:
                                sourceLineEnd.Offset(150, 150);
                                break;

                            case 1:
                                sourceLineEnd.Offset(-150, 150);
                                break;

                            case 2:
                                sourceLineEnd.Offset(-150, -150);
                                break;

                            case 3:
                                sourceLineEnd.Offset(150, -150);
                                break;

                        }
                        break;
                    }

                case VectorSubElementType.Beginning:
                    {
                        switch (r)
                        {
                            case 0:
                                sourceLineEnd.Offset(-150, -150);
                                break;

                            case 1:
                                sourceLineEnd.Offset(150, -150);
                                break;

                            case 2:
                                sourceLineEnd.Offset(150, 150);
                                break;

                            case 3:
                                sourceLineEnd.Offset(-150, 150);
                                break;
                        }
                        mirrorType = MirrorType.Arow2;
                    }
                    break;
            }

            sourceImageOffsetX = -64;
            sourceImageOffsetY = -64;
            return mirrorType;
        }

        #endregion

        /// <summary>
        /// Finds the connection object on the target side of this one. It searches the descriptor
        /// stored under TargetId and returns the first entry whose source floor, mem cell and
        /// sub-element name equal this object's target values. It throws when none matches. The
        /// name comparison is string.Equals, which is case-sensitive and ordinal.
        /// </summary>
        public MemCellsConnection GetTarget()
        {
            ConnectionDescriptor target = iCorrelations.Connections[TargetId];
            foreach (MemCellsConnection conn in target.AllConnections)
            {
                if (conn.SourceFloorId.Equals(TargetFloorId) &&
                        conn.SourceMemCellId.Equals(TargetMemCellId) &&
                        conn.SourceVSEName.Equals(TargetVSEName))
                {

                    return conn;
                }
            }
            throw new Exception(ConnectionDescriptor_Res.Exception_UnableToFindTargetMemCellsConnection);
        }

        /// <summary>
        /// Lists ids, sub-element names and floor ids only; colour, description and route points
        /// are left out.
        /// </summary>
        public override string ToString()
        {
            var res = new System.Text.StringBuilder();
            res.Append("MemCellsConnection data. SourceId = " + SourceId + "; TargetId = " + TargetId + "; SourceMemCellId = " + SourceMemCellId + "; TargetMemCellId = " + TargetMemCellId + "; SourceVSEName = " + SourceVSEName + "; TargetVSEName = " + TargetVSEName + "; SourceFloorId = " + SourceFloorId + "; TargetFloorId = " + TargetFloorId);
            return res.ToString();
        }
    }
}
