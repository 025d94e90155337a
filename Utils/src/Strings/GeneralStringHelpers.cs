/*
 * Provides two string helpers. UppercaseFirst capitalises the first character and turns null into
 * an empty string. RemoveDiacritics strips accents by decomposing the text into FormD, dropping
 * every non-spacing mark, and recomposing into FormC. For example, "é" splits into "e" plus a
 * combining accent and comes out as "e". A few letters that have no decomposed form, such as "Ł",
 * would survive that process, so a small lookup table maps them to ASCII replacements, sometimes
 * two letters long. The table is built lazily on first use.
 */
using System.Text;
using System.Collections.Generic;

namespace Utils.Strings
{
    using System;
    using CharacterUnicodeInformation = System.Globalization.CharUnicodeInfo;
    using UnicodeCategory = System.Globalization.UnicodeCategory;

    public static class GeneralStringHelpers
    {
        // Uppercase first letter of the string
        public static string UppercaseFirst(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            var a = s.ToCharArray();
            // char.ToUpper uses the current culture's casing rules.
            a[0] = char.ToUpper(a[0]);
            return new string(a);
        }

        // Method - returns string with removed diacritical parts
        public static string RemoveDiacritics(this string text)
        {
            if (string.IsNullOrEmpty(text)) return String.Empty;
            string normalizedText = text.Normalize(NormalizationForm.FormD);
            var builder = new StringBuilder();

            for (int i = 0; i < normalizedText.Length; i++)
            {
                UnicodeCategory category = CharacterUnicodeInformation.GetUnicodeCategory(normalizedText[i]);
                // Dropping only non-spacing marks keeps base letters, spacing marks and everything
                // else.
                if (category != UnicodeCategory.NonSpacingMark)
                {
                    // Letters are checked against the table after decomposition, so only
                    // characters that FormD leaves intact need an entry.
                    if (Lookup.ContainsKey(normalizedText[i]))
                    {
                        builder.Append(Lookup[normalizedText[i]]);
                    }
                    else
                    {
                        builder.Append(normalizedText[i]);
                    }
                }
            }

            // Recomposing joins any remaining decomposed sequences back into single characters.
            return builder.ToString().Normalize(NormalizationForm.FormC);
        }


        private static Dictionary<Char, string> _lookup;
        /// <summary>
        /// The table is created on first access and reused for every later call.
        /// </summary>
        private static Dictionary<Char, string> Lookup
        {
            get
            {
                if (_lookup == null)
                {
                    _lookup = new Dictionary<char, string>();

                    _lookup[char.ConvertFromUtf32(0x00E6)[0]] = "ae";
                    _lookup[char.ConvertFromUtf32(0x00C6)[0]] = "Ae";
                    _lookup[char.ConvertFromUtf32(0x00F0)[0]] = "d";
                    _lookup['Ł'] = "L";
                    _lookup['ł'] = "l";
                }

                return _lookup;
            }
        }
    }
}
