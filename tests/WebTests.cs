/*
 * Runs the start report, registration and login against a local GameWebServer on a free loopback
 * port, which GAME_SERVER_URL points to. Each test gets its own temporary prefs file through
 * PLAYERPREFS_FILE, deleted first. The static sendStart flag is set by reflection, so a new
 * TestHost acts like a fresh process. Dispose stops the server and undoes the environment
 * settings. Waits for replies go through RunUntil, because HTTP answers arrive in real time,
 * outside the engine's clock.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The web jobs through the example's scenes, against the web server stand-in on a free loopback port.</summary>
public class WebTests : IDisposable
{
    private readonly GameWebServer server;
    /// <summary>
    /// GetTempFileName creates the file; UsePrefs deletes it, so the game starts with no prefs.
    /// </summary>
    private readonly string prefs = System.IO.Path.GetTempFileName();

    public WebTests()
    {
        int port = FreePort();
        server = new GameWebServer(port);
        server.Start();
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + port);
        UsePrefs(prefs);
        // Cleared here; tests set it to true before each host that should send its start report.
        SendStart(false);
    }

    /// <summary>Each run of the game reads its prefs from this file, as a copy of the game started with PLAYERPREFS_FILE.</summary>
    private static void UsePrefs(string file)
    {
        System.IO.File.Delete(file);
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", file);
    }

    public void Dispose()
    {
        server.Stop();
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
        // The prefs file is deleted, so no values remain for the next test.
        UsePrefs(prefs);
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", null);
        SendStart(false);
    }

    internal static int FreePort()
    {
        // Port 0 lets the system choose a free port; the listener is stopped so the server can
        // bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>The Start scene reports once per run; a new run is a fresh process, so the flag is set again.</summary>
    internal static void SendStart(bool value)
    {
        // The field is static, so it is set with a null instance.
        typeof(StartSceneController).GetField("sendStart", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
    }

    internal static string Secure(string key)
    {
        return SecurePlayerPrefs.GetString(key, SecurePlayerPrefs.passwordDefault);
    }

    [Fact]
    public void StartReportStoresANewIdForEachCopyAndSurvivesAServerThatIsDown()
    {
        SendStart(true);
        var first = new TestHost();
        // The first run gets an id from the server and stores it encrypted.
        Assert.True(first.RunUntil(() => Secure("InternalUserId") != ""));
        string id = Secure("InternalUserId");

        SendStart(true);
        // A second run on the same prefs file sends the stored id: two requests in all, the second
        // naming that id.
        new TestHost().RunUntil(() => server.Requests.Count == 2);
        Assert.Equal(id, Secure("InternalUserId"));
        Assert.Contains("UserId=" + id, server.Requests[1]);

        // A new prefs file acts as another copy of the game and gets a different id; the file is
        // deleted again afterwards.
        UsePrefs(prefs + ".second");
        SendStart(true);
        var second = new TestHost();
        Assert.True(second.RunUntil(() => Secure("InternalUserId") != ""));
        Assert.NotEqual(id, Secure("InternalUserId"));
        UsePrefs(prefs + ".second");

        // A free port with no server behind it makes the report fail; the start scene must still
        // print output and show its options.
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + FreePort());
        SendStart(true);
        var down = new TestHost();
        Assert.True(down.RunUntil(() => down.Output.ToString().Trim() != ""));
        down.Run("click ShowOptions");
        Assert.True(down.Host.Find<Toggle>("UseSound").gameObject.activeInHierarchy);
    }

    private static TestHost Register(string id, string name, string password = "geheim")
    {
        var t = new TestHost();
        // Register is clicked twice: once to open the form and once to send it.
        t.Run("click LoadLogin", "click Register", "type inputId " + id, "type inputPassword " + password, "type inputScreenName " + name, "click Register");
        return t;
    }

    [Fact]
    public void RegistrationStoresTheUserAndOpensTheNetworkGameOrSaysTheIdIsTaken()
    {
        var t = Register("anna", "Anna");
        // The 5.5 second wait runs on the engine clock first; level 2 opens after registration.
        Assert.True(t.RunUntil(() => Engine.LoadedLevel == 2, "wait 5.5"));
        Assert.Equal(("anna", "Anna"), (Secure("RegUserId"), Secure("RegUserName")));

        var again = Register("anna", "Other");
        // Registering a taken id shows the server's refusal in the status text.
        Assert.True(again.RunUntil(() => again.Host.Find<Text>("textStatus").text == "Die ID ist schon vergeben."));

        int requests = server.Requests.Count;
        // An empty screen name sends no request and stays in level 5.
        var empty = Register("bob", "");
        empty.Run("wait 1");
        Assert.Equal(requests, server.Requests.Count);
        Assert.Equal(5, Engine.LoadedLevel);

        Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + FreePort());
        var down = Register("carl", "Carl");
        // With the server down, the status leaves its waiting text, and the same text is written
        // to the output.
        Assert.True(down.RunUntil(() => down.Host.Find<Text>("textStatus").text != "du wirst registriert..."));
        Assert.Contains(down.Host.Find<Text>("textStatus").text, down.Output.ToString());
    }

    [Fact]
    public void LoginAcceptsTheRegisteredPasswordAndCanKeepTheUserLoggedOn()
    {
        Register("anna", "Anna").RunUntil(() => Engine.LoadedLevel == 2, "wait 5.5");
        var t = new TestHost();
        t.Run("click LoadLogin");
        Text status = t.Host.Find<Text>("textStatus");
        // The login field is prefilled with the registered id.
        Assert.Equal("anna", t.Host.Find<InputField>("inputId").text);

        Assert.True(t.RunUntil(() => status.text == "Falsches Passwort", "type inputPassword falsch", "click Login"));
        Assert.True(t.RunUntil(() => status.text == "Falsche ID", "type inputId bob", "click Login"));
        int requests = server.Requests.Count;
        // An empty password sends no request.
        t.Run("type inputPassword", "click Login", "wait 1");
        Assert.Equal(requests, server.Requests.Count);

        // The correct password with keepLogon on opens level 2.
        Assert.True(t.RunUntil(() => Engine.LoadedLevel == 2, "type inputId anna", "type inputPassword geheim", "toggle keepLogon on", "click Login"));

        var next = new TestHost();
        // With keepLogon stored, the next run reaches level 2 from the login scene without typing.
        Assert.True(next.RunUntil(() => Engine.LoadedLevel == 2, "click LoadLogin"));
        Assert.Contains("Correct", next.Output.ToString());
    }
}
