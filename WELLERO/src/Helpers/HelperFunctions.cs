/*
 * Supplies the cursor shown by default, which is always the standard arrow.
 */
using System.Windows.Input;

namespace WELLERO.Helpers
{
    /// <summary>
    /// Helper functions
    /// </summary>
    static class HelperFunctions
    {
        /// <summary>
        /// Specifies the current cursor, that is displayed when the mouse pointer is over this element.
        /// </summary>
        public static Cursor DefaultCursor
        {
            get
            {
                return Cursors.Arrow;
            }
        }
    }
}
