using System.Xml.Serialization;
using Client.UI.Data;
using Client.UI.Managers;
using Client.UI.Settings;
using Client.UI.ViewModels;

namespace Client.UI.Tests;

// The market ticker settings and the position ticker's colours: the files their settings windows write next to the
// program for the trader (whose booth and user the servers' session holds). The windows need WPF.
[Collection("NetMQ")]
public class TickerTests : IClassFixture<UIServers>
{
    private static readonly string Folder = AppContext.BaseDirectory;

    // The strips that read both files (TickersControlViewModel, AskBidLastTickersControlViewModel) set WPF brushes in
    // the same method, which cannot be compiled here; the internal TickerXMLReader is read as they read it.
    [Fact]
    public void A_market_ticker_is_saved_for_the_trader_and_the_ticker_types_are_read_from_the_programs_folder()
    {
        var types = Path.Combine(Folder, "MktTickerTypeConfiguration.xml");
        var readTypes = () => (List<MktTickerType>)typeof(MktTickerType).Assembly.GetType("Client.UI.Data.TickerXMLReader")!.GetMethod("Deserialize")!.Invoke(null, null);
        var ticker = new MktTickerSettings { TickerName = "T12", TickerType = "Last/Close" };
        try
        {
            using (var file = File.Create(types))
                new XmlSerializer(typeof(List<MktTickerType>)).Serialize(file, new List<MktTickerType> { new() { TickerName = "Last/Close", CalculationReq = true, TickerFields = new() { "Last", "Close" } } });
            // As MktTickerSettingViewModel saves it.
            MktTickerSettingManager.Instance.Add(ticker);
            MktTickerSettingManager.Serialize();

            Assert.True(File.Exists(Path.Combine(Folder, "MktTickerSettings", UIServers.Booth, "trader12", "MktTickerSettings.xml")));
            Assert.Equal(("T12", "Last/Close"), (MktTickerSettingManager.Deserialize().Single().TickerName, MktTickerSettingManager.Deserialize().Single().TickerType));
            Assert.Equal(new[] { "Last", "Close" }, readTypes().Single(type => type.TickerName == "Last/Close").TickerFields);
            File.Delete(types);
            Assert.Empty(readTypes());
        }
        finally
        {
            MktTickerSettingManager.Instance.Remove(ticker);
            File.Delete(types);
            Directory.Delete(Path.Combine(Folder, "MktTickerSettings"), true);
        }
    }

    [Fact]
    public void Position_ticker_colours_saved_in_its_settings_are_written_for_the_next_start()
    {
        var file = Path.Combine(Folder, "TickerSettings.xml");
        try
        {
            var settings = TickerSettingsViewModel.Create();
            settings.posSettings.ProfitForeground = "#FF00FF00";

            // It writes the file, then refreshes the position ticker it was opened from, which needs WPF.
            Assert.Throws<NullReferenceException>(settings.PreSave);

            Assert.Contains("<ProfitForeground>#FF00FF00</ProfitForeground>", File.ReadAllText(file));
            Assert.Equal("#FF00FF00", PositionSymbolTickerViewModel.Create().ProfitForeground);
        }
        finally
        {
            File.Delete(file);
        }
    }
}
