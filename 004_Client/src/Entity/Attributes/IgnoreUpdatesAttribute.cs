using System;
namespace Entity.Attributes {
    /// <summary>
    /// Marks a settings member that updates should leave alone.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class IgnoreUpdatesAttribute : Attribute {
    }
}
