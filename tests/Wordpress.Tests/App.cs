using Device;
using Servers;

namespace Wordpress.Tests;

/// <summary>The server stand-ins and one phone with the app installed, shared by the tests (the host is one per process).</summary>
public sealed class App : IDisposable
{
    private readonly Running _servers;
    public Phone Phone { get; }
    public string Data { get; }

    public App()
    {
        // A copy of the servers' data, so that a test can add a post to the site.
        Data = Directory.CreateTempSubdirectory("wordpress-tests-data-").FullName;
        foreach (var file in Directory.GetFiles(StandInServers.DefaultDataDir)) File.Copy(file, Path.Combine(Data, Path.GetFileName(file)));
        _servers = StandInServers.Start(Data);
        _servers.UseInThisProcess();
        Phone = new Phone(typeof(Resource).Assembly.Location, Path.Combine(Path.GetTempPath(), "wordpress-tests-" + Guid.NewGuid().ToString("N")));
    }

    /// <summary>Opens the drawer with the toolbar's home button and runs a command in it.</summary>
    public string Drawer(string command)
    {
        Phone.Do("tap home");
        return Phone.Do(command);
    }

    public void Dispose()
    {
        _servers.Stop();
        Directory.Delete(Data, true);
    }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<App>;
