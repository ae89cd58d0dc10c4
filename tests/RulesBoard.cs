using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The Game scene's board and tiles with its GameController switched off, and a GameSolo of the
/// test's own on them, with one computer player to move: for the rules the game rests on.
/// </summary>
internal class RulesBoard
{
    public readonly GameSolo Game;
    public readonly PlayerBase Player;
    public readonly Dictionary<string, TilesController> Tiles;
    public readonly GameController Scene;

    public RulesBoard(params string[] pool)
    {
        Engine.Reset();
        SceneBuilder.RegisterAll();
        Engine.LoadScene(3);
        var c = Scene = Object.FindObjectOfType<GameController>();
        c.enabled = false;
        Engine.Frame(0.05f);
        Tiles = Engine.SceneObjects().Select(o => o.GetComponent<TilesController>()).Where(t => t != null).ToDictionary(t => t.name);
        var tiles = pool.Length == 0 ? Tiles.Values.ToList() : pool.Select(n => Tiles[n]).ToList();
        Game = new GameSolo(c.PlayersTileArea, tiles, c.boardTiles);
        Game.AddPlayer("c", "Computer", false, false);
        Player = Game.Players[0];
        Player.ScoreCountText = c.ScoreCountTextHuman;
        Game.CurrentPlayer = Player;
    }

    public BoardTile Cell(int row, int column)
    {
        return Game.GetBoardTile(row, column);
    }

    /// <summary>Places the tile through the game's own check and returns the points it scored.</summary>
    public int Place(string tile, int row, int column)
    {
        int before = Player.Score;
        Assert.True(Game.SetBoardTileWithGameTile(Cell(row, column), Tiles[tile], false), tile + " should fit at " + row + "," + column);
        return Player.Score - before;
    }
}
