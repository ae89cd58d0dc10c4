/*
 * Drives whole solo games through the host the way a user would, with clicks, typing, slides,
 * drags and waits. It checks setup, the deal and opening, computer turn timing, human moves,
 * drawing, option effects, and rounds through to the game end and its statistics. StartGame writes
 * options to prefs before the game starts, so the game reads them on start. Helpers fetch the live
 * GameController from the scene and its private gameBL field by reflection. The seed given to
 * TestHost fixes the random deal, so each test replays the same game.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SoloGameTests
{
    /// <summary>Starts a solo game from the PlaySolo scene with the given options set in prefs.</summary>
    private static TestHost StartGame(int opponents, int seed = 1, params string[] options)
    {
        var t = new TestHost(seed);
        // The options are set before StartGame is clicked, so the new game reads them.
        foreach (var option in options) PlayerPrefs.SetInt(option, 1);
        t.Run("click StartSolo", "type PlayerName Anna", "slide ComputerPlayers " + opponents, "click StartGame");
        return t;
    }

    internal static GameController Controller()
    {
        return Object.FindObjectOfType<GameController>();
    }

    internal static int TilesOnBoard()
    {
        // A cell counts as filled when it has a child object, which is the tile placed on it.
        return Controller().boardTiles.Count(b => b.transform.childCount > 0);
    }

    internal static TilesController[] Hand()
    {
        var area = Controller().PlayersTileArea.transform;
        // InSlot yields null for an empty slot, so empty slots drop out of the hand.
        return Enumerable.Range(0, area.childCount).Select(i => GameScene.InSlot(area.GetChild(i))).Where(x => x != null).ToArray();
    }

    private static bool Panel(string name)
    {
        var c = Controller();
        // Any name other than End reads the round-end panel.
        return (name == "End" ? c.End : c.EndRound).activeSelf;
    }

    /// <summary>Plays the human's turns as a user would: a fitting tile dragged onto the board, else a draw.</summary>
    private static void PlayUntilRoundEnds(TestHost t)
    {
        // The cap of 4000 steps ends the loop if neither panel appears; computer turns run during
        // the waits.
        for (int step = 0; step < 4000 && !Panel("End") && !Panel("EndRound"); step++)
        {
            if (Controller().isHumanPlayerActive())
            {
                // After a placement it waits 1.1 seconds, past the second between turns that the
                // timing test checks.
                if (TryPlace(t) != null) t.Run("wait 1.1");
                else t.Run("click DrawPlayerTile");
            }
            t.Run("wait 0.25");
        }
    }

    internal static GameBase Game()
    {
        // gameBL is private, so it is read by reflection; renaming that field breaks every test
        // that calls Game().
        return (GameBase)typeof(GameController).GetField("gameBL", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Controller());
    }

    [Fact]
    public void SetupKeepsNameAndOpponentsAndOpensTheGame()
    {
        var t = new TestHost();
        t.Run("click StartSolo", "type PlayerName Anna", "slide ComputerPlayers 3");
        // The label is German or English, depending on the chosen language.
        Assert.Matches("^(Gegner|Opponents): 3$", t.Host.Find<Text>("AmountComputer").text);

        t.Run("click StartGame");

        Assert.Equal("Anna", PlayerPrefs.GetString("Name"));
        Assert.Equal(3, PlayerPrefs.GetInt("ComputerPlayers"));
        // Level 3 is the Game scene, the same index RulesBoard loads.
        Assert.Equal(3, Engine.LoadedLevel);
        // Three computers plus the human make four players.
        Assert.Equal(4, Game().PlayersCount);
    }

    [Theory]
    [InlineData(1, 9)]
    [InlineData(2, 7)]
    [InlineData(3, 7)]
    [InlineData(4, 6)]
    public void DealAndOpeningByTheHighestTriple(int opponents, int handSize)
    {
        // The opponent count doubles as the seed, so each row gets its own deal.
        var t = StartGame(opponents, opponents);
        var game = Game();
        var opener = game.CurrentPlayer;
        var opening = Controller().boardTileStart.transform.GetChild(0).GetComponent<TilesController>();

        Assert.Equal(1, TilesOnBoard());
        Assert.Equal(opponents + 1, game.PlayersCount);
        // Every player was dealt handSize tiles and one of them went to the board as the opening.
        Assert.Equal((opponents + 1) * handSize - 1, game.Players.Sum(p => p.GetTilesCount()));
        // When the human opened, the on-screen hand is one tile short of the deal.
        Assert.Equal(handSize, Hand().Length + (opener.Human ? 1 : 0));
        var triples = game.Players.SelectMany(p => p.GetAllTiles()).Where(x => x.isTrippleNumber()).ToList();
        // The opener played the highest triple, so any triple left in a hand scores less; if the
        // opening is no triple, nobody held one.
        if (opening.isTrippleNumber()) Assert.All(triples, x => Assert.True(x.GetTilePoints() < opening.GetTilePoints()));
        else Assert.Empty(triples);
        // Bonus is 40 for the zero triple, 10 for another triple, none otherwise; a Tile_555
        // opening gives 15 + 10 = 25.
        int bonus = !opening.isTrippleNumber() ? 0 : opening.GetTilePoints() == 0 ? 40 : 10;
        Assert.Equal(opening.GetTilePoints() + bonus, opener.Score);
        Assert.Equal(Color.white, opener.ScoreCountText.color);
        Assert.StartsWith(opener.Name + ": " + opener.Score, opener.ScoreCountText.text);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>Waits out the opening's second, then until the human's turn comes.</summary>
    private static void WaitForHumansTurn(TestHost t)
    {
        t.Run("wait 1.1");
        while (!Game().CurrentPlayer.Human) t.Run("wait 0.1");
    }

    [Fact]
    public void ComputersPlayOneTileATurnWithASecondBetween()
    {
        // Four opponents make five players; the human's own move comes first, then the loop counts
        // four computer placements.
        var t = StartGame(4, 2);
        WaitForHumansTurn(t);
        // The human's move is a draw, then a placement if any tile fits.
        t.Run("click DrawPlayerTile");
        if (TryPlace(t) != null) t.Run("wait 0.5");
        int onBoard = TilesOnBoard(), turns = 0;
        float last = -1;
        while (turns < 4)
        {
            t.Run("wait 0.1");
            // Polling in 0.1 second steps; an unchanged count means no computer has placed yet.
            if (TilesOnBoard() == onBoard) continue;
            Assert.Equal(onBoard + 1, TilesOnBoard());
            Assert.False(Game().CurrentPlayer.Human);
            // From the second placement on, the gap must be about one second; 0.95 to 1.3 allows
            // for the 0.1 polling step.
            if (last >= 0) Assert.InRange(Time.time - last, 0.95f, 1.3f);
            last = Time.time;
            onBoard++;
            turns++;
        }
        // The current player is at index 4, the last of the five.
        Assert.Equal(4, Game().Players.IndexOf(Game().CurrentPlayer));
        Assert.Empty(Engine.Errors);
    }

    /// <summary>Drags the first hand tile that fits a free cell there; the tile placed, or null.</summary>
    internal static TilesController TryPlace(TestHost t)
    {
        // ToList takes a snapshot of the free cells, as each drag moves a tile onto a cell.
        foreach (var cell in Controller().boardTiles.Where(b => b.gameObject.activeSelf && b.transform.childCount == 0).ToList())
        {
            foreach (var tile in Hand())
            {
                // Only pairs the game accepts are dragged.
                if (!Game().isGameTilePlayable(cell, tile, true)) continue;
                t.Run("drag " + tile.name + " " + cell.Row + " " + cell.Column);
                // The drag counts only if the tile now hangs under the cell; otherwise the next
                // tile is tried.
                if (tile.transform.parent == cell.transform) return tile;
            }
        }
        return null;
    }

    [Fact]
    public void HumanMovePlacesAFittingTileOnlyOnTheHumansTurn()
    {
        var t = StartGame(1, 4);
        var game = Game();
        WaitForHumansTurn(t);
        var human = game.CurrentPlayer;

        var stray = Hand()[0];
        var slot = stray.transform.position;
        // A drop on (0,0) is refused: the tile returns to its slot and the cell stays empty.
        t.Run("drag " + stray.name + " 0 0");
        Assert.Equal(slot, stray.transform.position);
        Assert.Equal(0, Controller().boardTiles.First(b => b.Row == 0 && b.Column == 0).transform.childCount);

        // Over a cell it fits and on to an empty place: the tile goes back to the hand.
        var cell = Controller().boardTiles.First(b => b.gameObject.activeSelf && b.transform.childCount == 0 && Hand().Any(x => game.isGameTilePlayable(b, x, true)));
        var fitting = Hand().First(x => game.isGameTilePlayable(cell, x, true));
        // The drag is done by hand: press on the tile, move over the fitting cell, then off the
        // board to (-500, 500) before releasing.
        Input.mousePosition = fitting.transform.position;
        fitting.gameObject.SendMessage("OnMouseDown");
        Input.mousePosition = cell.transform.position;
        t.Frames(2);
        Input.mousePosition = new Vector3(-500, 500, 0);
        t.Frames(2);
        fitting.gameObject.SendMessage("OnMouseUp");
        t.Frames(1);
        Assert.Contains(fitting, Hand());
        Assert.Equal(0, cell.transform.childCount);

        int score = human.Score, tiles = human.GetTilesCount();
        var placed = TryPlace(t);
        Assert.NotNull(placed);
        Assert.DoesNotContain(placed, Hand());
        Assert.Equal(tiles - 1, human.GetTilesCount());
        // The score rises by at least the tile points, since bonuses can add more.
        Assert.True(human.Score >= score + placed.GetTilePoints());

        var onBoard = placed.transform.position;
        // A placed tile can't be dragged to slot 17; it keeps its board position.
        t.Run("drag " + placed.name + " slot 17");
        Assert.Equal(onBoard, placed.transform.position);

        t.Run("wait 1.1");
        // Once the turn has passed, a computer moves and the human's drag is refused.
        Assert.False(game.CurrentPlayer.Human);
        var next = Hand()[0];
        var before = next.transform.position;
        t.Run("drag " + next.name + " 0 0");
        Assert.Equal(before, next.transform.position);
    }

    [Fact]
    public void DrawCostsAPointAndFillsAFreeSlotUnlessTheRestrictionForbidsIt()
    {
        var t = StartGame(1, 4, "DrawRestriction");
        var game = Game();
        WaitForHumansTurn(t);
        var human = game.CurrentPlayer;
        int score = human.Score, hand = Hand().Length;
        // DoTurn with true tells whether the human has a move; the checks after the draw use it to
        // pick the expected case.
        bool canMove = human.DoTurn(game, true);

        t.Run("click DrawPlayerTile");

        // With a move available the restricted draw changes nothing; without one it adds a tile
        // and costs one point.
        if (canMove) Assert.Equal(hand, Hand().Length);
        else Assert.Equal((hand + 1, score - 1), (Hand().Length, human.Score));

        // Restarting with the restriction off, the draw adds a tile and costs a point.
        PlayerPrefs.SetInt("DrawRestriction", 0);
        t.Run("click GoBack", "click StartGame");
        game = Game();
        WaitForHumansTurn(t);
        human = game.CurrentPlayer;
        score = human.Score;
        hand = Hand().Length;
        t.Run("click DrawPlayerTile");
        Assert.Equal(hand + 1, Hand().Length);
        Assert.Equal(score - 1, human.Score);
        Assert.Equal(hand + 1, human.GetTilesCount());
    }

    [Fact]
    public void OptionsMarkPlayableAndHideImpossibleCellsAndSilenceTheSounds()
    {
        var t = StartGame(1, 5, "ShowPossibleTiles", "HideImpossibleTiles");
        // Sound is switched off after this start; the game started again below reads the setting.
        PlayerPrefs.SetInt("UseSound", 0);
        var game = Game();
        WaitForHumansTurn(t);
        string shown = t.Run("show");

        // Expected marks are the game's playable cells that some tile in hand fits.
        var playable = game.GetAllPlayableBoardTiles().Where(b => Hand().Any(h => game.isGameTilePlayable(b, h, true))).ToList();
        var marked = Controller().boardTiles.Where(b => b.GetComponent<SpriteRenderer>().sprite == b.SpritePlayable).ToList();
        Assert.NotEmpty(marked);
        // Sorting by Row * 100 + Column compares the two lists as sets, which holds while columns
        // stay below 100.
        Assert.Equal(playable.OrderBy(b => b.Row * 100 + b.Column), marked.OrderBy(b => b.Row * 100 + b.Column));
        // The host's show output marks the playable cells with an asterisk.
        Assert.Contains("*", shown);
        Assert.True(game.HideImpossibleTiles);

        t.Run("click GoBack", "click StartGame", "wait 5");
        // The host prints "(sound:" lines when a sound plays; with sound off none may appear.
        Assert.DoesNotContain("(sound:", t.Run("click DrawPlayerTile", "wait 3"));
    }

    [Fact]
    public void RoundsEndWithResultsAndTheGameEndCountsTheStatistics()
    {
        // toggleEnd200 makes the game end at 200 points.
        var t = StartGame(1, 3, "toggleEnd200");
        var game = Game();
        PlayUntilRoundEnds(t);
        Assert.True(Panel("EndRound"));
        // The result text is German or English, depending on the language.
        Assert.Contains(t.Host.Find<Text>("Result").text, new[] { "Zwischenstand", "end of round" });
        Assert.Equal(game.Players[0].Name, t.Host.Find<Text>("PlayerName0").text);
        Assert.Equal(game.Players[1].Score.ToString(), t.Host.Find<Text>("PlayerScore1").text);

        int[] scores = game.Players.Select(p => p.Score).ToArray();
        t.Run("click buttonContinue");
        Assert.False(Panel("EndRound"));
        Assert.Equal(1, TilesOnBoard());
        // After continuing, only the new opener's score changes, by the new opening; the sum
        // expression adds that change to the old total.
        Assert.Equal(scores.Sum() + game.CurrentPlayer.Score - scores[game.Players.IndexOf(game.CurrentPlayer)], game.Players.Sum(p => p.Score));

        while (!Panel("End"))
        {
            PlayUntilRoundEnds(t);
            if (Panel("EndRound")) t.Run("click buttonContinue");
        }
        var human = game.GetHumanPlayer();
        var best = game.Players.Where(p => !p.Human).Max(p => p.Score);
        bool humanWon = human.Score > best;
        string result = t.Host.Find<Text>("Result").text;
        string won = WebTests.Secure("GamesWon");
        string lost = WebTests.Secure("GamesLost");
        // A tie asserts neither message.
        if (human.Score > best) Assert.Equal(("Congratulations you won!", "1", ""), (result, won, lost));
        if (human.Score < best) Assert.Equal(("Come on, next time you'll win", "", "1"), (result, won, lost));
        Assert.True(game.Players.Max(p => p.Score) >= 200);

        t.Run("click buttonNewGame");
        Assert.False(Panel("End"));
        // After a new game, the total equals the opener's score alone.
        Assert.Equal(game.CurrentPlayer.Score, game.Players.Sum(p => p.Score));

        t.Run("click GoBack");
        Assert.Equal(1, Engine.LoadedLevel);
        t.Run("click LoadStart");
        // The won and lost counts stored at the game end appear in the start scene's statistics
        // line.
        Assert.Matches(humanWon ? "won: 1 .* lost: 0" : "won: 0 .* lost: 1", t.Host.Find<Text>("Statistics").text);
        t.Run("click StartSolo", "click StartGame", "click QuitGame");
        // QuitGame finishes the host.
        Assert.True(t.Host.Finished);
        Assert.Empty(Engine.Errors);
    }
}
