using System.Collections.Generic;
using UnityEngine;

public class GameClient : GameBase
{
    private NetworkView networkView;

    public GameClient(NetworkView networkView
                        , GameObject playersTileArea
                        , List<TilesController> TilesControllers
                        , BoardTile[] boardTiles)
        : base(playersTileArea, TilesControllers, boardTiles)
    {
        this.networkView = networkView;
        
        //Spielregeln aus Playerprefs laden
        DrawRestriction = PlayerPrefs.GetInt("DrawRestrictionRPC", 0) == 1;
        HideImpossibleTiles = PlayerPrefs.GetInt("HideImpossibleTilesRPC", 0) == 1;
        ShowPossibleTiles = PlayerPrefs.GetInt("ShowPossibleTilesRPC", 0) == 1;
        // The 200 check runs after the 300 check, so when both toggles are set the game ends at
        // 200 points.
        this.EndGameAtPoints = 400;
        if (PlayerPrefs.GetInt("toggleEnd300RPC", 0) == 1)
        {
            EndGameAtPoints = 300;
        }
        if (PlayerPrefs.GetInt("toggleEnd200RPC", 0) == 1)
        {
            EndGameAtPoints = 200;
        }
    }


    /* Überschreibt die Startmethode.
    * Sammelt Authentifizierungsdaten des Spielers aus dem SecurePlayerPrefs.
    * Spieler(in), also Client, wird hinzugefügt, anzeigen erlaubt.
    */
    public override void Start()
    {
        // Name and Id fall back to passwordDefault only when the key is absent; a stored value
        // that fails to decrypt is returned as whatever TryDecrypt leaves in its out value.
        string Name = SecurePlayerPrefs.GetString("RegUserName", SecurePlayerPrefs.passwordDefault);
        string Id = SecurePlayerPrefs.GetString("InternalUserId", SecurePlayerPrefs.passwordDefault);

        AddPlayer(Id, Name, true, false);
    }

    /* Überschreibt die DrawPlayerTile Methode.
     * Auf dem Client wird kein Spielstein gezogen, es wird null zurückgegeben.
     */
    public override TilesController DrawPlayerTile(int i, PlayerBase player, bool doCounting = true)
    {
        // Callers of DrawPlayerTile on the client must handle a null result.
        return null;
    }


    /// <summary>
    /// Left empty so that turn order on the client is never advanced locally.
    /// </summary>
    public override void SwitchNextPlayer()
    {
        //Überschreibt diese Methode im Client zunächst um
        //der Client kann somit nicht mehr den nextPlayer setzen
    }

}
