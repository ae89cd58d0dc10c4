// Stand-in for the game's web server, on a loopback port: the scripts the game posts to (start
// report, registration, login) and its master server (hosts register their game and refresh it,
// clients fetch the list of a game type). Users, ids and hosts live in memory while it runs.
// Start it with: dotnet run --project stubs/WebServer -- PORT
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

public class GameWebServer
{
    private class Host
    {
        public string Type, Name, Comment, Address;
        public int Port, Connected, Limit;
        public DateTime Refreshed;
    }

    /// <summary>Seconds after which a host that has not refreshed its entry drops out of the list.</summary>
    public const int HostSeconds = 12;

    private readonly HttpListener listener = new HttpListener();
    /// <summary>Registered ids with the MD5 of their salted password.</summary>
    private readonly Dictionary<string, string> users = new Dictionary<string, string>();
    private readonly HashSet<string> ids = new HashSet<string>();
    private readonly Dictionary<string, Host> hosts = new Dictionary<string, Host>();
    private int nextId = 1000;

    /// <summary>Every request seen, as "script field=value&amp;...", for a look at what the game sent.</summary>
    public readonly List<string> Requests = new List<string>();

    public GameWebServer(int port)
    {
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
    }

    public static int Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
        new GameWebServer(port).Start();
        Console.WriteLine("game web server stand-in on http://127.0.0.1:" + port + "/");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    public void Start()
    {
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        listener.Close();
    }

    private void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) { return; }
            string script = context.Request.Url.Segments.Last();
            NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
            string address = context.Request.RemoteEndPoint.Address.ToString();
            string answer;
            lock (this)
            {
                Requests.Add(script + " " + form);
                answer = Answer(script, form, address);
            }
            context.Response.StatusCode = answer == null ? 404 : 200;
            byte[] body = Encoding.UTF8.GetBytes(answer ?? "Not Found");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    private string Answer(string script, NameValueCollection form, string address)
    {
        switch (script)
        {
            case "start.php": return Start(form);
            case "registration.php": return Register(form);
            case "login.php": return Login(form);
            case "registerhost.php": return RegisterHost(form, address);
            case "hostlist.php": return HostList(form);
            default: return null;
        }
    }

    private static bool Has(NameValueCollection form, params string[] fields)
    {
        return fields.All(f => form[f] != null);
    }

    /// <summary>A start with no known UserId gets a new id; a known one is acknowledged.</summary>
    private string Start(NameValueCollection form)
    {
        if (!Has(form, "DeviceId", "UserId")) return "ILLEGAL REQUEST";
        if (ids.Contains(form["UserId"])) return "OK";
        string id = (nextId++).ToString();
        ids.Add(id);
        return "Registered|" + id;
    }

    private string Register(NameValueCollection form)
    {
        if (!Has(form, "User", "Name", "Pass", "Email")) return "ILLEGAL REQUEST";
        if (users.ContainsKey(form["User"])) return "TAKEN";
        users[form["User"]] = Md5(form["Pass"]);
        return "Registered";
    }

    /// <summary>Pass is the MD5 of the salted password, which registration kept.</summary>
    private string Login(NameValueCollection form)
    {
        if (!Has(form, "User", "Pass")) return "ILLEGAL REQUEST";
        if (!users.TryGetValue(form["User"], out string passMd5)) return "No User";
        return passMd5 == form["Pass"] ? "Correct" : "Wrong";
    }

    /// <summary>Adds or refreshes the host at the caller's address and the port it names.</summary>
    private string RegisterHost(NameValueCollection form, string address)
    {
        if (!Has(form, "gameType", "gameName", "port", "connectedPlayers", "playerLimit")) return "ILLEGAL REQUEST";
        int port = int.Parse(form["port"]);
        hosts[address + ":" + port] = new Host
        {
            Type = form["gameType"], Name = Clean(form["gameName"]), Comment = Clean(form["comment"] ?? ""), Address = address, Port = port,
            Connected = int.Parse(form["connectedPlayers"]), Limit = int.Parse(form["playerLimit"]), Refreshed = DateTime.UtcNow
        };
        return "OK";
    }

    /// <summary>One line a fresh host of the game type: guid, address, port, connected, limit, name, comment.</summary>
    private string HostList(NameValueCollection form)
    {
        if (!Has(form, "gameType")) return "ILLEGAL REQUEST";
        var fresh = hosts.Where(h => h.Value.Type == form["gameType"] && (DateTime.UtcNow - h.Value.Refreshed).TotalSeconds < HostSeconds);
        return string.Concat(fresh.Select(h => string.Join("\t", h.Key, h.Value.Address, h.Value.Port, h.Value.Connected, h.Value.Limit, h.Value.Name, h.Value.Comment) + "\n"));
    }

    private static string Clean(string value)
    {
        return value.Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' ');
    }

    private static string Md5(string text)
    {
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }
}
