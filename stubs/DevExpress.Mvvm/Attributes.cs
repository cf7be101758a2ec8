// Stand-in for an unserved library, written from its callers: attributes read by the view-model factory and the code generator.
namespace DevExpress.Mvvm.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class POCOViewModelAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a virtual get-only service property; the factory's subclass looks the service up
    /// with this search mode.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ServicePropertyAttribute : Attribute
    {
        public ServiceSearchMode SearchMode { get; set; }
    }
}

namespace DevExpress.Mvvm.CodeGenerators
{
    // Allowed twice: a partial class may carry it on more than one of its parts.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class GenerateViewModelAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class GeneratePropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class GenerateCommandAttribute : Attribute
    {
    }
}
