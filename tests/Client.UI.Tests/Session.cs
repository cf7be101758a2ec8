using System.Collections.ObjectModel;
using System.Dynamic;
using Client.Global.Extensions;
using Client.UI.Data;

namespace Client.UI.Tests;

// What the login dialog and the static-data load leave behind, for the tests that start after them (the dialog
// needs WPF, and the load ends in a WPF colour palette): user and booth in StaticData, the queries QueryGenerator
// builds for them, and rows of the lists the load fills.
internal static class Session
{
    public const string User = "u1", Booth = "B1";

    public static void Start() => LogIn(User, Booth);

    public static void LogIn(string user, string booth)
    {
        typeof(StaticData).GetProperty(nameof(StaticData.OriginatingUserDesc)).SetValue(StaticData.Instance, user);
        typeof(StaticData).GetProperty(nameof(StaticData.BoothID)).SetValue(StaticData.Instance, booth);
        lock (QueryGenerator.Instance)
            if (QueryGenerator.Instance.queryDatas.Count == 0)
                QueryGenerator.Instance.LoadData();
    }

    // Adds a row to the list behind a StaticData property (e.g. CmbBoothList); the returned action takes it out again.
    public static Action Seed(string list, object row)
    {
        var field = typeof(StaticData).GetField("c" + list[1..], System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var rows = (Collection<ExpandoObject>)field.GetValue(StaticData.Instance);
        var expando = row.ToExpando();
        rows.Add(expando);
        return () => rows.Remove(expando);
    }
}
