/*
 * Implements the dependency interface with no effect: SetDependentCell changes nothing and returns
 * TargetType.None.
 */
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;

namespace WELLERO.Model
{
    class TimerControlDependencyType : DepedendentCellConfig.IDependencyType
    {
        public TargetType SetDependentCell(object sender, MEMCellData sendingMemCell, MEMCellData dependentMemCell, params object[] parameters)
        {


            return TargetType.None;
        }
    }
}
