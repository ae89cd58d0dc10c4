/*
 * Runs a game on one device with one human and up to four computer players. DoComputerPlayer lets
 * a computer draw free tiles until one can be placed or none remain. For the human, it only checks
 * whether any move is left.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameSolo : GameBase
{
    public GameSolo(GameObject playersTileArea, List<TilesController> TilesControllers, BoardTile[] boardTiles)
        : base(playersTileArea, TilesControllers, boardTiles)
    {

    }

    public override void Start()
    {
        AddPlayers();
    }

    private void AddPlayers() {
         AddPlayer("human", PlayerPrefs.GetString("Name", "Spieler"), true, false);

         // With a stored value of 6 the loop still stops at i = 4. The ids start at 0, while the
         // shown names start at 1.
         for (int i = 0; i < PlayerPrefs.GetInt("ComputerPlayers", 1) && i < 4; i++)
         { 
             AddPlayer("Computer " + i, "Computer " + (i + 1), false, false);
         } 
    }

    //Tut, was zu tun ist. In GameBase wird geschaut, ob alle Plaettchen gezogen oder nicht mehr auf dem Board gelegt werden koennen
    protected override void DoComputerPlayer() {
        if ( !CurrentPlayer.Human )
        {
            bool turnDone = false;
            do
            {
                turnDone = CurrentPlayer.DoTurn(this);

                if (!turnDone)
                {
                    TilesController tile = GetNextFreeTile(true);

                    if (tile == null) break;
                    CurrentPlayer.AddTile(tile);
                    CurrentPlayer.UpdateScoreCountText();

                    this.InformPlayerTileChanged(new PlayerTilesChangedEventArgs
                    {
                        player = CurrentPlayer,
                        reason = PlayerTilesChangedEventArgs.changeType.tileDraw,
                        tile = tile
                    });
                }

            } while (turnDone == false);
            // This is reached only through the break when no free tile was left, so the turn
            // passes on.
            if (turnDone == false)
            {
                SwitchNextPlayer();
            }
        }
        else
        {
            // checkOnly true places nothing, so the turn passes only when the human has no
            // playable tile and nothing is left to draw.
            if (!CurrentPlayer.DoTurn(this, true) && this.GetFreeTiles().Count == 0)
            {
                SwitchNextPlayer();
            }
        }
    }
}
