using System;
using System.Windows;
using System.Windows.Controls;
using VelviBex.Resources.Strings;
using VelviBex.Utils;
using LEL.Localization;

namespace VelviBex.Utils
{
    /// <summary>
    ///   Localization support for enumerations supports two modes:
    ///   1) Localized Enumeration Value Description
    ///   2) Simple Enumeration Value Decription (pascalcase split into words)
    /// </summary>
    public static class EnumLocalization
    {
        /// <summary>
        ///   Gets localized string for an enumeration with concrete type.
        /// </summary>
        /// <param name = "key">An enumeration element wrapped into string</param>
        ///  
        public static string GetLocalizedString(string key)
        {
            // Looks the key up in the EnumResStrings table for the current culture and falls back
            // to the key itself.
            try
            {
                var localizedEnum = LocalizeDictionary.Instance
                .GetLocizedObject<string>(LocalizeDictionary.Instance
                                              .GetAssemblyName(typeof(EnumResStrings).Assembly), "EnumResStrings",
                                          key, true, LocalizeDictionary.Instance.Culture);
                return localizedEnum ?? key.ToString();
            }
            catch (ArgumentException)
            {
                return key.ToString();
            }
        }
        
        /// <summary>
        ///   Gets localized string for an enumeration with typed value.
        /// </summary>
        /// <param name = "val">An enumeration element</param>
        ///  
        public static string GetLocalizedString<TValue>(TValue val)
        {
            // Only enums are accepted; any other type throws before any lookup is made.
            Type type = typeof(TValue);
            if (!type.IsEnum)
            {
                throw new ArgumentException("Type '" + type.Name + "' is not an enum");
            }
            string typeName = type.ToString();
            // Keeps only the simple type name, e.g. "A.B.Units" becomes "Units", giving keys such
            // as "Units_Inches".
            typeName = typeName.Substring(typeName.LastIndexOf('.') + 1);
            try
            {
                var localizedEnum = LocalizeDictionary.Instance
                    .GetLocizedObject<string>(LocalizeDictionary.Instance
                        .GetAssemblyName(typeof(EnumResStrings).Assembly), "EnumResStrings",
                    typeName + "_" + val, true, LocalizeDictionary.Instance.Culture);
                // Falls back to the plain enum name when there is no translation.
                return localizedEnum ?? val.ToString();
            }
            catch (ArgumentException)
            {
                return val.ToString();
            }            
        }

    }
}
