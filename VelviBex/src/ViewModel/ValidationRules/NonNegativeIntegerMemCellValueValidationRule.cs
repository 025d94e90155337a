using System.Globalization;
using System.Windows.Controls;
using WELLERO.Model;

namespace VelviBex.ViewModel.ValidationRules
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class IntegerMemCellValueValidationRule_Res {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal IntegerMemCellValueValidationRule_Res() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VelviBex.ViewModel.ValidationRules.IntegerMemCellValueValidationRule_Res", typeof(IntegerMemCellValueValidationRule_Res).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Value is not in valid range.
        /// </summary>
        internal static string CalueIsNotInValidRange {
            get {
                return ResourceManager.GetString("CalueIsNotInValidRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Illegal characters.
        /// </summary>
        internal static string IllegalCharacters {
            get {
                return ResourceManager.GetString("IllegalCharacters", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Value cannot be empty.
        /// </summary>
        internal static string ValueCannotBeEmpty {
            get {
                return ResourceManager.GetString("ValueCannotBeEmpty", resourceCulture);
            }
        }
    }

    public class NonNegativeIntegerMemCellValueValidationRule : IntegerMemCellValueValueRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult validationResult = base.Validate(value, cultureInfo);
            if (validationResult.IsValid == false)
            {
                return validationResult;
            }            
            else
            {                                        
                long longValue;

                string s = (string)value;

                longValue = long.Parse(s, NumberStyles.Any, cultureInfo); 
                if (longValue < 0)
                {
                    return new ValidationResult(false, NonNegativeMemCellValueValidationRule_Res.NegativeValue);
                }
            }

            return new ValidationResult(true, null);
        }
    }
}
