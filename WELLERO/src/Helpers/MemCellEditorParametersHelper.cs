/*
 * Turns editor parameter strings into typed settings for sliders and option lists. Each parser
 * first calls GetDefaultValue, which removes an optional bracketed default such as "[50]" from the
 * string. It then splits the rest on semicolons and trims each part. It stores the results in
 * read-only properties. Any string that cannot be parsed raises MemCellEditorParameterException,
 * which carries the editor type and the offending text.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using WELLERO.Model;

namespace WELLERO.Helpers
{
    public static class MemCellEditorParametersHelper
    {
        /// <summary>
        /// The regex is greedy, so it captures from the first '[' to the last ']'. For example,
        /// "0;100;5[50]" sets defValue to "50" and returns "0;100;5". Empty brackets, as in
        /// "0;100;5[]", throw because an empty default is rejected. When there are no brackets,
        /// defValue is null and the input is returned unchanged.
        /// </summary>
        private static string GetDefaultValue(string input, out string defValue, MemCellValueEditorTypes et)
        {
            var regex = new Regex(@"\[(.*)\]");
            var m = regex.Match(input);
            if (m.Success)
            {
                defValue = m.Groups[1].Value;
                if (string.IsNullOrEmpty(defValue))
                    throw new MemCellEditorParameterException("Editor default parameter is invalid.")
                    {
                        EditorType = et,
                        EditorValue = input
                    };
                // Removes the matched bracket section so that the callers' semicolon split never
                // sees the default.
                return regex.Replace(input, "");
            }
            else
            {
                defValue = null;
                return input;
            }
        }

        public class Slider
        {
            /// <summary>
            /// Expects "min;max;frequency" with an optional "[default]". For example, "0;100;5[20]"
            /// gives Minimum 0, Maximum 100, Frequency 5 and DefaultValue 20.
            /// </summary>
            public Slider(string editorParam)
            {
                if (string.IsNullOrEmpty(editorParam))
                    throw new MemCellEditorParameterException("Slider value parameter is invalid.")
                    {
                        EditorType = MemCellValueEditorTypes.SliderValue,
                        EditorValue = editorParam
                    };

                string defValue;
                // The default must be stripped before splitting. Otherwise "5[20]" would become
                // the third field and fail to parse.
                editorParam = GetDefaultValue(editorParam, out defValue, MemCellValueEditorTypes.SliderValue);

                // HasDefaultValue stays false unless a bracketed default is present and parses, so
                // DefaultValue is meaningful only when the flag is true.
                if (!string.IsNullOrEmpty(defValue))
                {
                    try
                    {
                        DefaultValue = int.Parse(defValue, CultureInfo.InvariantCulture.NumberFormat);
                        HasDefaultValue = true;
                    }
                    catch (System.FormatException e)
                    {
                        throw new MemCellEditorParameterException("Slider value default parameter is invalid.", e)
                        {
                            EditorType = MemCellValueEditorTypes.SliderValue,
                            EditorValue = editorParam
                        };

                    }
                }
                // fix for old .SVG definition
                if (editorParam == "bez zmian;0%;10%;20%;30%;40%;50%;60%;70%;80%;90%;100%")
                {
                    editorParam = "0;100;1";
                }
                    
                // RemoveEmptyEntries drops empty fields, so "0;;100;1" still yields three parts.
                // Whitespace-only parts are kept and count toward the three.
                var ar = editorParam.Split(new[] { ";" },
                    System.StringSplitOptions.RemoveEmptyEntries);
                    
                // The count is checked before trimming. A part like " " passes this check, then
                // becomes empty after Trim and fails in int.Parse.
                if (ar.Length != 3)
                    throw new MemCellEditorParameterException("Slider value parameter is invalid.")
                    {
                        EditorType = MemCellValueEditorTypes.SliderValue,
                        EditorValue = editorParam
                    };
                    
                for (int i = 0; i < ar.Length; i++)
                {
                    ar[i] = ar[i].Trim();
                }
                
                // Parsing uses the invariant culture, so the results do not depend on the user's
                // locale. Only FormatException is wrapped here.
                try
                {
                    Minimum = int.Parse(ar[0], CultureInfo.InvariantCulture.NumberFormat);
                    Maximum = int.Parse(ar[1], CultureInfo.InvariantCulture.NumberFormat);
                    Frequency = int.Parse(ar[2], CultureInfo.InvariantCulture.NumberFormat);
                    
                }
                catch (System.FormatException e)
                {
                    throw new MemCellEditorParameterException("Slider value parameter is invalid.", e)
                    {
                        EditorType = MemCellValueEditorTypes.SliderValue,
                        EditorValue = editorParam
                    };
                }
            }

            public int Minimum { get; private set; }
            public int Maximum { get; private set; }
            public int Frequency { get; private set; }
            public bool HasDefaultValue { get; private set; }
            public int DefaultValue { get; private set; }
        }

        public class FloatSlider
        {
            /// <summary>
            /// Same format and steps as Slider, but every value is parsed as a double. For example,
            /// "0;1;0.1[0.5]" gives Minimum 0, Maximum 1, Frequency 0.1 and DefaultValue 0.5.
            /// </summary>
            public FloatSlider(string editorParam)
            {
                if (string.IsNullOrEmpty(editorParam))
                    throw new MemCellEditorParameterException("Slider value parameter is invalid.")
                    {
                        EditorType = MemCellValueEditorTypes.SliderValue,
                        EditorValue = editorParam
                    };

                string defValue;
                editorParam = GetDefaultValue(editorParam, out defValue, MemCellValueEditorTypes.SliderValue);

                if (!string.IsNullOrEmpty(defValue))
                {
                    try
                    {
                        // The invariant culture requires '.' as the decimal separator, so "0,5" is
                        // not read as one half.
                        DefaultValue = double.Parse(defValue, CultureInfo.InvariantCulture.NumberFormat);
                        HasDefaultValue = true;
                    }
                    catch (System.FormatException e)
                    {
                        throw new MemCellEditorParameterException("Slider value default parameter is invalid.", e)
                        {
                            EditorType = MemCellValueEditorTypes.SliderValue,
                            EditorValue = editorParam
                        };

                    }
                }
                // fix for old .SVG definition
                if (editorParam == "bez zmian;0%;10%;20%;30%;40%;50%;60%;70%;80%;90%;100%")
                {
                    editorParam = "0;100;1";
                }

                var ar = editorParam.Split(new[] { ";" },
                    System.StringSplitOptions.RemoveEmptyEntries);

                if (ar.Length != 3)
                    throw new MemCellEditorParameterException("Slider value parameter is invalid.")
                    {
                        EditorType = MemCellValueEditorTypes.SliderValue,
                        EditorValue = editorParam
                    };

                for (int i = 0; i < ar.Length; i++)
                {
                    ar[i] = ar[i].Trim();
                }

                // The three fields are parsed in order, so the first field that fails stops the
                // rest and is reported through the wrapped exception.
                try
                {
                    Minimum = double.Parse(ar[0], CultureInfo.InvariantCulture.NumberFormat);
                    Maximum = double.Parse(ar[1], CultureInfo.InvariantCulture.NumberFormat);
                    Frequency = double.Parse(ar[2], CultureInfo.InvariantCulture.NumberFormat);
                    
                }
                catch (System.FormatException e)
                {
                    throw new MemCellEditorParameterException("Slider value parameter is invalid.", e)
                    {
                        EditorType = MemCellValueEditorTypes.SliderValue,
                        EditorValue = editorParam
                    };
                }
            }

            public double Minimum { get; private set; }
            public double Maximum { get; private set; }
            public double Frequency { get; private set; }
            public bool HasDefaultValue { get; private set; }
            public double DefaultValue { get; private set; }
        }


        public class ComboBox
        {
            /// <summary>
            /// Builds the option list from semicolon-separated items with an optional "[default]".
            /// For example, "Red;Green;Blue[Green]" gives three items and DefaultValue "Green".
            /// </summary>
            public ComboBox(string editorParam)
            {
                if (string.IsNullOrEmpty(editorParam))
                    throw new MemCellEditorParameterException("ComboBox value parameter is invalid.")
                    {
                        EditorType = MemCellValueEditorTypes.OptionListCombo,
                        EditorValue = editorParam
                    };

                string defValue;
                editorParam = GetDefaultValue(editorParam, out defValue, MemCellValueEditorTypes.OptionListCombo);

                if (!string.IsNullOrEmpty(defValue))
                {
                    // The default is stored as given. It is not required to match one of the
                    // items.
                    DefaultValue = defValue;
                    HasDefaultValue = true;
                }

                // No item count is enforced. A string that held only a default, such as "[x]",
                // leaves an empty string here, so Items ends up as an empty array.
                var ar = editorParam.Split(new[] { ";" },
                    System.StringSplitOptions.RemoveEmptyEntries);

                // Trimming runs after the split, so a whitespace-only entry such as " " in "a; ;b"
                // stays in Items as an empty string.
                for (int i = 0; i < ar.Length; i++)
                {
                    ar[i] = ar[i].Trim();
                }

                Items = ar;
            }
            
            public string[] Items { get; private set; }
            public bool HasDefaultValue { get; private set; }
            public string DefaultValue { get; private set; }
        }

    }
}
