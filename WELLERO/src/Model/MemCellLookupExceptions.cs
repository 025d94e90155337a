using System;

namespace WELLERO.Model
{
    /// <summary>
    /// Thrown when more than one cell of an element has the searched name.
    /// </summary>
    public class MemCellNameDuplicatedException : Exception
    {
        public MemCellNameDuplicatedException(string message) : base(message) { }

        public string SearchedCellName { get; set; }
    }

    /// <summary>
    /// Thrown when no cell of an element has the searched name.
    /// </summary>
    public class MemCellNotExistException : Exception
    {
        public MemCellNotExistException(string message) : base(message) { }

        public string SearchedCellName { get; set; }
    }

    /// <summary>
    /// Thrown when a byte offset does not fall on the start of a cell.
    /// </summary>
    public class InvalidOffsetException : Exception
    {
        public InvalidOffsetException(string message) : base(message) { }

        public int Offset { get; set; }
    }
}
