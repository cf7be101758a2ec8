/*
 * Writes appsettings.json into the program's base directory and checks that a new
 * AppConfigurationService reads each of its keys back as the string stored there.
 */
using Shared.WPF.Services;

namespace Client.UI.Tests;

public class AppConfigurationServiceTests
{
    [Fact]
    public void ReadsTheSettingsFileBesideTheProgram()
    {
        // The file is written before the service is constructed, and each run overwrites the
        // previous one.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"),
            "{ \"ConfigServer\": \"tcp://127.0.0.1:5001|tcp://127.0.0.1:5002\", \"ApplicationType\": \"Equity\", \"IsAutoupdaterAllowed\": \"false\" }");

        var configuration = new AppConfigurationService();

        Assert.Equal("tcp://127.0.0.1:5001|tcp://127.0.0.1:5002", configuration["ConfigServer"]);
        Assert.Equal("Equity", configuration["ApplicationType"]);
        // The flag is stored as the text "false", so Convert.ToBoolean has to parse it.
        Assert.False(Convert.ToBoolean(configuration["IsAutoupdaterAllowed"]));
    }
}
