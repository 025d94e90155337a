using System.Collections.Generic;

namespace PCBConnection
{
    /// <summary>
    /// The initial PCB connection config class made of a string to string dictionary.
    /// </summary>
    public class PCBConnectionConfig : Dictionary<string, string> { }
}
