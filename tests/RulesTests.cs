/*
 * Checks the placement and scoring rules on a fresh RulesBoard per test: edges must match, and a
 * placed tile is turned to fit. It also covers the opening and triple bonuses, the hexagon and
 * bridge bonuses, hand sizes per player count, the end score taken from prefs, and hiding cells no
 * remaining tile can fill. Place asserts that the game accepts the move and returns the score
 * difference, so expected totals read as tile points plus bonus.
 */
using UnityEngine;
using Xunit;

public class RulesTests
{
    [Fact]
    public void EdgesMustMatchAndTheTileIsTurnedToFit()
    {
        var b = new RulesBoard();
        b.Place("Tile_123", 4, 9);

        Assert.False(b.Game.isGameTilePlayable(b.Cell(4, 10), b.Tiles["Tile_455"], true));
        Assert.False(b.Game.SetBoardTileWithGameTile(b.Cell(4, 10), b.Tiles["Tile_455"], false));
        // Cell (0,0) touches no placed tile, so it is refused even for Tile_233, which is accepted
        // beside the opening below.
        Assert.False(b.Game.isGameTilePlayable(b.Cell(0, 0), b.Tiles["Tile_233"], true));

        TilesController opening = b.Tiles["Tile_123"];
        TilesController tile = b.Tiles["Tile_233"];
        // Placing the tile turns it, so the edge values compared after placement are its turned
        // values.
        Assert.True(b.Game.isGameTilePlayable(b.Cell(4, 10), tile, true));
        b.Place("Tile_233", 4, 10);
        // (4,9) points up: its right edge is B,C; (4,10) points down: its left edge is A,C.
        Assert.Equal(opening.GetValueB(), tile.GetValueA());
        Assert.Equal(opening.GetValueC(), tile.GetValueC());
    }

    /// <summary>
    /// Expected points are tile points plus bonus: 15 + 10 for a non-zero triple, 0 + 40 for the
    /// zero triple, and 12 with no bonus for Tile_345, which is not a triple.
    /// </summary>
    [Theory]
    [InlineData("Tile_555", 15 + 10)]
    [InlineData("Tile_000", 0 + 40)]
    [InlineData("Tile_345", 12)]
    public void OpeningScoresTheTileAndTheTripleBonus(string tile, int points)
    {
        var b = new RulesBoard();
        Assert.Equal(points, b.Place(tile, 4, 9));
        // A second fresh board opens at another cell, so the score must not depend on where the
        // opening lies.
        Assert.Equal(points, new RulesBoard().Place(tile, 2, 3));
    }

    [Fact]
    public void LaterTriplesGetNoOpeningBonus()
    {
        var b = new RulesBoard();
        b.Place("Tile_555", 4, 9);
        b.Place("Tile_455", 4, 10);
        b.Place("Tile_445", 4, 11);
        // Tile_444 is a triple but not the opening, so it scores only its 12 points.
        Assert.Equal(12, b.Place("Tile_444", 4, 12));
    }

    [Fact]
    public void ClosingAHexagonScoresSixty()
    {
        var b = new RulesBoard();
        // The six cells around one corner (value 1 there), placed round the ring; (4,9) closes it.
        b.Place("Tile_111", 4, 8);
        b.Place("Tile_011", 4, 7);
        b.Place("Tile_001", 3, 7);
        b.Place("Tile_012", 3, 8);
        b.Place("Tile_122", 3, 9);

        // 4 points for the tile plus 60 for closing the ring of six.
        Assert.Equal(4 + 60, b.Place("Tile_112", 4, 9));
    }

    [Fact]
    public void TouchingATileOnlyAtACornerScoresABridge()
    {
        var b = new RulesBoard();
        // A path from (4,7) over row 5 to (4,10); (4,9) then meets (4,7) at a corner, with (4,8) and (3,9) empty.
        string[] path = { "Tile_002", "Tile_000", "Tile_001", "Tile_011", "Tile_012", "Tile_122", "Tile_223", "Tile_023" };
        // Each cell pairs by index with the tile at the same index in path.
        var cells = new[] { (4, 7), (4, 6), (5, 6), (5, 7), (5, 8), (5, 9), (5, 10), (4, 10) };
        for (int i = 0; i < path.Length; i++) b.Place(path[i], cells[i].Item1, cells[i].Item2);

        // 4 points for the tile plus 30 for the bridge.
        Assert.Equal(4 + 30, b.Place("Tile_022", 4, 9));
    }

    [Theory]
    [InlineData(2, 9)]
    [InlineData(3, 7)]
    [InlineData(4, 7)]
    [InlineData(5, 6)]
    public void HandSizeDependsOnThePlayers(int players, int tiles)
    {
        var b = new RulesBoard();
        // The board starts with one player, so the loop adds players - 1 more.
        for (int i = 1; i < players; i++) b.Game.AddPlayer("p" + i, "P" + i, false, false);
        // The constructor set a score text only for the first player, so the added ones share it.
        foreach (var p in b.Game.Players) p.ScoreCountText = b.Player.ScoreCountText;
        // All tiles are reset before the deal, which should give 9, 7, 7 and 6 tiles for 2 to 5
        // players.
        foreach (var t in b.Tiles.Values) t.Reset();

        b.Game.GivePlayerTiles();

        Assert.All(b.Game.Players, p => Assert.Equal(tiles, p.GetTilesCount()));
    }

    [Theory]
    [InlineData(false, false, 400)]
    [InlineData(false, true, 300)]
    [InlineData(true, false, 200)]
    [InlineData(true, true, 200)]
    public void EndScoreComesFromTheOptions(bool end200, bool end300, int points)
    {
        // Prefs are reloaded first, so options from earlier tests don't affect the result.
        PlayerPrefs.Load(null);
        PlayerPrefs.SetInt("toggleEnd200", end200 ? 1 : 0);
        PlayerPrefs.SetInt("toggleEnd300", end300 ? 1 : 0);
        // Only the end score is read, so the game is built with nulls; toggleEnd200 wins when both
        // toggles are set.
        Assert.Equal(points, new GameSolo(null, null, null).EndGameAtPoints);
    }

    [Fact]
    public void CellsNoRemainingTileCanFillAreHidden()
    {
        // The pool holds only three tiles; after the zero tile, neither Tile_555 nor Tile_111 fits
        // beside it, so its neighbours hide.
        var b = new RulesBoard("Tile_000", "Tile_555", "Tile_111");
        b.Place("Tile_000", 4, 9);
        b.Game.CheckImpossibleMoveTiles();
        Assert.False(b.Cell(4, 8).gameObject.activeSelf);
        Assert.False(b.Cell(4, 10).gameObject.activeSelf);
        Assert.False(b.Cell(3, 9).gameObject.activeSelf);
        Assert.True(b.Cell(0, 0).gameObject.activeSelf);

        // With Tile_001 left, a tile with zeros can still match, so the neighbour stays shown.
        var fits = new RulesBoard("Tile_000", "Tile_001");
        fits.Place("Tile_000", 4, 9);
        fits.Game.CheckImpossibleMoveTiles();
        Assert.True(fits.Cell(4, 8).gameObject.activeSelf);
    }
}
