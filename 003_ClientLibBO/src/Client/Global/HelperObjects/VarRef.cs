namespace Client.Global.HelperObjects;

/// <summary>
/// A stand-in reference to a variable or property, read and written through the given functions.
/// </summary>
public class VarRef<T>
{
    private readonly Func<T> getter;
    private readonly Action<T> setter;

    public VarRef(Func<T> get, Action<T> set)
    {
        getter = get;
        setter = set;
    }

    public T Value
    {
        get => getter();
        set => setter(value);
    }
}
