using System;
namespace Entity.Attributes {
    /// <summary>
    /// Marks the data type that holds a window's current settings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class CurrentSettingsDataAttribute : Attribute {
    }
}
