/*
 * Marker attribute with no members, applicable to properties only.
 */
using System;
namespace Entity.Attributes {
    [AttributeUsage(AttributeTargets.Property)]
    public class MappableIgnoreAttribute : Attribute {
    }
}
