/*
 * Declares an empty, sealed, internal marker attribute for classes, structs, enums, interfaces and
 * delegates, not inherited by derived types.
 */
namespace Microsoft.CodeAnalysis
{
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct | System.AttributeTargets.Enum | System.AttributeTargets.Interface | System.AttributeTargets.Delegate, Inherited = false)]
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
