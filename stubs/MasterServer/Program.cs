// Replacement for the master server that MasterLink registers with and lists from.
// HTTP on 127.0.0.1:<port>; POST /register (form: address, port, name, players, max) adds or
// refreshes address:port; GET /list answers "host:port|name|players|max" per live entry; an entry
// not refreshed for 60 s drops out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

static class MasterServer
{
    class Entry { public string Name; public int Players, Max; public DateTime Seen; }

    static readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
    static readonly TimeSpan Lifetime = TimeSpan.FromSeconds(60);

    static int Main(string[] args)
    {
        int port = 1284;
        if (args.Length > 0 && !int.TryParse(args[0], out port)) { Console.Error.WriteLine("usage: MasterServer [port]"); return 2; }
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("Master server listening on http://127.0.0.1:" + port);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            try { Handle(context); }
            catch (Exception e) { Console.Error.WriteLine(e.Message); }
            finally { context.Response.Close(); }
        }
    }

    static void Handle(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string path = request.Url.AbsolutePath.TrimEnd('/');
        string body;
        int status = 200;
        if (request.HttpMethod == "POST" && path == "/register")
        {
            string form = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            Dictionary<string, string> fields = form.Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split('=', 2))
                .GroupBy(kv => WebUtility.UrlDecode(kv[0]))
                .ToDictionary(g => g.Key, g => WebUtility.UrlDecode(g.Last().Length > 1 ? g.Last()[1] : ""));
            fields.TryGetValue("address", out string address);
            fields.TryGetValue("name", out string name);
            if (string.IsNullOrEmpty(address) || !int.TryParse(fields.GetValueOrDefault("port"), out int port) || port < 1 || port > 65535)
            {
                status = 400;
                body = "address and port are required";
            }
            else
            {
                int.TryParse(fields.GetValueOrDefault("players"), out int players);
                int.TryParse(fields.GetValueOrDefault("max"), out int max);
                lock (entries) entries[address + ":" + port] = new Entry { Name = (name ?? "").Replace("|", "/"), Players = players, Max = max, Seen = DateTime.UtcNow };
                body = "ok";
            }
            Console.WriteLine("register " + address + ":" + fields.GetValueOrDefault("port") + " -> " + status);
        }
        else if (request.HttpMethod == "GET" && path == "/list")
        {
            lock (entries)
            {
                foreach (string stale in entries.Where(e => DateTime.UtcNow - e.Value.Seen > Lifetime).Select(e => e.Key).ToList()) entries.Remove(stale);
                body = string.Concat(entries.Select(e => e.Key + "|" + e.Value.Name + "|" + e.Value.Players + "|" + e.Value.Max + "\n"));
            }
        }
        else
        {
            status = 404;
            body = "not found";
        }
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = "text/plain; charset=utf-8";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
    }
}
