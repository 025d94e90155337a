/*
 * Thin wrapper that passes a composite format string and its arguments straight to string.Format,
 * using the current culture.
 */
using VelviBex.Resources.Strings;

namespace VelviBex.Utils
{
    public static class FormattedLocalization
    {
        public static string Format(string formattedString, params object[] parameters)
        {
            return string.Format(formattedString, parameters);
        }
    }
}
