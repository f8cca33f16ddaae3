using System.Text.Json;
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

    public string Posts => Path.Combine(Data, "posts.json");

    /// <summary>Puts a post dated after all others on the site; returns the file as it was, to write back.</summary>
    public string AddNewestPost(int id, string title, string content = "")
    {
        var saved = File.ReadAllText(Posts);
        File.WriteAllText(Posts, $"[{{\"id\": {id}, \"date\": \"2025-04-01T09:00:00\", \"slug\": \"new-{id}\", \"title\": {JsonSerializer.Serialize(title)}, " +
            $"\"content\": {JsonSerializer.Serialize(content)}, \"author\": 3, \"categories\": [3]}}," + saved.TrimStart()[1..]);
        return saved;
    }

    /// <summary>Runs a command with a page size above 100, which the site refuses, so the posts it asks for fail to load.</summary>
    public string WithRefusedPageSize(string command)
    {
        Wordpress.Helpers.Function.Pref.Edit()!.PutInt("PostLimits", 200).Apply();
        try
        {
            return Phone.Do(command);
        }
        finally
        {
            Wordpress.Helpers.Function.Pref.Edit()!.Remove("PostLimits")!.Apply();
        }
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
