/*
 * Holds one process-wide, mutable compatibility flag that starts as false.
 */
using System;

namespace WELLERO.Model
{
    public static class Values
    {
        public static Boolean CompatibilityMode = false;
    }
}
