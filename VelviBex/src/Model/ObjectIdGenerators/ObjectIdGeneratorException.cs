namespace VelviBex.Model.ObjectIdGenerators
{
    using System;

    /// <summary>
    /// Base of the exceptions thrown by the object ID generators; names the generator and the ID
    /// asked for.
    /// </summary>
    public abstract class ObjectIdGeneratorException : Exception
    {
        protected ObjectIdGeneratorException(string message) : base(message)
        {
        }

        public string GeneratorName { get; set; }

        public int RequestedId { get; set; }
    }

    /// <summary>
    /// Thrown when a generator has no free ID left.
    /// </summary>
    public class NoFreeIdException : ObjectIdGeneratorException
    {
        public NoFreeIdException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when an ID to reserve is already in use or outside the generator's range.
    /// </summary>
    public class IdNotAvailableException : ObjectIdGeneratorException
    {
        public IdNotAvailableException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when an ID returned to the pool was not in use.
    /// </summary>
    public class IdNotUsedException : ObjectIdGeneratorException
    {
        public IdNotUsedException(string message) : base(message)
        {
        }
    }
}
