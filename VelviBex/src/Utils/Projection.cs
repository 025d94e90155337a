using System;
using System.Windows;

/*
 * This is a utility class that handles conversions between virtual pixels
 * and physical dimensions. It also controls the dimensions of the shell.
 */
namespace VelviBex.Utils
{
    /// <summary>
    /// Converts logical units to physical ones; the unit is a global static setting.
    /// </summary>
    public static class Projection
    {
        public static Units Units { get; set; }

        /// <summary>
        /// One logical unit equals 8 mm, e.g. 5 units give 40 mm, 4 cm or about 1.57 in.
        /// </summary>
        private const double ProjectionFactor = 8;

        /*
         * Converts the logical units to real units
         */
        public static double LogicalToReal(double logicalUnits)
        {
            double mm = ToMM(logicalUnits);

            if (Units == Units.Millimetres) return mm;
            if (Units == Units.Centimetres) return mm/10;
            if (Units == Units.Inches) return MMToInch(mm);

            // Any unit not listed, including an unset enum value, throws.
            throw new ArgumentException("Projection.LogicalToReal");
        }

        public static string LogicalToRealAsString(double logicalUnits)
        {
            var unit = "";

            switch (Units)
            {
                case Units.Millimetres:
                    unit = "mm";
                    break;
                case Units.Centimetres:
                    unit = "cm";
                    break;
                case Units.Inches:
                    unit = "in";
                    break;
            }

            // Two decimals, e.g. "40.00 mm"; the number follows the current culture.
            return LogicalToReal(logicalUnits).ToString("F02") + " " + unit;
        }


        /*
         * Converts logical units to millimeters
         */
        private static double ToMM(double logicalUnits)
        {
            return logicalUnits * ProjectionFactor;
        }

        /*
         * Converts millimeters to inches
         */
        private static double MMToInch(double mm)
        {
            // There are 25.4 mm to an inch.
            return mm / 25.4;
        }

        public static void SetUnits(Units units)
        {
            Units = units;
        }
    }
}
