using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Client.Communication;
using Client.Communication.Configurations;
using Client.Communication.DTOs;
using Client.Communication.EndPoints;
using Client.Communication.ProtocolChannel;
using Client.Helpers;
using Client.Providers;
using Client.Providers.Interfaces;
using Client.Tests;
using Microsoft.Extensions.DependencyInjection;

namespace Client.UI.Tests;

// The program's own start code short of WPF: the providers App() registers and the logout Bootstrapper sends.
[Collection("NetMQ")]
public class StartTests
{
    private static readonly Func<string, IProvider> Provider = ProviderLookup();

    // Register() names the WPF services (its JIT needs WindowsBase), so the container is built from its WPF-free
    // part: the provider scan and the lookup it registers, with the map Register() fills once the container is built.
    private static Func<string, IProvider> ProviderLookup()
    {
        var services = new ServiceCollection();
        typeof(DependencyServicesHelper).GetMethod("RegisterRequiredProviders", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { services });
        var container = services.BuildServiceProvider();
        typeof(DependencyServicesHelper).GetField("_providers", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, container.GetServices<IProvider>().ToDictionary(provider => provider.ProviderID));
        return container.GetRequiredService<Func<string, IProvider>>();
    }

    // The IDs as Bootstrapper.InitializeProviders asks for them, read from its source.
    private static IEnumerable<string> AskedIds([CallerFilePath] string here = null) =>
        Regex.Matches(File.ReadAllText(Path.Combine(Path.GetDirectoryName(here), "../../009_Client/src/Bootstrapper.cs")), @"_provider\.Invoke\(""(\w+)""\)")
            .Select(match => match.Groups[1].Value);

    [Fact]
    public void The_container_finds_every_provider_the_bootstrapper_asks_for()
    {
        Assert.Equal(47, AskedIds().Count());
        Assert.All(AskedIds(), id => Assert.Equal(id, Provider(id).ProviderID));
    }

    [Fact]
    public void Logout_sends_the_shutdown_request_to_the_logon_server()
    {
        using var peers = new Peers();
        var requests = new BlockingCollection<LogonRequestDTO>();
        var logon = new RequestPullEndPointConfiguration<string, LogonRequestDTO, LogonResponseDTO>
        {
            EndPointType = typeof(RequestPullEndPoint<string, LogonRequestDTO, LogonResponseDTO>), Name = "Logon", ProtocolChannel = ProtoBufChannel.Instance,
            QueryEndPoint = peers.Serve<LogonRequestDTO, LogonResponseDTO>(ProtoBufChannel.Instance, request =>
            {
                requests.Add(request);
                return new LogonResponseDTO { QueryKey = request.QueryKey, Status = Status.OK };
            }),
            QueyTimeout = TimeSpan.FromSeconds(2), HeartbeatIntervalStr = "00:00:20", HeartbeatTimeoutStr = "00:00:40",
            RequestsKeySelectorStr = "it.QueryKey", ResponcesKeySelectorStr = "it.QueryKey"
        };
        EndPointManager.Instance.Initialize(logon);
        peers.Add(() => EndPointManager.Instance.RemoveEndPoint("Logon"));
        var provider = Provider("Logon");
        Assert.True(provider.Initialize(EndPointManager.Instance));
        GlobalProvider.Instance.AddProvider(provider);

        // Its constructor only keeps the services; the logout needs none of them.
        new Bootstrapper(null, null, null, null, null, null, null, null).LogoutRequest();

        Assert.True(requests.TryTake(out var sent, TimeSpan.FromSeconds(5)));
        Assert.Equal("ShutDown", sent.RequestType);
        Assert.True(Guid.TryParse(sent.QueryKey, out _));
    }
}
