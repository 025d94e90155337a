using System;
using WELLERO.Model;

namespace WELLERO.Helpers
{
    /// <summary>
    /// Thrown when a cell's editor parameter text cannot be parsed for its editor.
    /// </summary>
    public class MemCellEditorParameterException : Exception
    {
        public MemCellEditorParameterException(string message) : base(message) { }
        public MemCellEditorParameterException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// The editor the parameter was read for.
        /// </summary>
        public MemCellValueEditorTypes EditorType { get; set; }

        /// <summary>
        /// The parameter text that failed.
        /// </summary>
        public string EditorValue { get; set; }
    }
}
