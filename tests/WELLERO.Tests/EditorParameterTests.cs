/*
 * Parses the parameter strings of the memory-cell editors (slider, float slider, combo box) and
 * the dependent-cell config strings. It checks the values read, the rejected forms and their
 * exceptions, and what the Modbus constant action writes.
 */
using WELLERO.Helpers;
using WELLERO.Model;
using Xunit;

namespace WELLERO.Tests
{
    public class EditorParameterTests
    {
        [Fact]
        public void SliderAndComboReadRangeItemsAndDefault()
        {
            // "min; max; frequency[default]" reads as 10, 90, 5 and 20; spaces after semicolons
            // are allowed.
            var slider = new MemCellEditorParametersHelper.Slider("10; 90; 5[20]");
            Assert.Equal(new[] { 10, 90, 5, 20 }, new[] { slider.Minimum, slider.Maximum, slider.Frequency, slider.DefaultValue });

            // Items are split on semicolons and trimmed; the bracketed item becomes the default
            // and also stays in the list.
            var combo = new MemCellEditorParametersHelper.ComboBox("1m; 2m;5m[2m]");
            Assert.Equal(new[] { "1m", "2m", "5m" }, combo.Items);
            Assert.Equal("2m", combo.DefaultValue);
            // Without brackets there is no default.
            Assert.False(new MemCellEditorParametersHelper.FloatSlider("0.5;1.5;0.1").HasDefaultValue);
        }

        /// <summary>
        /// A non-number default, empty brackets and a missing third field each throw, tagged with
        /// the SliderValue editor type.
        /// </summary>
        [Theory]
        [InlineData("0;100;1[x]")]
        [InlineData("0;100[]")]
        [InlineData("0;100")]
        public void BadSliderParameterThrows(string parameter)
        {
            var ex = Assert.Throws<MemCellEditorParameterException>(() => new MemCellEditorParametersHelper.Slider(parameter));
            Assert.Equal(MemCellValueEditorTypes.SliderValue, ex.EditorType);
        }

        [Fact]
        public void PwmConfigReadsCellAndGroups()
        {
            // The second field, 12, is the dependent cell and the third names the action type; the
            // bracketed groups after it must parse without error.
            var cell = new MEMCellData { DependentCellsConfig = "1;12;PWMControl;[5:10:max][current:0:min];[max,3:100,4:0]" };
            cell.ParseDependentCellsConfig();

            Assert.Equal(12, cell.DependendencyConfig.CellNo);
            Assert.Equal(DepedendentCellConfig.DependencyType.PWMControl, cell.DependendencyConfig.Type);
            Assert.NotNull(cell.DependendencyConfig.Action);
        }

        /// <summary>
        /// With first field 1, From targets Max and To targets Min; first field 2 gives None either
        /// way.
        /// </summary>
        [Theory]
        [InlineData("1;3;TimerControl;From", TargetType.Max)]
        [InlineData("1;3;TimerControl;To", TargetType.Min)]
        [InlineData("2;3;TimerControl;From", TargetType.None)]
        public void TimerConfigSetsTheGroupTarget(string config, TargetType target)
        {
            Assert.Equal(target, new DepedendentCellConfig(config).GroupTargetType);
        }

        [Fact]
        public void ModbusConstActionEncodesTextForTheSubType()
        {
            var sending = new MEMCellData { SubType = MemCellSubType.S16 };
            var dependent = new MEMCellData();
            // Under subtype S16 the text "-2" is written as the two little-endian bytes FE FF.
            new DepedendentCellConfig("1;3;ModbusConst;x").Action.SetDependentCell("-2", sending, dependent);
            Assert.Equal(new byte[] { 0xFE, 0xFF }, dependent.Value);
        }

        [Fact]
        public void UnknownActionThrows()
        {
            // "Cell" is not a known action name, so construction throws ArgumentException.
            Assert.Throws<System.ArgumentException>(() => new DepedendentCellConfig("1;3;Cell;x"));
        }
    }
}
