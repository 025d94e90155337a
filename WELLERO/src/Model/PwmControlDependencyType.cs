/*
 * Moves a target slider down to a minimum or up to a maximum whenever a sending control changes.
 * The limit comes from the first config entry whose value matches the sender's value.
 * SetDependentCell reads the sending cell's bytes through NumericConverter, picks the target type
 * from that config entry or from the caller, and records a chosen type on the parent config as its
 * group type. NumericConverter turns 1-, 2- or 4-byte cell values into an int.
 */
using WELLERO.Visuals;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WELLERO.Model
{
    class PwmControlDependencyType : DepedendentCellConfig.IDependencyType
    {
        /// <summary>
        /// Entries are tested in list order, and MyValue -1 acts as a wildcard that matches any
        /// sender value.
        /// </summary>
        private readonly List<ValueParams<int, int>> _configParams;
        private readonly DepedendentCellConfig _parent;

        public PwmControlDependencyType(List<ValueParams<int, int>> configParams, DepedendentCellConfig parent)
        {
            _configParams = configParams;

            _parent = parent;
        }

        public TargetType SetDependentCell(object sender, MEMCellData sendingMemCell, MEMCellData dependentMemCell, params object[] parameters)
        {
            if (parameters.Length == 0)
                return TargetType.None;

            // parameters[0] must be a Slider or null. Any other type makes this cast throw
            // InvalidCastException.
            Slider targetSlider = (Slider)parameters[0];

            var targetVal = NumericConverter.Convert(sendingMemCell.Value);
            // A ComboBox sender uses the raw integer. Any other sender is scaled down by 1000, so
            // a stored value of 2500 becomes 2.5.
            var myValue = sender.GetType() == typeof(ComboBox)
                ? (double)NumericConverter.Convert(sendingMemCell.Value)
                : NumericConverter.Convert(sendingMemCell.Value) / 1000d;



            // Values are compared within 1e-10 because myValue can be a scaled double.
            var sResult = from p in _configParams where Math.Abs(p.MyValue - myValue) < 1e-10 || p.MyValue == -1 select p;
            // Materialises the query once, so Any and First below do not run it twice.
            var matchingParams = sResult as ValueParams<int, int>[] ?? sResult.ToArray();

            if (!matchingParams.Any())
                return TargetType.None;

            var configParam = matchingParams.First();

            TargetType targetType;
            // With only a slider given, the type comes from the config entry ("max" gives Max,
            // anything else Min) and is stored on the parent. A second parameter overrides that
            // and must be a TargetType.
            if (parameters.Length == 1)
            {
                targetType = configParam.Config.Equals("max") ? TargetType.Max : TargetType.Min;
                _parent.GroupTargetType = targetType;
            }
            else
            {
                targetType = (TargetType)parameters[1];
            }

            // The group target type has already been stored at this point, so it changes even when
            // no slider is given.
            if (targetSlider == null)
                return TargetType.None;

            switch (targetType)
            {
                case TargetType.Min:
                    // A TargetValue of -1 means the sender's own value is the limit. For example,
                    // myValue 2.5 with a slider at 4 lowers the slider to 2.5.
                    var newVal = configParam.TargetValue == -1 ? myValue : configParam.TargetValue;
                    try
                    {
                        // The log casts sender to Slider. For a ComboBox sender that cast throws,
                        // and the catch only logs the message, so the update below still runs.
                        Debug.WriteLine("Ustawiam z Fid=" + ((MEMCellData)((Slider)sender).DataContext).Id + ", value=" + myValue + ", newValue=" + newVal + " and targetValue=" + targetSlider.Value + " and targetId=" + ((MEMCellData)targetSlider.DataContext).Id + " and if=" + (targetSlider.Value > newVal));
                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine(e.Message);
                    }
                    if (targetSlider.Value > newVal)
                    {
                        targetSlider.Value = newVal;
                    }
                    break;

                case TargetType.Max:
                    double newMaxVal = configParam.TargetValue == -1 ? myValue : configParam.TargetValue;

                    // Raises the slider only when it is at or below the limit. For example, a
                    // limit of 3 moves a slider at 2 up to 3 and leaves one at 5 alone.
                    if (targetSlider.Value <= newMaxVal)
                    {
                        targetSlider.Value = newMaxVal;
                    }

                    break;
            }

            return targetType;
        }

        private static TargetType SetSliderWidth(object[] parameters, TargetType targetType, Slider targetSlider)
        {
            if (parameters.Length < 3 || parameters[2] == null)
                return targetType;

            var widthScaleFactor = (targetSlider.Maximum - targetSlider.Minimum) / targetSlider.Maximum;
            var targetWidth = (double)parameters[2];

            targetSlider.MaxWidth = widthScaleFactor * targetWidth;
            targetSlider.Width = widthScaleFactor * targetWidth;
            return targetType;
        }
    }

    /// <summary>
    /// Helper class for converting memcell byte[] into integers
    /// </summary>
    internal sealed class NumericConverter
    {
        /// <summary>
        /// Converts byte / 2-byte / 4-byte array into signed int
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int Convert(byte[] value)
        {
            int toReturn = 0;
            // A null array yields 0.
            if (value != null)
            {
                switch (value.Length)
                {
                    case 1:
                        // A single byte is read unsigned, so 255 stays 255.
                        toReturn = value[0];
                        break;

                    case 2:
                        // Two bytes are read as a signed Int16 and sign-extended, so {0xFF, 0xFF}
                        // gives -1.
                        toReturn = BitConverter.ToInt16(value, 0);
                        break;

                    default:
                        // Reads the first four bytes. Arrays of length 0 or 3 throw, and bytes
                        // past the fourth are ignored.
                        toReturn = BitConverter.ToInt32(value, 0);
                        break;
                }
            }
            return toReturn;
        }
    }
}
