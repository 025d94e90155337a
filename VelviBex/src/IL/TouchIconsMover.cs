/*
 * Turns an icon's slot number in a grid into pixel offsets and returns them paired with the object
 * id. The public method first stores the slot's row and column in fields, then reads them back to
 * scale by a fixed gap. Because the call order is fixed and the results live in shared fields,
 * concurrent calls on one instance can mix coordinates.
 */
using System;

namespace VelviBex.IL
{
    public class TouchIconsMover
    {
        /// <summary>
        /// Spacing in pixels per grid step; both offsets are this value times a row or column
        /// index.
        /// </summary>
        private readonly short resizedGapMobilePixelsAmount = 50;
        private readonly short columnAmount;
        private short iconXMobileDisplayIndex;
        private short iconYMobileDisplayIndex;
        private short rowAmount;

        public TouchIconsMover(short maxrow, short maxcolumn)
        {
            rowAmount = maxrow;
            columnAmount = maxcolumn;
        }

        public Tuple<int, short, short> preparePositionInformationForObjectID(short Position, int objectId)
        {
            getObjectIDMobileDisplayCoordinates(Position);
            var tupleOfPixelAmount = amountOfPixelsWhichIconShouldBeMoved();
            return Tuple.Create(objectId, tupleOfPixelAmount.Item1, tupleOfPixelAmount.Item2);
        }

        private void getObjectIDMobileDisplayCoordinates(short iconPosition)
        {
            // Example: slot 7 with 3 columns gives row 2 and column 1. A columnAmount of zero
            // throws DivideByZeroException.
            iconYMobileDisplayIndex = Convert.ToInt16(iconPosition/columnAmount);
            iconXMobileDisplayIndex = Convert.ToInt16(iconPosition%columnAmount);
        }

        private Tuple<short, short> amountOfPixelsWhichIconShouldBeMoved()
        {
            checked
            {
                // Continuing the example, column 1 and row 2 give offsets 50 and 100. Any offset
                // above 32767 makes Convert.ToInt16 throw OverflowException.
                var posx = Convert.ToInt16(iconXMobileDisplayIndex*resizedGapMobilePixelsAmount);
                var posy = Convert.ToInt16(iconYMobileDisplayIndex*resizedGapMobilePixelsAmount);
                return Tuple.Create(posx, posy);
            }
        }
    }
}
