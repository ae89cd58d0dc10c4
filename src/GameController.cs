/*
 * Runs a round-based tile game in a Unity scene and picks solo, server or client rules from the
 * current network role. Start builds the matching GameBase, attaches its event handlers and starts
 * it. The first Update then calls StartGame, which resets tiles and deals them; in solo or server
 * play it also puts the highest tile on the start slot. Each placed tile ends the turn. EndGame
 * saves the results to PlayerPrefs and shows either the final screen or the round screen. The RPC
 * methods keep board placements, draws, scores and the current player in step between peers,
 * matching players by name and tiles by their three values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameController : MonoBehaviour
{
    public GameObject PlayersTileArea;

    public Text ScoreCountTextHuman;
    /// <summary>
    /// One label for each non-human player, used in the order those players are added. Every label
    /// is hidden in Start and shown only when its player joins.
    /// </summary>
    public Text[] ScoreCountTextComputer;

    public BoardTile boardTileStart;
    /// <summary>
    /// Board slots passed to the game logic in Start, and reactivated and reset by every
    /// ResetGameTiles.
    /// </summary>
    public BoardTile[] boardTiles;

    public GameObject End;
    public GameObject EndRound;



    /// <summary>
    /// Game logic for the active network role. It is set in Start before any handler is subscribed,
    /// so the handlers can always rely on it.
    /// </summary>
    private GameBase gameBL;

    public AudioSource audiosuccess1;
    public AudioSource audiosuccess2;
    public AudioSource audiopickup;
    public AudioSource audiotile;


    /// <summary>
    /// The game logic receives this same list object in Start while it is still empty.
    /// ResetGameTiles fills it once from the scene and then reuses it every round.
    /// </summary>
    private List<TilesController> tilesControllers = new List<TilesController>();
    /// <summary>
    /// Names of clients that pressed continue. The server restarts once it holds one name per
    /// non-server player, and EndGame clears it.
    /// </summary>
    private List<String> PlayersReady = new List<string>();

    public Scrollbar scrollbar;
    public Button buttonContinue;
    public Button buttonNewGame;

    private bool UseSound;

    public GameObject networkError;
    /// <summary>
    /// Makes Update call StartGame exactly once, on the first frame.
    /// </summary>
    private bool gameStarted;

    void Start()
    {
        if (SystemInfo.deviceType == DeviceType.Handheld)
        {
            scrollbar.gameObject.SetActive(false);
        }

        for (int index = 0; index < ScoreCountTextComputer.Length; index++)
        {
            ScoreCountTextComputer[index].gameObject.SetActive(false);
        }

        // With neither the server nor the client role active, the game runs solo and the logic
        // gets no networkView.
        if (Network.isServer)
        {
            gameBL = new GameServer(networkView, PlayersTileArea, tilesControllers, boardTiles);
        }
        else if (Network.isClient)
        {
            gameBL = new GameClient(networkView, PlayersTileArea, tilesControllers, boardTiles);
        }
        else
        {
            gameBL = new GameSolo(PlayersTileArea, tilesControllers, boardTiles);
        }

        // Subscribing before gameBL.Start means any event that Start raises already reaches these
        // handlers.
        gameBL.OnPlayerChanged += gameBL_OnPlayerChanged;
        gameBL.OnPlayerTilesChanged += gameBL_OnPlayerTilesChanged;
        gameBL.OnGameChanged += gameBL_OnGameChanged;
        gameBL.OnSetBoardTileWithGameTile += gameBL_OnSetBoardTileWithGameTile;
        gameBL.OnPlayersPointChanged += gameBL_OnPlayersPointChanged;

        gameBL.Start();

        InitialziseCamera();

        // ReadPlayerPrefs runs after gameBL.Start, so UseSound is still false during that call and
        // any sound it would trigger stays silent.
        ReadPlayerPrefs();
    }

    private void gameBL_OnPlayersPointChanged(object sender, PlayersPointChangedEventArgs e)
    {
        // Only points from a correct placement or a tile draw play a sound. Any other reason is
        // ignored here.
        if (UseSound && e.reason == PlayersPointChangedEventArgs.changeType.correctPlaced)
        {
            audiosuccess1.Play();
        }

        if (UseSound && e.reason == PlayersPointChangedEventArgs.changeType.tileDraw)
        {
            audiopickup.Play();
        }
    }

    private void gameBL_OnSetBoardTileWithGameTile(object sender, PlayerTilesChangedEventArgs e)
    {
        // Only tilePlaced events are handled. e.sendRPC decides whether the placement is forwarded
        // to the other peers as row, column and the three tile values.
        if (e.reason == PlayerTilesChangedEventArgs.changeType.tilePlaced)
        {
            if (e.sendRPC)
            {
                networkView.RPC("RPC_SetBoardTileWithGameTile", RPCMode.Others, e.row, e.column, e.tile.GetValueA(), e.tile.GetValueB(), e.tile.GetValueC());
            }
            if (UseSound)
            {
                audiotile.Play();
            }

            // Every placement ends the turn through the coroutine. Solo games pause one second
            // first.
            StartCoroutine(WaitBeforeSwitch());
        }
    }

    private void gameBL_OnGameChanged(object sender, GameChangedEventArgs e)
    {
        EndGame();
    }

    private void ReadPlayerPrefs()
    {
        // Sound defaults to on when the key has never been stored.
        UseSound = (PlayerPrefs.GetInt("UseSound", 1) == 1);

        string gamesPlayed = PlayerPrefs.GetString("GamesPlayed");
        // The counter is stored as a string, and a missing or empty value counts as zero, so the
        // first game writes 1. A non-numeric stored value makes Convert.ToInt32 throw.
        int gamesPlayedInt = (string.IsNullOrEmpty(gamesPlayed)) ? 0 : Convert.ToInt32(gamesPlayed);
        gamesPlayedInt++;
        PlayerPrefs.SetString("GamesPlayed", gamesPlayedInt.ToString());
    }

    static private void InitialziseCamera()
    {
    }

    void gameBL_OnPlayerChanged(object sender, PlayerChangedEventArgs e)
    {
        if (e.reason == PlayerChangedEventArgs.changeType.added)
        {
            GameBase gb = sender as GameBase;
            // This index assumes the human is added first. For example, the second player added
            // makes PlayersCount 2, which gives index 1 and label ScoreCountTextComputer[0].
            int nTextComputerIndex = gb.PlayersCount - 1;

            if (e.player.Human)
            {
                e.player.ScoreCountText = ScoreCountTextHuman;
                ScoreCountTextHuman.text = e.player.Name;
            }
            else
            {
                e.player.ScoreCountText = ScoreCountTextComputer[nTextComputerIndex - 1];
                ScoreCountTextComputer[nTextComputerIndex - 1].text = e.player.Name;
                ScoreCountTextComputer[nTextComputerIndex - 1].gameObject.SetActive(true);
            }
        }

        // Only the server announces turn changes. When there is no current player it sends an
        // empty name.
        if (e.reason == PlayerChangedEventArgs.changeType.currentchanged  &&  Network.isServer)
        {
            networkView.RPC("SetCurrentPlayerNetworkFromServer", RPCMode.Others, (e.player != null)?e.player.Name:String.Empty);
        }
    }

    void Update()
    {
        // Update first runs after every Start in the scene has completed, so the first round
        // begins with all objects initialised.
        if (!gameStarted)
        {
            gameStarted = true;
            StartGame();
        }
    }

    public void StartGame()
    {
        // Leaving the final screen resets all scores. A client also tells the server that it is
        // continuing.
        if (End.activeSelf)
        {
            if (Network.isClient)
            {
                networkView.RPC("ClientContinues", RPCMode.Server, new object[] { gameBL.GetHumanPlayer().Name, 1 });
            }
            gameBL.ResetScoreCount();
            End.SetActive(false);
        }

        // Leaving the round screen keeps the scores and only hides the panel.
        if (EndRound.activeSelf)
        {
            if (Network.isClient)
            {
                networkView.RPC("ClientContinues", RPCMode.Server, new object[] { gameBL.GetHumanPlayer().Name, 1 });
            }
            EndRound.SetActive(false);
        }

        ResetGameTiles();

        foreach (PlayerBase player in gameBL.Players)
        {
            player.ClearAllTiles();
        }

        // Only solo and server deal tiles. Clients receive theirs through DrawPlayerTileNetwork.
        if (isSoloGame() || Network.isServer)
        {
            gameBL.GivePlayerTiles();
        }

        // The player holding the highest tile starts. The search first uses GetHighestTile(true)
        // and repeats with false only if nobody had a match. Because the comparison is strict, a
        // tie keeps the earlier player: with two tiles worth 12, the first player in Players wins.
        if (isSoloGame())
        {
            gameBL.CurrentPlayer = null;
            int highestTileValue = -1;
            TilesController tcstart = null;

            foreach (PlayerBase player in gameBL.Players)
            {
                TilesController tc = player.GetHighestTile(true);
                if (tc != null  &&  tc.GetTilePoints() > highestTileValue)
                {
                    highestTileValue = tc.GetTilePoints();
                    tcstart = tc;
                    gameBL.CurrentPlayer = player;
                }
            }

            if (gameBL.CurrentPlayer == null)
            {
                foreach (PlayerBase player in gameBL.Players)
                {
                    TilesController tc = player.GetHighestTile(false);
                    if (tc != null && tc.GetTilePoints() > highestTileValue)
                    {
                        highestTileValue = tc.GetTilePoints();
                        tcstart = tc;
                        gameBL.CurrentPlayer = player;
                    }                    
                }
            }
        
            gameBL.SetBoardTileWithGameTile(boardTileStart, tcstart, true);
            // Moves the start tile onto the start slot's x and y, at z -1.
            tcstart.gameObject.transform.position = new Vector3(boardTileStart.transform.position.x, boardTileStart.transform.position.y, -1f);
            gameBL.CurrentPlayer.UpdateScoreCountText();
        }
        else if (Network.isServer)
        {
            // This repeats the solo search, but the result is kept in maxPlayer and assigned only
            // after the loops. The tile is placed through SetBoardTileWithGameTile and its
            // transform is not moved.
            PlayerBase maxPlayer = null;

            gameBL.CurrentPlayer = null;
            int highestTileValue = -1;
            TilesController tcstart = null;

            foreach (PlayerBase player in gameBL.Players)
            {
                TilesController tc = player.GetHighestTile(true); 
                if (tc != null && tc.GetTilePoints() > highestTileValue)
                {
                    highestTileValue = tc.GetTilePoints();
                    tcstart = tc;
                    maxPlayer = player;
                }
            }
            
            if (tcstart == null)
            {
                foreach (PlayerBase player in gameBL.Players)
                {
                    TilesController tc = player.GetHighestTile(false);
                    if (tc != null && tc.GetTilePoints() > highestTileValue)
                    {
                        highestTileValue = tc.GetTilePoints();
                        maxPlayer = player;
                        tcstart = tc;
                    }
                }
            }
            
            gameBL.CurrentPlayer = maxPlayer;

            BoardTile current = boardTileStart;
            SetBoardTileWithGameTile(current, tcstart);
            gameBL.CurrentPlayer.UpdateScoreCountText();
        }
    }

    

    public void ForceEndGame()
    {
        Application.Quit();
    }

    public void ContinueGame()
    {
        // Solo restarts at once. A client reports ready and restarts locally. The server restarts
        // only when PlayersReady holds Players.Count - 1 names, so three players need two ready
        // clients.
        if (isSoloGame())
        {
            StartGame();
        }

        if (Network.isClient)
        {
            networkView.RPC("PlayerReady", RPCMode.Server, new object[] { gameBL.GetHumanPlayer().Id, gameBL.GetHumanPlayer().Name });
            StartGame();
        }

        if (Network.isServer && PlayersReady.Count == gameBL.Players.Count - 1)
        {
            StartGame();
        }
    }

    private void SetPlayerScore(PlayerBase player, int nAddPoints)
    {        
        // Only solo and server change the score; a client just refreshes its label. The server
        // then pushes the new total to the others by player name.
        if (isSoloGame() || Network.isServer)
        {
            player.Score += nAddPoints;
        }
        if (Network.isServer)
        {
            networkView.RPC("SetPlayerScoreNetwork", RPCMode.Others, player.Name, player.Score);
        }
        player.UpdateScoreCountText();
    }

    /// <summary>
    /// Finds a tile by its three values in any rotation. It tries A,B,C equal to a,b,c, then B,C,A
    /// equal to a,b,c, then C,A,B. For example, asking for 1,2,3 also matches a tile with A=3, B=1,
    /// C=2. FindLast returns the last match in the list.
    /// </summary>
    private TilesController GetTile(int a, int b, int c, bool count)
    {
        TilesController tc = tilesControllers.FindLast(
            delegate(TilesController t)
            {
                return (t.GetValueA() == a && t.GetValueB() == b && t.GetValueC() == c);
            });

        // The ! test uses Unity's object check and is true when FindLast found nothing.
        if (!tc)
        {
            tc = tilesControllers.FindLast(
            delegate(TilesController t)
            {
                return (t.GetValueB() == a && t.GetValueC() == b && t.GetValueA() == c);
            });
        }

        if (!tc)
        {
            tc = tilesControllers.FindLast(
            delegate(TilesController t)
            {
                return (t.GetValueC() == a && t.GetValueA() == b && t.GetValueB() == c);
            });
        }

        return tc;
    }

    private bool isSoloGame()
    {
        return (Network.isClient == false && Network.isServer == false);
    }

    internal bool isHumanPlayerActive()
    {
        return (gameBL.CurrentPlayer == gameBL.GetHumanPlayer());
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    private void ResetGameTiles()
    {
        // The tiles are collected only on the first call, when the cache is empty, and each one is
        // deactivated as it is cached.
        if (tilesControllers.Count == 0)
        {
            GameObject[] tileGameObjects = GameObject.FindGameObjectsWithTag("Tile");
            foreach (GameObject child in tileGameObjects)
            {
                child.SetActive(false);
                TilesController tileController = child.GetComponent<TilesController>();
                tilesControllers.Add(tileController); 
            }
        }

        gameBL.ResetGameTiles();
        
        foreach (BoardTile bT in boardTiles)
        {
            bT.gameObject.SetActive(true);
            bT.SetNormal();
        }

        // Every tile is put back under this object's first child before Reset, so each round
        // starts with all tiles under one parent wherever they were placed.
        GameObject tilesGameObject = gameObject.transform.GetChild(0).gameObject;
        foreach (TilesController tilecontroller in tilesControllers)
        {
            tilecontroller.gameObject.transform.parent = tilesGameObject.transform;
            tilecontroller.Reset();
        }
    }

    internal bool SetBoardTileWithGameTile(BoardTile current, TilesController tilesController)
    {
        return gameBL.SetBoardTileWithGameTile(current, tilesController, true);
    }

    internal bool SetPlayersTileWithGameTile(BoardTile current, TilesController tilesController)
    {
        return gameBL.SetPlayersTileWithGameTile(current, tilesController);
    }

    void gameBL_OnPlayerTilesChanged(object sender, PlayerTilesChangedEventArgs e)
    {
        if (UseSound)
        {
            audiopickup.Play();
        }

        if (!isSoloGame())
        {
            // In network play each draw is sent to the other peers with the hand slot and the tile
            // values, and GetTile finds the same tile there.
            networkView.RPC("DrawPlayerTileNetwork", RPCMode.Others, new object[] { e.player.Name, e.playersAreaSlot, e.tile.GetValueA(), e.tile.GetValueB(), e.tile.GetValueC() });
        }
    }

    public void GoBack()
    {
        if (isSoloGame())
        {
            Application.LoadLevel(1);
        }
        else
        {
            // The loop closes connections from index 1 on. The host is then unregistered from the
            // master server and the network is shut down before scene 2 loads.
            for (int i = 1; i < Network.connections.Length; ++i)
            {
                Network.CloseConnection(Network.connections[i], true);
            }

            MasterServer.UnregisterHost();
            Network.Disconnect();

            Application.LoadLevel(2);
        }
    }

    IEnumerator WaitBeforeSwitch()
    {
        if (isSoloGame())
        {
            // Only solo waits. Network games switch players in the same frame.
            yield return new WaitForSeconds(1);
        }
        gameBL.SwitchNextPlayer();
    }

    public void DrawPlayerTile()
    {
        // Kann der Client weder ziehen noch legen, gibt er den Zug über den Server ab
        if (!gameBL.DrawPlayerTile() && Network.isClient && gameBL.CurrentPlayer.Human && !gameBL.CurrentPlayer.DoTurn(gameBL, true))
        {
            networkView.RPC("SwitchNextPlayerNetwork", RPCMode.Server);
        }
        // After any draw the server pushes the current player's score to all clients.
        if (Network.isServer)
        {
            networkView.RPC("SetPlayerScoreNetwork", RPCMode.Others, gameBL.CurrentPlayer.Name, gameBL.CurrentPlayer.Score);
        }
    }

    private void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        // Server itself disconnected.
        if (Network.isServer)
            Debug.Log("Local server connection disconnected");
        // Lost connection to the server
        else if (info == NetworkDisconnection.LostConnection)
        {
            // Only a lost connection shows the error panel. The other cases only write to the log.
            networkError.SetActive(true);
            Debug.Log("Lost connection to the server");

        }
        // Successfully disconnected from the server
        else
            Debug.Log("Successfully diconnected from the server");
    }

    public void OnPlayerDisconnected(NetworkPlayer player)
    {
        // Any player leaving ends the session for everyone. That player's RPCs and objects are
        // removed, the error panel is shown and every connection is closed.
        Debug.Log("Clean up after player " + player);
        Network.RemoveRPCs(player);
        Network.DestroyPlayerObjects(player);
        networkError.SetActive(true);
       
        for (int i = 1; i < Network.connections.Length; ++i)
        {
            Network.CloseConnection(Network.connections[i], true);
        }

        MasterServer.UnregisterHost();
        Network.Disconnect();
    }

    #region RPC


    [RPC]
    public void AddPlayerNetwork(String playersid, String playersname)
    {
        // Called remotely to add a player with the sender's id and name; the player is added as
        // non-human.
        gameBL.AddPlayer(playersid, playersname, false, true);
    }

    [RPC]
    private void SetCurrentPlayerNetworkFromServer(String playersName)
    {
        // Players are matched by name. If no name matches, including the empty name sent for no
        // current player, CurrentPlayer becomes null.
        gameBL.CurrentPlayer = gameBL.Players.Find(
            delegate(PlayerBase p)
            {
                return p.Name.Equals(playersName);
            });

        gameBL.CheckSpecialBoardTiles();
    }

    [RPC]
    private void SwitchNextPlayerNetwork()
    {
        // Acts only on the server. A client receiving this call does nothing.
        if (Network.isServer)
        {
            gameBL.SwitchNextPlayer();
            gameBL.CheckSpecialBoardTiles();
        }
    }

    [RPC]
    public void EndGame()
    {
        // Runs locally through OnGameChanged and on clients when the server sends it. Keys are
        // numbered by position, for example Player_0_Name and Player_1_Score, alongside
        // PlayerCount.
        int i = 0;
        bool somePlayerReachedEndScore = false;
        PlayerPrefs.SetInt("PlayerCount", gameBL.Players.Count);
        foreach (PlayerBase p in gameBL.Players)
        {
            string indexPlayer = "Player_" + i + "_";
            PlayerPrefs.SetString(indexPlayer + "Name", p.Name);
            PlayerPrefs.SetInt(indexPlayer + "Score", p.Score);
            PlayerPrefs.SetInt(indexPlayer + "TilesLeft", p.GetTilesCount());
            PlayerPrefs.SetInt(indexPlayer + "Human", (p.Human == true) ? 1 : 0);
            i++;

            // One player at or above EndGameAtPoints is enough to end the whole game rather than
            // only the round.
            if (p.Score >= gameBL.EndGameAtPoints)
            {
                somePlayerReachedEndScore = true;
            }
        }

        if (somePlayerReachedEndScore)
        {
            _nbuttonContinuePlayer = 0;
            // The server's button starts disabled and is enabled by ClientContinues. On clients it
            // is enabled straight away.
            buttonNewGame.enabled = !Network.isServer;
            End.SetActive(true);
        }
        else
        {
            _nbuttonContinuePlayer = 0;
            buttonContinue.enabled = !Network.isServer;
            EndRound.SetActive(true);
        }
        

        // The server clears the ready list and then forwards the call, so every client runs this
        // same method on its own state.
        if (Network.isServer)
        {
            PlayersReady.Clear();
            networkView.RPC("EndGame", RPCMode.Others);
        }
    }

    [RPC]
    private void PlayerReady(String id, String playername)
    {
        // Each name is counted once, however often it reports ready.
        if (!PlayersReady.Contains(playername))
        {
            PlayersReady.Add(playername);
        }
    }

    [RPC]
    private void SetPlayerScoreNetwork(String playerName, int score)
    {
        PlayerBase player = gameBL.Players.FindLast(
            delegate(PlayerBase p)
            {
                return p.Name.Equals(playerName);
            });

        // The received total overwrites the local score rather than being added to it, so every
        // receiver shows the sender's exact value.
        player.Score = score;
        player.UpdateScoreCountText();
    }

    /// <summary>
    /// Counts the continue reports received from clients. EndGame resets it to zero.
    /// </summary>
    private int _nbuttonContinuePlayer = 0;
    [RPC]
    private void ClientContinues(String playername, int cont)
    {
        _nbuttonContinuePlayer += cont;
        // The buttons are enabled only while the count equals maxConnections - 1. For example,
        // maxConnections 4 needs three reports.
        buttonContinue.enabled = _nbuttonContinuePlayer == (Network.maxConnections - 1);
        buttonNewGame.enabled = _nbuttonContinuePlayer == (Network.maxConnections - 1);
    }

    [RPC]
    private void RPC_SetBoardTileWithGameTile(int row, int column, int a, int b, int c)
    {
        BoardTile current = gameBL.GetBoardTile(row, column);
        TilesController tc = GetTile(a, b, c, false);
        // The third argument is false here, whereas local placements pass true.
        gameBL.SetBoardTileWithGameTile(current, tc, false);
        gameBL.CheckSpecialBoardTiles();
    }

    [RPC]
    private void DrawPlayerTileNetwork(String playersName, int number, int a, int b, int c)
    {
        TilesController tc = GetTile(a, b, c, false);

        PlayerBase player = gameBL.Players.FindLast(
                delegate(PlayerBase p)
                {
                    return p.Name.Equals(playersName);
                });

        // If no tile matches the values, the draw is ignored.
        if (tc)
        {
            if (UseSound)
            {
                audiopickup.Play();
            }
            tc.gameObject.SetActive(true);
            player.AddTile(tc);
            if (player.Human)
            {
                // The slot number indexes the children of PlayersTileArea, and only the human's
                // own hand is placed into a slot.
                BoardTile bT = (BoardTile)PlayersTileArea.transform.GetChild(number).gameObject.GetComponent("BoardTile");
                SetPlayersTileWithGameTile(bT, tc);
                if (bT.gameObject.tag == "PlayersTileAreaDown")
                {
                    tc.Rotate();
                }
            }
            // Every draw costs the drawing player one point, but SetPlayerScore changes the score
            // only on solo or server.
            SetPlayerScore(player, -1);
        }
    }
    #endregion
}
