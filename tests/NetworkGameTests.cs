using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The network game: this test is the host, a second copy of the example joins from its own process.</summary>
public class NetworkGameTests : IDisposable
{
    private readonly GameWebServer server;
    private readonly string url;
    private readonly List<string> files = new List<string>();

    public NetworkGameTests()
    {
        int port = WebTests.FreePort();
        server = new GameWebServer(port);
        server.Start();
        url = "http://127.0.0.1:" + port;
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", TempFile());
        typeof(StartSceneController).GetField("sendStart", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
    }

    public void Dispose()
    {
        Engine.Reset();
        server.Stop();
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", null);
        typeof(StartSceneController).GetField("sendStart", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        foreach (var f in files) File.Delete(f);
    }

    private string TempFile()
    {
        string f = Path.GetTempFileName();
        File.Delete(f);
        files.Add(f);
        return f;
    }

    /// <summary>A copy of the example in its own process, with its own prefs, fed the actions.</summary>
    private Process StartCopy(params string[] actions)
    {
        var info = new ProcessStartInfo("dotnet", "\"" + typeof(Host).Assembly.Location + "\"")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
        };
        info.Environment["GAME_SERVER_URL"] = url;
        info.Environment["PLAYERPREFS_FILE"] = TempFile();
        var copy = Process.Start(info);
        foreach (var a in actions) copy.StandardInput.WriteLine(a);
        copy.StandardInput.Close();
        return copy;
    }

    private static string Secure(string key)
    {
        return SecurePlayerPrefs.GetString(key, SecurePlayerPrefs.passwordDefault);
    }

    [Fact]
    public void HostAndJoinPlayTheSameGame()
    {
        var host = new TestHost { Limit = 30 };
        Assert.True(host.RunUntil(() => Secure("InternalUserId") != ""));
        host.Run("click StartNetwork", "type PlayerName Alice", "slide slider 1", "toggle toggleShowPossibleTiles on", "click buttonCreateGame");
        Assert.True(host.RunUntil(() => server.Requests.Any(r => r.StartsWith("registerhost.php"))));

        var copy = StartCopy("wait 1", "click StartNetwork", "type PlayerName Bob", "wait 8", "show", "click Alice",
            "wait 4", "show", "wait 6", "show", "quit");
        UnityEngine.Random.InitState(1);
        Assert.True(host.RunUntil(() => Engine.LoadedLevel == 3 && SoloGameTests.Controller().boardTiles != null && SoloGameTests.TilesOnBoard() == 1));
        var game = SoloGameTests.Game();
        Assert.Equal(new[] { "Alice", "Bob" }, game.Players.Select(p => p.Name));
        Assert.Equal(1, PlayerPrefs.GetInt("ShowPossibleTilesRPC"));
        Assert.True(game.ShowPossibleTiles);
        Assert.Equal("Alice", game.CurrentPlayer.Name);

        TilesController placed;
        while ((placed = SoloGameTests.TryPlace(host)) == null) host.Run("click DrawPlayerTile");
        host.RunUntil(() => game.CurrentPlayer.Name == "Bob");
        Assert.True(host.RunUntil(() => copy.HasExited));
        string seen = copy.StandardOutput.ReadToEnd();

        string[] shows = seen.Split("== scene ");
        Assert.Contains("ServerItem(Clone) \"Alice  player: 1/2\" [Icon200, IconShowPossibleTiles]", shows[1]);
        Assert.StartsWith("Game", shows[2]);
        string opening = Values(SoloGameTests.Controller().boardTileStart.transform.GetChild(0).GetComponent<TilesController>());
        Assert.Contains(opening, shows[2]);
        Assert.Contains("turn: Bob: ", shows[3]);
        Assert.Contains(Values(placed), shows[3]);
        Assert.Contains("text ScoreComputer1: \"Alice: " + game.Players[0].Score + " | Tiles: " + game.Players[0].GetTilesCount() + "\"", shows[3]);
        Assert.Contains("text ScoreHuman: \"Bob: " + game.Players[1].Score + " | Tiles: " + game.Players[1].GetTilesCount() + "\" (white)", shows[3]);

        host.Run("wait 0.5");
        Assert.True(SoloGameTests.Controller().networkError.activeSelf);
    }

    private static string Values(TilesController t)
    {
        return "" + t.GetValueA() + t.GetValueB() + t.GetValueC();
    }
}
