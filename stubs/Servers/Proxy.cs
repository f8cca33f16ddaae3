// Stand-in for the network path to the Internet: an HTTP proxy on 127.0.0.1 that relays CONNECT
// tunnels for the served host names to the stand-ins' HTTPS listener, and plain absolute-URI
// requests (GET http://host/...) to their HTTP listener. Any other host is refused (502).
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Servers;

public sealed class Proxy
{
    private readonly TcpListener _listener;
    private readonly int _httpsPort, _httpPort;
    private readonly HashSet<string> _hosts;
    private readonly TextWriter? _log;
    private readonly CancellationTokenSource _stop = new();

    public int Port { get; }

    public Proxy(int port, int httpsPort, int httpPort, IEnumerable<string> hosts, TextWriter? log)
    {
        (_httpsPort, _httpPort, _hosts, _log) = (httpsPort, httpPort, new(hosts, StringComparer.OrdinalIgnoreCase), log);
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _ = AcceptLoop();
    }

    public void Stop()
    {
        if (_stop.IsCancellationRequested) return;
        _stop.Cancel();
        _listener.Stop();
    }

    private async Task AcceptLoop()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(_stop.Token); }
            catch { return; }
            _ = Serve(client);
        }
    }

    private async Task Serve(TcpClient client)
    {
        using var _ = client;
        try
        {
            var stream = client.GetStream();
            var (head, rest) = await ReadHead(stream);
            if (head == null) return;
            var first = head[..head.IndexOf('\r')].Split(' ');
            string host;
            if (first[0] == "CONNECT")
            {
                // The port in the CONNECT target is ignored: every tunnel goes to the one local
                // HTTPS listener. A real proxy connects to the host and port that the request
                // names.
                host = first[1].Split(':')[0];
                if (!_hosts.Contains(host)) { await Refuse(stream, host); return; }
                using var upstream = new TcpClient();
                await upstream.ConnectAsync(IPAddress.Loopback, _httpsPort);
                await stream.WriteAsync("HTTP/1.1 200 Connection established\r\n\r\n"u8.ToArray());
                await Relay(client, upstream, rest);
            }
            else
            {
                host = Uri.TryCreate(first.ElementAtOrDefault(1), UriKind.Absolute, out var uri) ? uri.Host : "";
                if (!_hosts.Contains(host)) { await Refuse(stream, host); return; }
                using var upstream = new TcpClient();
                await upstream.ConnectAsync(IPAddress.Loopback, _httpPort);
                await Relay(client, upstream, [.. Encoding.Latin1.GetBytes(head), .. rest]);
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException or OperationCanceledException)
        {
        }
    }

    private async Task Refuse(NetworkStream stream, string host)
    {
        _log?.WriteLine($"proxy: refused {host} (no stand-in for it)");
        var body = $"The stand-in proxy serves no host named '{host}'.\n";
        await stream.WriteAsync(Encoding.ASCII.GetBytes(
            $"HTTP/1.1 502 Bad Gateway\r\nContent-Type: text/plain\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}"));
    }

    // Reads up to the blank line ending the request head; returns the head and any bytes after it.
    private static async Task<(string? Head, byte[] Tail)> ReadHead(NetworkStream stream)
    {
        var buf = new byte[16384];
        var n = 0;
        while (n < buf.Length)
        {
            var r = await stream.ReadAsync(buf.AsMemory(n));
            if (r == 0) return (null, []);
            n += r;
            var end = buf.AsSpan(0, n).IndexOf("\r\n\r\n"u8);
            if (end >= 0) return (Encoding.Latin1.GetString(buf, 0, end + 4), buf[(end + 4)..n]);
        }
        return (null, []);
    }

    private async Task Relay(TcpClient client, TcpClient upstream, byte[] pending)
    {
        var (a, b) = (client.GetStream(), upstream.GetStream());
        if (pending.Length > 0) await b.WriteAsync(pending);
        async Task Pump(NetworkStream from, NetworkStream to, Socket toSocket)
        {
            try { await from.CopyToAsync(to, _stop.Token); }
            catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException or OperationCanceledException) { }
            try { toSocket.Shutdown(SocketShutdown.Send); } catch (Exception) { }
        }
        await Task.WhenAll(Pump(a, b, upstream.Client), Pump(b, a, client.Client));
    }
}
