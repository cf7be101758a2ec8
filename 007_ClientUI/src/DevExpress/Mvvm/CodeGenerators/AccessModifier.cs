/*
 * Enumerates C# access levels, including the two combined protected forms.
 */
namespace DevExpress.Mvvm.CodeGenerators {
    internal enum AccessModifier {
        Public,
        Private,
        Protected,
        Internal,
        ProtectedInternal,
        PrivateProtected
    }
}
