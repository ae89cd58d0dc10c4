using System.Collections.Generic;
using Assets.BL;
using UnityEngine;

public class GameServer : GameBase
{
    private NetworkView networkView;

    public GameServer(NetworkView networkView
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
        // Same rule loading as GameClient; the 200 toggle wins over 300 because it is checked
        // last.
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
     * Spieler(in), also Server, wird hinzugefügt und dieses Spielerobjekt auf anderen Clients migriert.
     */
    public override void Start()
    {
        string Name = SecurePlayerPrefs.GetString("RegUserName", SecurePlayerPrefs.passwordDefault);
        string Id = SecurePlayerPrefs.GetString("InternalUserId", SecurePlayerPrefs.passwordDefault);

        // The host adds itself locally first, then announces itself to all peers below.
        AddPlayer(Id, Name, true, false);

        networkView.RPC("AddPlayerNetwork", RPCMode.All, Id, Name);

        // Each player collected in UserInfo.networkPlayers is announced to everyone, the host
        // included, because RPCMode.All also runs locally.
        foreach (KeyValuePair<string, UserInfo.playeridname> netPlayer in UserInfo.networkPlayers)
        {
            networkView.RPC("AddPlayerNetwork", RPCMode.All, netPlayer.Value.id, netPlayer.Value.name);
        }

        // The list is cleared after the broadcast, so a second Start sends only the host again.
        UserInfo.networkPlayers.Clear();
    }

    /* Überschreibt die DrawPlayerTile Methode.
    * Stellt sicher dass an die Clients mechanismen übermittelt werden damit erkennbar is dass der Server gezogen hat
    */
    public override TilesController DrawPlayerTile(int i, PlayerBase player, bool doCounting = true)
    {
        // The base draw runs first; the event below then carries the same slot and tile so clients
        // can mirror the draw.
        TilesController controller = base.DrawPlayerTile(i, player, doCounting);

        InformPlayerTileChanged(new PlayerTilesChangedEventArgs
        {
            player = player,
            playersAreaSlot = i,
            tile = controller,
            reason = PlayerTilesChangedEventArgs.changeType.tileDraw

        });

        return controller;
    }

}
