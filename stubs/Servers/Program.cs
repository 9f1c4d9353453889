// Stand-in for the USC web API and for Discord's webhooks: one HTTP proxy on 127.0.0.1. A CONNECT to usc-api.example
// or discord.com is answered by this server itself, over TLS with a certificate it makes at start for both names and
// writes as PEM. A plain HTTP request is the admin's side: it queues a command for a server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

public record PendingCommand(Guid ID, int Command, string[] Args);

public record CommandResponse(Guid ID, int Status, string Result);

public record DiscordPost(string Webhook, JsonNode Message, DateTime At);

public sealed class StandInServer
{
    private const int RateLimit = 5;
    private static readonly TimeSpan RateWindow = TimeSpan.FromSeconds(2);

    private readonly string _apiKey;
    private readonly TcpListener _listener;
    private readonly X509Certificate2 _certificate;
    private readonly ConcurrentDictionary<string, List<PendingCommand>> _commands = new();
    private readonly Dictionary<string, List<DateTime>> _webhookPosts = new();

    public ConcurrentQueue<CommandResponse> Responses { get; } = new();
    public ConcurrentQueue<DiscordPost> DiscordPosts { get; } = new();
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public StandInServer(string apiKey, IEnumerable<string> serverIds, string pemPath, int port = 0)
    {
        _apiKey = apiKey;
        foreach (var id in serverIds) _commands[id.ToLowerInvariant()] = new List<PendingCommand>();

        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=USC and Discord stand-in", key, HashAlgorithmName.SHA256);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("usc-api.example");
        names.AddDnsName("discord.com");
        request.CertificateExtensions.Add(names.Build());
        var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        _certificate = X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pkcs12), null);

        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        // Written once listening: start.sh waits for this file.
        File.WriteAllText(pemPath, certificate.ExportCertificatePem());
        _ = Task.Run(AcceptLoop);
    }

    public static void Main(string[] args)
    {
        var options = args.Chunk(2).ToDictionary(a => a[0].TrimStart('-'), a => a[1]);
        var server = new StandInServer(options["key"], options["servers"].Split(','), options["pem"],
            int.Parse(options.GetValueOrDefault("port", "0")));
        Console.WriteLine($"USC API and Discord stand-in listening on 127.0.0.1:{server.Port}");
        Task.Delay(-1).Wait();
    }

    // The admin's side: a command for a server, pending until its response arrives. Answers its id.
    public Guid Queue(string serverId, int command, string[] args, Guid? id = null)
    {
        var pending = new PendingCommand(id ?? Guid.NewGuid(), command, args);
        var list = _commands[serverId.ToLowerInvariant()];
        lock (list) list.Add(pending);
        Console.WriteLine($"[usc] queued {pending.ID} for {serverId}: {command} {string.Join(" ", args)}");
        return pending.ID;
    }

    private async Task AcceptLoop()
    {
        while (true)
        {
            var client = await _listener.AcceptTcpClientAsync();
            _ = Task.Run(() => Serve(client));
        }
    }

    private async Task Serve(TcpClient client)
    {
        using var _ = client;
        try
        {
            Stream stream = client.GetStream();
            var request = await Request.Read(stream);
            string host = null;
            if (request?.Method == "CONNECT")
            {
                host = request.Target.Split(':')[0];
                if (host is not ("usc-api.example" or "discord.com"))
                {
                    await Respond(stream, 502, "");
                    return;
                }
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
                var tls = new SslStream(stream);
                await tls.AuthenticateAsServerAsync(_certificate);
                stream = tls;
                request = await Request.Read(stream);
            }

            for (; request != null; request = await Request.Read(stream))
            {
                var (status, body, headers) = host switch
                {
                    "usc-api.example" => Api(request),
                    "discord.com" => Discord(request),
                    _ => Admin(request)
                };
                await Respond(stream, status, body, headers);
            }
        }
        catch (Exception e) when (e is IOException or AuthenticationException or SocketException)
        {
        }
    }

    private (int, string, string) Api(Request request)
    {
        if (request.Header("x-api-key") != _apiKey) return (401, "{\"error\":\"invalid api key\"}", "");
        var path = request.Path.Split('/', StringSplitOptions.RemoveEmptyEntries);

        // POST /api/v1/servers/{id}/commands/pending
        if (path is ["api", "v1", "servers", var server, "commands", "pending"])
        {
            if (!_commands.TryGetValue(server.ToLowerInvariant(), out var list)) return (404, "{\"error\":\"unknown server\"}", "");
            lock (list) return (200, JsonSerializer.Serialize(list), "");
        }

        // POST /api/v1/commands/responses
        if (path is ["api", "v1", "commands", "responses"])
        {
            foreach (var response in JsonSerializer.Deserialize<CommandResponse[]>(request.Body))
            {
                Responses.Enqueue(response);
                Console.WriteLine($"[usc] response {response.ID} status {response.Status}:\n{response.Result}");
                foreach (var list in _commands.Values)
                    lock (list) list.RemoveAll(c => c.ID == response.ID);
            }
            return (200, "{}", "");
        }
        return (404, "{}", "");
    }

    private (int, string, string) Admin(Request request)
    {
        var path = request.Path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // POST /api/v1/servers/{id}/commands {"Command": N, "Args": [...]}
        if (request.Method != "POST" || path is not ["api", "v1", "servers", var server, "commands"]) return (404, "{}", "");
        if (!_commands.ContainsKey(server.ToLowerInvariant())) return (404, "{\"error\":\"unknown server\"}", "");
        var command = JsonNode.Parse(request.Body)!;
        var args = command["Args"]?.AsArray().Select(a => a!.GetValue<string>()).ToArray() ?? [];
        return (200, JsonSerializer.Serialize(new { ID = Queue(server, command["Command"]!.GetValue<int>(), args) }), "");
    }

    // POST /api/webhooks/{id}/{token}: shown as the channel would show it.
    private (int, string, string) Discord(Request request)
    {
        if (!request.Path.StartsWith("/api/webhooks/")) return (404, "{}", "");
        var now = DateTime.UtcNow;
        lock (_webhookPosts)
        {
            var posts = _webhookPosts.TryGetValue(request.Path, out var p) ? p : _webhookPosts[request.Path] = new List<DateTime>();
            posts.RemoveAll(t => now - t > RateWindow);
            if (posts.Count >= RateLimit)
            {
                // Whole seconds, with a margin past the moment the oldest post leaves the window.
                var retry = (int)Math.Ceiling((posts[0] + RateWindow - now).TotalSeconds + 0.1);
                Console.WriteLine($"[discord {request.Path[14..]}] 429, retry after {retry} s");
                return (429, $"{{\"message\":\"You are being rate limited.\",\"retry_after\":{retry}}}", $"Retry-After: {retry}\r\n");
            }
            posts.Add(now);
        }

        var message = JsonNode.Parse(request.Body)!;
        var content = (string)message["content"];
        var embeds = message["embeds"]?.AsArray();
        if (content?.Length > 2000 || (content == null && embeds is not { Count: > 0 }))
            return (400, "{\"message\":\"Cannot send an empty message or one over 2000 characters\"}", "");

        var shown = new StringBuilder($"[discord {request.Path[14..]}] {message["username"]}:");
        if (content != null) shown.Append(' ').Append(content);
        foreach (var embed in embeds ?? [])
        {
            shown.Append($"\n  [{embed!["title"]}] {embed["description"]}");
            foreach (var field in embed["fields"]?.AsArray() ?? []) shown.Append($"\n  {field!["name"]}: {field["value"]}");
            if (embed["footer"] is { } footer) shown.Append($"\n  -- {footer["text"]}");
        }
        Console.WriteLine(shown);
        DiscordPosts.Enqueue(new DiscordPost(request.Path, message, now));
        return (204, "", "");
    }

    private static async Task Respond(Stream stream, int status, string body, string headers = "")
    {
        var bytes = Encoding.UTF8.GetBytes(body);
        var head = $"HTTP/1.1 {status} {(HttpStatusCode)status}\r\nContent-Type: application/json\r\nContent-Length: {bytes.Length}\r\n{headers}\r\n";
        await stream.WriteAsync(Encoding.ASCII.GetBytes(head).Concat(bytes).ToArray());
    }

    private sealed record Request(string Method, string Target, Dictionary<string, string> Headers, string Body)
    {
        public string Path => Uri.TryCreate(Target, UriKind.Absolute, out var uri) ? uri.AbsolutePath : Target;

        public string Header(string name) => Headers.GetValueOrDefault(name);

        // One HTTP/1.1 request: the head up to the blank line, then Content-Length bytes of body. Null at the end.
        public static async Task<Request> Read(Stream stream)
        {
            var head = new List<byte>();
            var one = new byte[1];
            while (!(head.Count >= 4 && head[^4] == '\r' && head[^3] == '\n' && head[^2] == '\r' && head[^1] == '\n'))
            {
                if (await stream.ReadAsync(one) == 0) return null;
                head.Add(one[0]);
            }

            var lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
            var start = lines[0].Split(' ');
            var headers = new Dictionary<string, string>();
            foreach (var header in lines.Skip(1).Select(l => l.Split(':', 2)))
                headers[header[0].Trim().ToLowerInvariant()] = header.Length > 1 ? header[1].Trim() : "";
            var body = new byte[int.Parse(headers.GetValueOrDefault("content-length", "0"))];
            await stream.ReadExactlyAsync(body);
            return new Request(start[0], start[1], headers, Encoding.UTF8.GetString(body));
        }
    }
}
