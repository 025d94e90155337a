/*
 * Declares the two DependencyType kinds and IRomObject, which reports its wanted RAM size and
 * fills a descriptor array from an offset, given dynamic ROM entries.
 */
using System.Collections.Generic;
using System.Windows;

namespace WELLERO.Model
{
    public enum DependencyType
    {
        PWMControl,
        TimerControl
    }

    public interface IRomObject
    {
        int DesiredRAMSize { get; }
        StandardROMObjectProperties StandardROMObjectProperties { get; }
        int FillRam(MemoryVectorCellDescriptor[] memory, int offset, List<DynamicRomEntry> dynamicRom);
        IRomObject FinishCreation(IRomObject parent);
    }
}
