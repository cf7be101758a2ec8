/*
 * Marker attribute with no members, applicable to classes only.
 */
using System;
namespace Entity.Attributes {
    [AttributeUsage(AttributeTargets.Class)]
    public class MappableAttribute : Attribute {
    }
}
