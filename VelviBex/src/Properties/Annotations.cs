using System;

namespace VelviBex.Annotations
{
    /// <summary>
    /// Marks a method that raises PropertyChanged for the property named by its string argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
