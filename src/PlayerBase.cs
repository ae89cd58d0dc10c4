/*
 * Models a player holding a hand of tiles, with a score and a UI text showing name, score and hand
 * size. Every change to the hand refreshes that text, so ScoreCountText must be set before tiles
 * are added, removed or cleared. The computer's DoTurn places the first hand tile that fits a
 * playable board tile. The human variant only reports whether such a match exists, and the network
 * variant keeps the base answer of false.
 */
using System.Collections.Generic;
using UnityEngine.UI;

public class PlayerBase
{
    protected List<TilesController> tilesControllers = new List<TilesController>();

    public string Id { get; set; }
    public string Name { get; set; }
    public int Score { get; set; }
    public bool Human { get; set; }
    public Text ScoreCountText;

    public PlayerBase()
    {
    }

    public void ResetScore() {
        Score = 0;
    }

    public void AddTile(TilesController tile)
    {
        tilesControllers.Add(tile);
        UpdateScoreCountText();
    }

    public bool RemoveTile(TilesController tile)
    {
        var worked = tilesControllers.Remove(tile);
        UpdateScoreCountText();
        return worked;
    }




    public void ClearAllTiles() {
        tilesControllers.Clear();
        UpdateScoreCountText();
    }

    /// <summary>
    /// When mustbeTripple is true, only triple-number tiles count. Ties keep the first tile found,
    /// and no match gives null.
    /// </summary>
    public TilesController GetHighestTile(bool mustbeTripple) {
        TilesController highestTile = null;
        foreach (TilesController controller in tilesControllers)
        {
            if (!mustbeTripple || controller.isTrippleNumber())
            {
                if (highestTile == null || controller.GetTilePoints() > highestTile.GetTilePoints())
                {
                    highestTile = controller;
                }
            }
        }
        return highestTile;
    }

    internal void UpdateScoreCountText()
    {
        ScoreCountText.text = Name + ": " + Score + "\r\n" + language.GetString(language.languageid.STEINE) + GetTilesCount();
    }

    

    public int GetTilesCount()
    {
        return tilesControllers.Count;
    }


    /// <summary>
    /// Returns the live list itself, so a caller's changes alter this hand without refreshing the
    /// text.
    /// </summary>
    public List<TilesController> GetAllTiles()
    {
        return tilesControllers;
    }


    public virtual bool DoTurn(GameBase gameController, bool checkOnly=false) {
        return false;
    }



}

public class PlayerComputer : PlayerBase {


    public PlayerComputer()
    {
    }

    public override bool DoTurn(GameBase gameController, bool checkOnly = false)
    {
        var isPossible = false;

        // Hand tiles are tried in hand order against every playable board tile. Both loops stop at
        // the first success, so at most one tile is placed per call.
        var freeTiles = gameController.GetAllPlayableBoardTiles(true);

        foreach (TilesController controller in tilesControllers)
        {
            foreach (BoardTile tile in freeTiles)
            {
                isPossible = gameController.isGameTilePlayable(tile, controller, true);
                if (isPossible && !checkOnly)
                {
                    // Placement can still fail here, and then the search continues with the next
                    // board tile.
                    isPossible = gameController.SetBoardTileWithGameTile(tile, controller, true);
                }
                if (isPossible == true) break;
            }
            if (isPossible == true)
                break;
        }

        UpdateScoreCountText();

        return isPossible;
    }
}

public class PlayerHuman : PlayerBase {

    public PlayerHuman()
    {
    }

    public override bool DoTurn(GameBase gameController, bool checkOnly = false)
    {
        var isPossible = false;

        List<BoardTile> freeTiles = gameController.GetAllPlayableBoardTiles(true);

        foreach (TilesController controller in tilesControllers)
        {
            foreach (BoardTile tile in freeTiles)
            {
                isPossible = gameController.isGameTilePlayable(tile, controller, true);
                if (isPossible) break;
            }
            if (isPossible)
                break;
        }

        return isPossible;
    }
}


public class PlayerNetwork : PlayerBase
{
    public PlayerNetwork()
    {

    }
}
