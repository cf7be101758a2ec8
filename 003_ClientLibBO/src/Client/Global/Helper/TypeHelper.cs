using System.Reflection;

namespace Client.Global.Helper;

public static class TypeHelper
{
    /// <summary>
    /// The concrete classes of the assemblies, public or not, that can be used as baseType.
    /// </summary>
    public static IEnumerable<Type> GetTypeInfosFromAssemblesOfType(Assembly[] assemblies, Type baseType)
    {
        return assemblies.SelectMany(a => a.GetTypes())
            .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && baseType.IsAssignableFrom(t));
    }
}
