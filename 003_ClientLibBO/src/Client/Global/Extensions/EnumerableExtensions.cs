/*
 * WhereNotNull filters lazily; ForEach runs the action at once on each item, in order.
 */
namespace Client.Global.Extensions;

public static class EnumerableExtensions
{
    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> items) where T : class => items.Where(x => x != null);

    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (T item in items)
            action(item);
    }
}
