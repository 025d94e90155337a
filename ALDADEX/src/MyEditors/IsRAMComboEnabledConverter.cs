/*
 * Multi-value converter for a property-grid item. values[0] must be a non-empty string, and
 * values[1] is the PropertyItemValue whose parent property's component supplies RAMSize and
 * ROMSize. The result is whether RAM is positive, or with the parameter "WithROM", whether either
 * size is positive.
 */
namespace ALDADEX.MyEditors {
	using System;
	using System.Windows;
	using System.Windows.Data;
	using System.Globalization;
	using WpfPropertyGrid;

	//// Disables (or enables) a ComboBox, when RAM size is 0
	////
	public class IsRAMComboEnabledConverter : IMultiValueConverter {
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			// Returning Binding.DoNothing leaves the bound target unchanged.
			if (!(values[0] is String)) return Binding.DoNothing;

			String newMessage = (String)values[0];
			var value = values[1];
			if (value == null || String.IsNullOrEmpty(newMessage)) return false;

			var pp = (PropertyItemValue)value;
			var hcsh = pp.ParentProperty.Component as ALDADEX.TELBENIA.TELBENIAComposeSerializationHelper;

			var s = parameter as string;
			if (!string.IsNullOrEmpty(s)) {
				// With "WithROM", RAMSize 0 and ROMSize 16 still give true.
				if (s == "WithROM") return (hcsh.RAMSize > 0 || hcsh.ROMSize > 0);
			}
			return (hcsh.RAMSize > 0);
		}

		public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture) {
			// The conversion is one-way only.
			throw new NotSupportedException();
		}
	}
}
