/*
 * Rounds to the nearest multiple of precision, with midpoints going to the even multiple. For
 * example, 7.5 with precision 5 gives 1.5 steps, which becomes 2, so 10. And 12.5 gives 2.5 steps,
 * which also becomes 2, so 10.
 */
using System;

namespace Utils.Extensions
{
    public static class NumbersExtensions
    {
        public static double Round(this double value, double precision) { return Math.Round(value / precision, MidpointRounding.ToEven) * precision; }
        /// <summary>
        /// The cast to int drops any fraction left by a non-integer precision.
        /// </summary>
        public static int Round(this double value, int precision) { return (int)(Math.Round(value / precision, MidpointRounding.ToEven) * precision); }
        public static double Round(this int value, double precision) { return Math.Round(value / precision, MidpointRounding.ToEven) * precision; }
        /// <summary>
        /// Both operands are cast to double so that 7 / 2 is 3.5, not integer division's 3.
        /// </summary>
        public static int Round(this int value, int precision) { return (int)(Math.Round((double)value / (double)precision, MidpointRounding.ToEven) * precision); }
    }
}
