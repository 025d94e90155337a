using System.Collections.Generic;
using System.Linq;

namespace VelviBex.Model
{
    /// <summary>
    /// The connections of one vector element. Each connection is held twice: on its input
    /// element in InputToOutputConnections (source = the input) and, with source and target
    /// swapped, on its output element in OutputToInputConnections. Both copies share one id.
    /// </summary>
    public class ConnectionDescriptor
    {
        public ConnectionDescriptor()
        {
            InputToOutputConnections = new List<MemCellsConnection>();
            OutputToInputConnections = new List<MemCellsConnection>();
        }

        /// <summary>
        /// Connections from an input of this element to an output of another.
        /// </summary>
        public List<MemCellsConnection> InputToOutputConnections { get; private set; }

        /// <summary>
        /// Connections from an output of this element to inputs of others.
        /// </summary>
        public List<MemCellsConnection> OutputToInputConnections { get; private set; }

        /// <summary>
        /// A copy of both lists, so callers may remove connections while walking it.
        /// </summary>
        public List<MemCellsConnection> AllConnections
        {
            get { return InputToOutputConnections.Concat(OutputToInputConnections).ToList(); }
        }
    }
}
