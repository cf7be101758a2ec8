using System.Dynamic;
using System.Reactive.Linq;
using Client.Global.Constants;
using Client.Global.Extensions;
using Client.UI.Managers;

namespace Client.UI.Tests;

// Jobs of the start, the exit and the window links that run through 007's managers without a window.
[Collection("NetMQ")]
public class SessionJobTests
{
    private static string TempDirectory() => Directory.CreateTempSubdirectory().FullName;

    // Remembering the last login: the exit writes user and booth to User/UserLog.xml, and the next start offers them;
    // a damaged file leaves the user of the current session.
    [Fact]
    public void The_last_login_is_written_at_exit_and_offered_at_the_next_start()
    {
        var directory = TempDirectory();
        var path = ProfilePersistenceManager.lastLoginFilePath;
        ProfilePersistenceManager.lastLoginFilePath = Path.Combine(directory, "User", "UserLog.xml");
        try
        {
            Session.LogIn("u9", "B9");
            ProfilePersistenceManager.Instance.SerializeLastLogin();
            Session.Start();

            new ProfilePersistenceManager();
            Assert.Equal(("u9", "B9"), (ProfilePersistenceManager.loginData.User, ProfilePersistenceManager.loginData.Booth));

            File.WriteAllText(ProfilePersistenceManager.lastLoginFilePath, "<LoginData><User>");
            new ProfilePersistenceManager();
            Assert.Equal((Session.User, Session.Booth), (ProfilePersistenceManager.loginData.User, ProfilePersistenceManager.loginData.Booth));
        }
        finally
        {
            Session.Start();
            ProfilePersistenceManager.lastLoginFilePath = path;
            Directory.Delete(directory, true);
        }
    }

    // Profiles and custom views: the start indexes the profile files of the program directory by name; a custom view
    // is read from the one of its key (the XAML parsing after it needs WPF).
    [Fact]
    public void A_custom_view_is_read_from_the_profile_file_of_its_name()
    {
        var directory = TempDirectory();
        File.WriteAllText(Path.Combine(directory, "OrderPad.xaml"), "<Grid />");
        File.WriteAllText(Path.Combine(directory, "Layout.json"), "{}");
        var profiles = new FileProfileManager();

        profiles.Init(new[] { directory }, new[] { "*.txt", "*.xaml" });

        using (var view = new StreamReader(profiles.GetProfileAsStream("orderpad")))
            Assert.Equal("<Grid />", view.ReadToEnd());
        Assert.Null(profiles.GetProfileAsStream("Layout"));
        Directory.Delete(directory, true);
    }

    // A profile read without a type gives the element its file holds.
    [Fact]
    public void A_profile_read_without_a_type_gives_the_element_of_its_file()
    {
        var directory = TempDirectory();
        File.WriteAllText(Path.Combine(directory, "OrderPad.xaml"), "<Grid Name=\"Pad\" />");
        var profiles = new FileProfileManager();

        profiles.Init(new[] { directory }, new[] { "*.xaml" });

        Assert.Equal("Pad", (profiles.GetProfile("OrderPad") as System.Xml.XmlElement)?.GetAttribute("Name"));
        Directory.Delete(directory, true);
    }

    // The chart's saved intervals: one saved again under the same key is refused and kept once.
    [Fact]
    public void A_chart_interval_saved_again_under_its_key_is_refused()
    {
        // ChartSettings' constructor reads the packages, which needs WPF; AddInterval reads only the stored array.
        var chart = (Client.UI.Settings.ChartSettings)System.Runtime.CompilerServices.RuntimeHelpers
            .GetUninitializedObject(typeof(Client.UI.Settings.ChartSettings));
        chart.IntervalJsonArray = "[]";

        Assert.False(chart.AddInterval("{\"key\":\"5m\",\"label\":\"5 minutes\"}"));
        Assert.True(chart.AddInterval("{\"key\":\"5m\",\"label\":\"5 minutes\"}"));
        Assert.Equal("[{\"key\":\"5m\",\"label\":\"5 minutes\"}]", chart.IntervalJsonArray);
    }

    private static ExpandoObject Symbol(string symbol) => new { Symbol = symbol }.ToExpando();

    private static List<string> Follow(IObservable<ExpandoObject> group, List<IDisposable> windows)
    {
        var symbols = new List<string>();
        windows.Add(group.Subscribe(data => symbols.Add(data.GetValue<string>("Symbol"))));
        return symbols;
    }

    // Linking windows by colour: a symbol published in a colour reaches the windows of that colour only, and a window
    // joining later starts with it.
    [Fact]
    public void Windows_linked_by_a_colour_follow_the_symbol_published_in_it()
    {
        var links = new LinkedWindowManager();
        var windows = new List<IDisposable>();
        var red = Follow(links.SubscribeLinkedWindow(LinkColorConstants.WindowLink_Red), windows);
        var blue = Follow(links.SubscribeLinkedWindow(LinkColorConstants.WindowLink_Blue), windows);

        links.PublishLinkedWindowData(LinkColorConstants.WindowLink_Red, Symbol("IBM"));

        Assert.Equal(new[] { "Default", "IBM" }, red);
        Assert.Equal(new[] { "Default" }, blue);
        Assert.Equal(new[] { "IBM" }, Follow(links.SubscribeLinkedWindow(LinkColorConstants.WindowLink_Red), windows));
        windows.ForEach(window => window.Dispose());
    }

    // The rules the links rest on: a window's own symbol goes to its group only while the group has none, an
    // unknown colour is the no-colour group, and a group is reset once its last window has left.
    [Fact]
    public void A_group_keeps_its_symbol_while_linked_and_is_reset_when_its_last_window_leaves()
    {
        var links = new LinkedWindowManager();
        var windows = new List<IDisposable>();
        var green = Follow(links.SubscribeLinkedWindow(LinkColorConstants.WindowLink_Green), windows);

        links.CheckLinkSubscribeWindowConditions(LinkColorConstants.WindowLink_Green, "MSFT");
        links.CheckLinkSubscribeWindowConditions(LinkColorConstants.WindowLink_Green, "ORCL");
        links.PublishLinkedWindowData("#FF123456", Symbol("AMZN"));

        Assert.Equal(new[] { "Default", "MSFT" }, green);
        Assert.Equal("AMZN", links.SubscribeLinkedWindow(LinkColorConstants.WindowLink_NoColor).FirstAsync().Wait().GetValue<string>("Symbol"));
        links.UnsubcribeLinkedWindow(LinkColorConstants.WindowLink_Green);
        Assert.Equal(2, green.Count);
        windows.ForEach(window => window.Dispose());
        links.UnsubcribeLinkedWindow(LinkColorConstants.WindowLink_Green);
        Assert.Equal("Default", links.SubscribeLinkedWindow(LinkColorConstants.WindowLink_Green).FirstAsync().Wait().GetValue<string>("Symbol"));
    }
}
