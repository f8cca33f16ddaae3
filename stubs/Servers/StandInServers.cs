// Stand-in for the Internet the app reaches: one HTTPS listener (Kestrel) answering for every host
// the app calls, a certificate for those names made at start-up, and an HTTP proxy on 127.0.0.1
// that relays CONNECT tunnels (and plain absolute-URI requests) to it.
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Servers;

/// <summary>Starts the stand-in servers, in this process.</summary>
public static class StandInServers
{
    /// <summary>Host names served besides the site's own (read from data/site.json).</summary>
    public static readonly string[] ServiceHosts =
        ["www.youtube.com", "youtube.com", "www.googleapis.com", "youtube.googleapis.com",
         "translate.googleapis.com", "timekora.com", "www.timekora.com"];

    public const string CaSubject = "CN=Stand-in Servers CA";

    /// <summary>stubs/Servers/data of the source tree this assembly was built from, else data/ beside it.</summary>
    public static string DefaultDataDir
    {
        get
        {
            var built = typeof(StandInServers).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(a => a.Key == "StandInDataDir")?.Value;
            if (built != null && Directory.Exists(built)) return built;
            var beside = Path.Combine(AppContext.BaseDirectory, "data");
            return Directory.Exists(beside) ? beside : Path.GetFullPath("data");
        }
    }

    /// <summary>
    /// Starts the servers: proxy on 127.0.0.1:<paramref name="proxyPort"/> (0: any free port), the
    /// certificate authority written as PEM to <paramref name="pemPath"/> (default: a file in the
    /// temp folder). <paramref name="log"/>, if given, gets one line per request.
    /// </summary>
    public static Running Start(string? dataDir = null, int proxyPort = 0, string? pemPath = null, TextWriter? log = null)
    {
        var data = new DataFiles(Path.GetFullPath(dataDir ?? DefaultDataDir));
        var hosts = new[] { data.SiteHost, "www." + data.SiteHost }.Concat(ServiceHosts).Distinct().ToArray();
        var (ca, leaf) = MakeCertificates(hosts);

        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = [], ContentRootPath = data.Dir });
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k =>
        {
            k.AllowHostHeaderOverride = true;
            k.Listen(IPAddress.Loopback, 0, o => o.UseHttps(leaf));
            k.Listen(IPAddress.Loopback, 0);
        });
        var app = builder.Build();
        var wordpress = new WordPress(data);
        var youtube = new YouTube(data);
        var translate = new Translate(data);
        var scores = new LiveScores(data);
        app.Run(async ctx =>
        {
            var host = ctx.Request.Host.Host.ToLowerInvariant();
            try
            {
                await (host switch
                {
                    _ when host == data.SiteHost || host == "www." + data.SiteHost => wordpress.Handle(ctx),
                    "www.youtube.com" or "youtube.com" or "www.googleapis.com" or "youtube.googleapis.com" => youtube.Handle(ctx),
                    "translate.googleapis.com" => translate.Handle(ctx),
                    "timekora.com" or "www.timekora.com" => scores.Handle(ctx),
                    _ => Http.Text(ctx, 421, $"No stand-in for host {host}\n"),
                });
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"stand-in servers: {ctx.Request.Method} {host}{ctx.Request.Path}{ctx.Request.QueryString}: {e}");
                if (!ctx.Response.HasStarted) await Http.Text(ctx, 500, "Stand-in server error: " + e.Message + "\n");
            }
            log?.WriteLine($"{ctx.Request.Method} {(ctx.Request.IsHttps ? "https" : "http")}://{ctx.Request.Host}{ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
        });
        app.StartAsync().GetAwaiter().GetResult();

        var ports = app.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>()
            .Features.Get<IServerAddressesFeature>()!.Addresses.Select(a => new Uri(a)).ToList();
        int httpsPort = ports.First(u => u.Scheme == "https").Port, httpPort = ports.First(u => u.Scheme == "http").Port;

        var proxy = new Proxy(proxyPort, httpsPort, httpPort, hosts, log);
        var ownPem = pemPath == null;
        pemPath = Path.GetFullPath(pemPath ?? Path.Combine(Path.GetTempPath(), $"stand-in-servers-{proxy.Port}.pem"));
        File.WriteAllText(pemPath, ca.ExportCertificatePem() + "\n");
        return new Running(app, proxy, new Uri($"http://127.0.0.1:{proxy.Port}"), pemPath, data.Dir, httpsPort, httpPort, ownPem);
    }

    // A certificate authority (what the PEM file holds) and a server certificate signed by it
    // with every host name as a SubjectAlternativeName.
    private static (X509Certificate2 Ca, X509Certificate2 Leaf) MakeCertificates(string[] hosts)
    {
        var from = DateTimeOffset.UtcNow.AddDays(-1);
        using var caKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var caReq = new CertificateRequest(CaSubject, caKey, HashAlgorithmName.SHA256);
        caReq.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        caReq.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        caReq.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(caReq.PublicKey, false));
        var ca = caReq.CreateSelfSigned(from, from.AddYears(2));

        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var req = new CertificateRequest("CN=" + hosts[0], key, HashAlgorithmName.SHA256);
        var san = new SubjectAlternativeNameBuilder();
        foreach (var h in hosts) san.AddDnsName(h);
        req.CertificateExtensions.Add(san.Build());
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
        req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
        req.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
        var serial = RandomNumberGenerator.GetBytes(12);
        serial[0] &= 0x7f;
        using var signed = req.Create(ca, from, from.AddYears(1), serial);
        using var withKey = signed.CopyWithPrivateKey(key);
        var leaf = X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pkcs12), null);
        return (ca, leaf);
    }
}

/// <summary>The running servers: where the proxy is, where the PEM is, and how to stop them.</summary>
public sealed class Running(WebApplication app, Proxy proxy, Uri proxyUri, string pemPath, string dataDir, int httpsPort, int httpPort,
    bool deletePemOnStop) : IDisposable
{
    private int _stopped;

    /// <summary>The proxy, e.g. http://127.0.0.1:41234 (the value for HTTPS_PROXY).</summary>
    public Uri ProxyUri { get; } = proxyUri;
    /// <summary>The certificate authority the server certificate chains to (the value for SSL_CERT_FILE).</summary>
    public string PemPath { get; } = pemPath;
    public string DataDir { get; } = dataDir;
    /// <summary>Kestrel's own loopback ports (the proxy relays to them).</summary>
    public int HttpsPort { get; } = httpsPort;
    public int HttpPort { get; } = httpPort;
    public WebProxy WebProxy => new(ProxyUri);

    /// <summary>
    /// Makes this process reach the stand-ins: sets HttpClient.DefaultProxy, adds the certificate
    /// authority to the user's trusted roots (the CurrentUser\Root store, taken out again by Stop),
    /// and sets HTTPS_PROXY and SSL_CERT_FILE for child processes. (SSL_CERT_FILE set from inside a
    /// process does not work for the process itself: .NET has loaded the roots by then.)
    /// </summary>
    public void UseInThisProcess()
    {
        HttpClient.DefaultProxy = WebProxy;
        Environment.SetEnvironmentVariable("HTTPS_PROXY", ProxyUri.ToString());
        Environment.SetEnvironmentVariable("SSL_CERT_FILE", PemPath);
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        foreach (var old in store.Certificates.Where(c => c.Subject == StandInServers.CaSubject && c.NotBefore < DateTime.Now.AddDays(-2)))
            store.Remove(old); // left by a process that did not stop its servers
        _trusted = X509CertificateLoader.LoadCertificateFromFile(PemPath);
        store.Add(_trusted);
    }

    private X509Certificate2? _trusted;

    /// <summary>Stops the proxy and the listeners; deletes the PEM file if Start chose its path.</summary>
    public void Stop()
    {
        if (Interlocked.Exchange(ref _stopped, 1) == 1) return;
        proxy.Stop();
        if (deletePemOnStop) try { File.Delete(PemPath); } catch (IOException) { }
        if (_trusted != null)
        {
            using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(_trusted);
        }
        app.StopAsync().GetAwaiter().GetResult();
        ((IDisposable)app).Dispose();
    }

    public void Dispose() => Stop();
}
