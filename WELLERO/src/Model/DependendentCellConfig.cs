/*
 * Parses a semicolon-separated dependent-cell configuration string into an action object, a cell
 * number and a dependency type, and for PWM control also into lists of max and min group values.
 * The constructor does all parsing. SetGroupValues later writes one of those group lists onto WPF
 * sliders by matching cell ids. The lists are filled only in the constructor, so the group values
 * a caller can apply are fixed once the object is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;


namespace WELLERO.Model
{
    [Serializable]
    public class DepedendentCellConfig
    {
        public IDependencyType Action { get; set; }

        public int CellNo { get; set; }

        public DependencyType Type { get; private set; }

        public TargetType GroupTargetType { get; set; }

        #region newInit
        private readonly List<GroupConfig> _configMax = new List<GroupConfig>();

        private readonly List<GroupConfig> _configMin = new List<GroupConfig>();

        /// <summary>
        /// Expected layout is kind;cellNo;action;config[;groups]. With fewer than two fields, or a
        /// kind other than 1, the object keeps its default values.
        /// </summary>
        public DepedendentCellConfig(string dependentCellsConfig)
        {
            if (dependentCellsConfig == null)
            {
                return;
            }

            var splitted = dependentCellsConfig.Split(';');


            GroupTargetType = TargetType.None;

            if (splitted.Length <= 1) return;
            var type = splitted[0];

            // int.Parse throws FormatException when the kind field is not numeric.
            if (int.Parse(type) != 1) return;

            var cellNo = splitted[1];
            var action = splitted[2];
            CellNo = int.Parse(cellNo);

            var fullConfig = splitted[3];

            // Splitting on "][" leaves a leading "[" on the first entry and a trailing "]" on the
            // last. The PWM branch strips both before use.
            var sarr = fullConfig.Split(new[] {"]["},
                StringSplitOptions.RemoveEmptyEntries);

            switch (action)
            {
                case "PWMControl":
                    // Each entry of the form a:b:c becomes one ValueParams. For example
                    // "[10:20:x]" gives MyValue 10, TargetValue 20 and Config "x". A first field
                    // of "current" makes MyValue -1.
                    var configParams = sarr
                        .Select(config => config.Replace("[", ""))
                        .Select(gconf => gconf.Replace("]", ""))
                        .Select(gconf => gconf.Split(':'))
                        .Select(vals => new { vals, myVal = vals[0].Equals("current") ? -1 : int.Parse(vals[0]) })
                        .Select(a => new { a, targetVal = a.vals[0].Equals("current") ? -1 : int.Parse(a.vals[1]) })
                        .Select(a => new ValueParams<int, int>(a.a.myVal, a.targetVal, a.a.vals[2]))
                        .ToList();
                    Action = new PwmControlDependencyType(configParams, this);
                    Type = DependencyType.PWMControl;
                    break;
                case "ModbusConst":
                    Action = new ModbusContsDependencyType();
                    Type = DependencyType.ModbusConst;
                    break;
                case "TimerControl":
                    Action = new TimerControlDependencyType();
                    Type = DependencyType.TimerControl;
                    // For TimerControl the fourth field selects Max when it equals "From" and Min
                    // otherwise.
                    GroupTargetType = splitted[3] == "From" ? TargetType.Max : TargetType.Min;
                    break;
                default:
                    throw new ArgumentException("Configured value is not recognised");
            }

            var tempLength = splitted.Length;

            // grupy zależnych komórek
            if (tempLength <= 4) return;

            // Group lists are read only for PWMControl and only when a fifth field exists.
            if (Type != DependencyType.PWMControl) return;

            // For example "[max,3:100,4:90][min,3:0]" adds (3,100) and (4,90) to _configMax and
            // (3,0) to _configMin. Group kinds other than "max" or "min" are skipped.
            var dep = splitted[4];
            var groups = dep.Split(new[] { "][" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in groups)
            {
                var gr = item.Replace("[", "");
                gr = gr.Replace("]", "");
                var ar = gr.Split(',');
                var type2 = ar[0]; //  max lub min
                for (var j = 1; j < ar.Length; j++)
                {
                    var inside = ar[j].Split(':');
                    var cellId = int.Parse(inside[0]);
                    var value = int.Parse(inside[1]);
                    switch (type2)
                    {
                        case "max":
                            _configMax.Add(new GroupConfig { CellId = cellId, Value = value });
                            break;
                        case "min":
                            _configMin.Add(new GroupConfig { CellId = cellId, Value = value });
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Wartości zależnych komórek nie przechodzą przez morfologię. Tutaj wywołanie bez efektu ubocznego.
        /// </summary>
        public void SetGroupValues(TargetType targetType, List<Slider> sliders)
        {
            // A Max target applies _configMax and a Min target applies _configMin. Any other
            // target changes nothing.
            if (targetType == TargetType.Max)
            {
                foreach (var config in _configMax)
                {
                    // Each slider's DataContext must cast to MEMCellData, otherwise the cast
                    // throws. When several sliders share an id, only the first one is set. A cell
                    // id with no matching slider is skipped.
                    var slider = sliders.Where(p => ((MEMCellData)p.DataContext).Id == config.CellId).ToArray();
                    if (!slider.Any())
                        continue;
                    var depMemCell = (MEMCellData)slider.First().DataContext;
                    slider.First().Value = config.Value;
                }
            }
            else if (targetType == TargetType.Min)
            {
                foreach (var config in _configMin)
                {
                    var slider = sliders.Where(p => ((MEMCellData)p.DataContext).Id == config.CellId).ToArray();
                    if (!slider.Any())
                        continue;
                    var depMemCell = (MEMCellData)slider.First().DataContext;
                    slider.First().Value = config.Value;
                }
            }
        }
        #endregion

        /// <summary>
        /// The constructor assigns only PWMControl, ModbusConst and TimerControl.
        /// </summary>
        public enum DependencyType
        {
            PWMControl,
            ModbusConst,
            TimerControl,
            Cell,
            CellVEClass
        }

        /// <summary>
        /// Implemented by the action objects the constructor stores in Action.
        /// </summary>
        public interface IDependencyType
        {
            TargetType SetDependentCell(object sender,MEMCellData sendingMemCell, MEMCellData dependentMemCell,
                params object[] parameters);
        }
    }

    /// <summary>
    /// Pairs a cell id with the slider value that SetGroupValues writes for it.
    /// </summary>
    internal class GroupConfig
    {
        public int CellId;

        public int Value;
    }

    /// <summary>
    /// Holds one parsed PWM rule: the own value, the target value and the remaining config text.
    /// </summary>
    public class ValueParams<T, TR>
    {
        public T MyValue;
        public TR TargetValue;
        public string Config;

        public ValueParams(T myValue, TR targetValue, string config)
        {
            MyValue = myValue;
            TargetValue = targetValue;
            Config = config;
        }
    }
}
