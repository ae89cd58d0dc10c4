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
    private readonly List<Process> copies = new List<Process>();

    public NetworkGameTests()
    {
        // The URL keeps the port, and Redirect drops the scheme and host of every game URL but
        // keeps its path and query.
        int port = WebTests.FreePort();
        server = new GameWebServer(port);
        server.Start();
        url = "http://127.0.0.1:" + port;
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", TempFile());
        WebTests.SendStart(true);
    }

    public void Dispose()
    {
        foreach (var c in copies) if (!c.HasExited) c.Kill();
        Engine.Reset();
        server.Stop();
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", null);
        WebTests.SendStart(false);
        foreach (var f in files) File.Delete(f);
    }

    private string TempFile()
    {
        // GetTempFileName creates an empty file, and deleting it leaves a unique path that does
        // not exist yet; File.Delete in Dispose does not throw if nothing was ever written there.
        string f = Path.GetTempFileName();
        File.Delete(f);
        files.Add(f);
        return f;
    }

    /// <summary>A copy of the example in its own process, with its own prefs, fed the actions.</summary>
    private Process StartCopy(params string[] actions)
    {
        // The copy runs the assembly that holds Host through dotnet. Redirecting its input and
        // output requires UseShellExecute to be false.
        var info = new ProcessStartInfo("dotnet", "\"" + typeof(Host).Assembly.Location + "\"")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
        };
        info.Environment["GAME_SERVER_URL"] = url;
        // Each copy gets its own prefs file, so its stored id and settings stay apart from this
        // process's.
        info.Environment["PLAYERPREFS_FILE"] = TempFile();
        // With this seed a hosting copy deals itself the opening, so the joined copy has the first turn.
        info.Environment["GAME_SEED"] = "2";
        var copy = Process.Start(info);
        copies.Add(copy);
        foreach (var a in actions) copy.StandardInput.WriteLine(a);
        // Closing input after the last action means the copy reads every action and then sees the
        // end of its input.
        copy.StandardInput.Close();
        return copy;
    }

    [Fact]
    public void HostAndJoinPlayTheSameGame()
    {
        var host = new TestHost { Limit = 30 };
        // Waits until InternalUserId is stored as non-empty before any network action is taken.
        Assert.True(host.RunUntil(() => WebTests.Secure("InternalUserId") != ""));
        host.Run("click StartNetwork", "type PlayerName Alice", "slide slider 1", "toggle toggleShowPossibleTiles on", "click buttonCreateGame");
        // The copy starts only once the host has posted registerhost.php, so its host list can
        // already contain Alice.
        Assert.True(host.RunUntil(() => server.Requests.Any(r => r.StartsWith("registerhost.php"))));

        var copy = StartCopy("wait 1", "click StartNetwork", "type PlayerName Bob", "wait 8", "show", "click Alice",
            "wait 8", "show", "click buttonContinue", "wait 5", "show", "click GoBack", "wait 1", "show", "quit");
        UnityEngine.Random.InitState(1);
        // Waits for level 3 with its board built and exactly one tile on it, the opening tile,
        // before reading the game.
        Assert.True(host.RunUntil(() => Engine.LoadedLevel == 3 && SoloGameTests.Controller().boardTiles != null && SoloGameTests.TilesOnBoard() == 1));
        var game = SoloGameTests.Game();
        Assert.Equal(new[] { "Alice", "Bob" }, game.Players.Select(p => p.Name));
        Assert.Equal(1, PlayerPrefs.GetInt("ShowPossibleTilesRPC"));
        Assert.True(game.ShowPossibleTiles);
        Assert.Equal("Alice", game.CurrentPlayer.Name);

        TilesController placed;
        while ((placed = SoloGameTests.TryPlace(host)) == null) host.Run("click DrawPlayerTile");
        string placedValues = GameScene.Values(placed);
        Assert.True(host.RunUntil(() => game.CurrentPlayer.Name == "Bob"));
        int[] scores = game.Players.Select(p => p.Score).ToArray();
        int[] tiles = game.Players.Select(p => p.GetTilesCount()).ToArray();

        var controller = SoloGameTests.Controller();
        // After EndGame, buttonContinue stays disabled at first and is expected to become enabled
        // while the host runs.
        controller.EndGame();
        Assert.False(controller.buttonContinue.enabled);
        Assert.True(host.RunUntil(() => controller.buttonContinue.enabled));
        host.Run("click buttonContinue");
        Assert.False(controller.EndRound.activeSelf);
        Assert.Equal(1, SoloGameTests.TilesOnBoard());
        // After continuing, the end-of-round panel is hidden and a single new opening tile lies on
        // the board; its values are checked against the copy's last game scene.
        string secondOpening = GameScene.Values(controller.boardTileStart.transform.GetChild(0).GetComponent<TilesController>());

        Assert.True(host.RunUntil(() => copy.HasExited));
        // shows[0] is the text before the first "show". shows[1] is the server list, shows[2] the
        // game after joining, shows[3] the game after continuing and shows[4] the scene after
        // GoBack.
        string[] shows = copy.StandardOutput.ReadToEnd().Split("== scene ");
        Assert.Contains("ServerItem(Clone) \"Alice  player: 1/2\" [Icon200, IconShowPossibleTiles]", shows[1]);
        Assert.StartsWith("Game", shows[2]);
        Assert.Contains("turn: Bob: ", shows[2]);
        Assert.Contains(placedValues, shows[2]);
        // On the copy, the other player's line is ScoreComputer1 and the copy's own player, Bob,
        // is ScoreHuman, printed in white.
        Assert.Contains("text ScoreComputer1: \"Alice: " + scores[0] + " | Tiles: " + tiles[0] + "\"", shows[2]);
        Assert.Contains("text ScoreHuman: \"Bob: " + scores[1] + " | Tiles: " + tiles[1] + "\" (white)", shows[2]);
        Assert.Contains("[EndRound]", shows[2]);
        Assert.Contains("text PlayerScore0: \"" + scores[1] + "\"", shows[2]);
        Assert.DoesNotContain("[EndRound]", shows[3]);
        Assert.Contains(secondOpening, shows[3]);

        Assert.StartsWith("PlayNetwork", shows[4]);
        // After the copy goes back, this process shows its network error panel and is no longer
        // the server.
        Assert.True(controller.networkError.activeSelf);
        Assert.False(Network.isServer);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AJoinedCopyThatCanNeitherDrawNorMovePassesTheTurnToTheHost()
    {
        // Here the copy hosts as Alice, and "wait 60" keeps it alive while this process joins as
        // Bob.
        StartCopy("wait 1", "click StartNetwork", "type PlayerName Alice", "slide slider 1", "click buttonCreateGame", "wait 60");
        var t = new TestHost { Limit = 30 };
        Assert.True(t.RunUntil(() => WebTests.Secure("InternalUserId") != ""));
        Assert.True(t.RunUntil(() => t.Host.Find<Button>("Alice") != null, "click StartNetwork", "type PlayerName Bob"));
        Assert.True(t.RunUntil(() => Engine.LoadedLevel == 3 && SoloGameTests.Controller().boardTiles != null && SoloGameTests.TilesOnBoard() == 1, "click Alice"));
        var game = SoloGameTests.Game();
        Assert.True(t.RunUntil(() => game.CurrentPlayer != null && game.CurrentPlayer.Name == "Bob"));

        // No tile in hand and none left to draw on this copy: no move, no draw.
        game.GetHumanPlayer().ClearAllTiles();
        // Reads the private tilesControllers list of GameBase through reflection.
        var pile = (List<TilesController>)typeof(GameBase).GetField("tilesControllers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        foreach (var tile in pile) tile.gameObject.SetActive(true);
        Assert.True(t.RunUntil(() => game.CurrentPlayer.Name == "Alice", "click DrawPlayerTile"));
    }

    private void RegisterHost(string gameType, string gameName, int port, int connected, int limit)
    {
        using var client = new HttpClient();
        var form = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["gameType"] = gameType, ["gameName"] = gameName, ["comment"] = "", ["port"] = port.ToString(),
            ["connectedPlayers"] = connected.ToString(), ["playerLimit"] = limit.ToString()
        });
        client.PostAsync(url + "/registerhost.php", form).Result.EnsureSuccessStatusCode();
    }

    [Fact]
    public void ServerListShowsTheOpenGamesOfTheGameTypeWithTheirRules()
    {
        var t = new TestHost();
        Assert.True(t.RunUntil(() => WebTests.Secure("InternalUserId") != ""));
        string own = WebTests.Secure("InternalUserId");
        // Nothing listens on this free port, so joining Carol's entry must fail to connect.
        int closedPort = WebTests.FreePort();
        RegisterHost(SceneBuilder.GameType, "6|Dave|2|0|0|0", 25005, 1, 2);
        RegisterHost(SceneBuilder.GameType, "9|Carol|3|300|1|1|0", closedPort, 1, 3);
        RegisterHost(SceneBuilder.GameType, own + "|Me|2|400|0|0|1", 25002, 1, 2);
        RegisterHost(SceneBuilder.GameType, "8|Full|2|200|0|0|0", 25003, 2, 2);
        // Registered under another game type, so the assertions below expect it absent from the
        // list.
        RegisterHost("another game", "7|Other|2|200|0|0|0", 25004, 1, 2);

        t.Run("click StartNetwork");
        var profile = UnityEngine.Object.FindObjectOfType<PHPMasterServerConnect>();
        Assert.True(t.RunUntil(() => profile.PollHostList() != null && t.Host.Find<Button>("Carol") != null));

        // The display name is the second '|'-separated part of gameName. Full, at 2 of 2 players,
        // is still in the polled list but is not expected among the shown buttons.
        Assert.Equal(new[] { "Carol", "Dave", "Full", "Me" }, profile.PollHostList().Select(h => h.gameName.Split('|')[1]).OrderBy(n => n));
        // The ip array holds the address the server saw for the post.
        Assert.Equal(new[] { "127.0.0.1" }, profile.PollHostList().First(h => h.gameName.Contains("Carol")).ip);
        string shown = t.Run("show");
        Assert.Contains("button ServerItem(Clone) \"Carol  player: 1/3\" [Icon300, IconDrawRestriction, IconHideImpossibleTiles]", shown);
        // The entry built from this player's own id is expected to be shown but not clickable.
        Assert.Contains("button ServerItem(Clone) \"Me  player: 1/2\" (can't be clicked) [Icon400, IconShowPossibleTiles]", shown);
        Assert.DoesNotContain("Full", shown);
        Assert.Contains("button ServerItem(Clone) \"Dave  player: 1/2\"", shown);
        Assert.Empty(Engine.Errors);

        Assert.True(t.RunUntil(() => t.Output.ToString().Contains("FailedToConnecet"), "click Carol"));
        // After the failed join, prefs are expected to hold the rule flags taken from Carol's
        // entry; "FailedToConnecet" is matched as the game prints it.
        Assert.Equal((1, 1, 0, 1, 0), (PlayerPrefs.GetInt("DrawRestrictionRPC"), PlayerPrefs.GetInt("HideImpossibleTilesRPC"),
            PlayerPrefs.GetInt("ShowPossibleTilesRPC"), PlayerPrefs.GetInt("toggleEnd300RPC"), PlayerPrefs.GetInt("toggleEnd200RPC")));
    }

    [Fact]
    public void TheHostPassesTheTurnRoundTheTableAndAClientNever()
    {
        var b = new RulesBoard();
        foreach (var t in b.Tiles.Values) t.Reset();
        // Both games share one board and tile set and get null as their first argument.
        var serverGame = new GameServer(null, b.Scene.PlayersTileArea, b.Tiles.Values.ToList(), b.Scene.boardTiles);
        var clientGame = new GameClient(null, b.Scene.PlayersTileArea, b.Tiles.Values.ToList(), b.Scene.boardTiles);
        foreach (var game in new GameBase[] { serverGame, clientGame })
        {
            // Every game gets players A, B and C, with one tile each, and B as the current player.
            foreach (var name in new[] { "A", "B", "C" }) game.AddPlayer(name, name, name == "A", name != "A");
            int i = 0;
            foreach (var p in game.Players)
            {
                p.ScoreCountText = b.Scene.ScoreCountTextHuman;
                p.AddTile(b.Tiles.Values.ElementAt(i++));
            }
            game.CurrentPlayer = game.Players[1];
        }

        var order = new List<string>();
        for (int i = 0; i < 3; i++)
        {
            // Over three switches the server goes B to C, to A, back to B, while the client's
            // current player stays B each time.
            serverGame.SwitchNextPlayer();
            clientGame.SwitchNextPlayer();
            order.Add(serverGame.CurrentPlayer.Name);
            Assert.Equal("B", clientGame.CurrentPlayer.Name);
        }
        Assert.Equal(new[] { "C", "A", "B" }, order);
    }
}
