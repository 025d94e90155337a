/*
 * Parses the sender as text and writes it into the dependent memory cell as bytes. The numeric
 * type is chosen by the sending cell's subtype: U16, U32, S16, S32 or FLOAT. It never sets a
 * target type and ignores parameters.
 */
using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals;
using Utils;
using System;
using System.Windows;
using System.Windows.Controls;

namespace WELLERO.Model
{
    class ModbusContsDependencyType : DepedendentCellConfig.IDependencyType
    {
        public TargetType SetDependentCell(object sender, MEMCellData sendingMemCell, MEMCellData dependentMemCell,
        params object[] parameters)
        {
            TargetType targetType = TargetType.None;

            // A non-string sender gives null here, and Parse then throws ArgumentNullException.
            // Text that is not a valid number throws FormatException.
            var value = sender as string;

            switch (sendingMemCell.SubType)
            {
                case MemCellSubType.U16:
                    dependentMemCell.Value = BitConverter.GetBytes(ushort.Parse(value));
                    break;
                case MemCellSubType.U32:
                    dependentMemCell.Value = BitConverter.GetBytes(uint.Parse(value));
                    break;
                case MemCellSubType.S16:
                    dependentMemCell.Value = BitConverter.GetBytes(short.Parse(value));
                    break;
                case MemCellSubType.S32:
                    dependentMemCell.Value = BitConverter.GetBytes(int.Parse(value));
                    break;
                case MemCellSubType.FLOAT:
                    dependentMemCell.Value = BitConverter.GetBytes(float.Parse(value));
                    break;

                // Other subtypes leave the dependent cell unchanged.
                default:
                    break;
            }

            return targetType;
        }
    }
}
