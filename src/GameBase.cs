/*
 * Holds the shared rules and state of a turn-based game in which triangular tiles are drawn from a
 * pool into hands and placed on a grid of up- and down-pointing board slots addressed by row and
 * column. Three dictionaries keyed by slot record which tiles sit on the board, which sit in the
 * human's hand area, and which empty board slots no remaining tile can fill; a tile counts as
 * still in the pool while its GameObject is inactive. Placement runs through
 * SetBoardTileWithGameTile, which uses isGameTilePlayable to test the tile against its neighbours
 * and rotate it to fit, then scores it with opening and hexagon or bridge bonuses.
 * SwitchNextPlayer decides whether the game ends, otherwise advances CurrentPlayer, calls the
 * DoComputerPlayer hook and refreshes the possible and impossible slot markers. UI and network
 * code follow progress through the five events.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Abstract: subclasses must implement Start and may override DrawPlayerTile(int, PlayerBase,
/// bool), SwitchNextPlayer and DoComputerPlayer.
/// </summary>
public abstract class GameBase {

    /// <summary>
    /// Every board slot. GetBoardTile scans it linearly for a row and column match, and
    /// GetAllPlayableBoardTiles walks it in array order.
    /// </summary>
    private BoardTile[] _boardTiles;

    /// <summary>
    /// Turn order is list order; SwitchNextPlayer walks it by index and wraps to 0. AddPlayer
    /// rejects duplicate Ids.
    /// </summary>
    public readonly List<PlayerBase> Players = new List<PlayerBase>();

    /// <summary>
    /// Board slot to the tile placed on it. Its Count is the number of placed tiles: zero puts
    /// isGameTilePlayable and GetAllPlayableBoardTiles into first-move mode, and a Count of one
    /// right after an Add lets SetBoardTileWithGameTile recognise the opening tile.
    /// </summary>
    protected Dictionary<BoardTile, TilesController> OccupiedTiles = new Dictionary<BoardTile, TilesController>();
    /// <summary>
    /// Hand-area slot (a child of PlayersTileArea) to the tile shown there. Only the human's tiles
    /// are placed here; a tile holds at most one slot because SetPlayersTileWithGameTile drops its
    /// old entry first, and SetBoardTileWithGameTile drops it when played.
    /// </summary>
    protected Dictionary<BoardTile, TilesController> PlayersTiles = new Dictionary<BoardTile, TilesController>();
    /// <summary>
    /// Empty board slots that CheckImpossibleMoveTiles found no unplaced tile can fill. The value
    /// is always true; only key presence matters, and entries leave only through ResetGameTiles.
    /// </summary>
    protected Dictionary<BoardTile, bool> ImpossibleTiles = new Dictionary<BoardTile, bool>();

    /// <summary>
    /// Parent whose children carry BoardTile components and act as the human's hand slots,
    /// addressed by child index.
    /// </summary>
    public GameObject PlayersTileArea;

    /// <summary>
    /// Read from preferences, defaulting to on when the key is absent.
    /// </summary>
    protected bool UseSound;
    
    /// <summary>
    /// The full set of tiles in the game. GetFreeTiles treats a tile whose GameObject is inactive
    /// as undrawn, and drawing activates it, so the active flag is the pool membership flag.
    /// </summary>
    protected List <TilesController> tilesControllers;

    /// <summary>
    /// Preferences are read at the end of construction, so the rule flags and EndGameAtPoints are
    /// fixed per instance; later PlayerPrefs changes are not seen until a new game object is built.
    /// </summary>
    protected GameBase(GameObject playersTileArea, List<TilesController> TilesControllers, BoardTile[] boardTiles) {
        _boardTiles = boardTiles;
        PlayersTileArea = playersTileArea;
        tilesControllers = TilesControllers;
        ReadPlayerPrefs();
    }

	/// <summary>
	/// Raised by the CurrentPlayer setter on every assignment, even when the same player is
	/// assigned again, and by AddPlayer for each new player.
	/// </summary>
	public event System.EventHandler<PlayerChangedEventArgs> OnPlayerChanged;
    /// <summary>
    /// Raised when the human draws a tile through DrawPlayerTile() and whenever another class calls
    /// InformPlayerTileChanged.
    /// </summary>
    public event System.EventHandler<PlayerTilesChangedEventArgs> OnPlayerTilesChanged;
	/// <summary>
	/// Raised only by EndGame, with reason endGame.
	/// </summary>
	public event System.EventHandler<GameChangedEventArgs> OnGameChanged;
    /// <summary>
    /// Raised after each successful board placement.
    /// </summary>
    public event System.EventHandler<PlayerTilesChangedEventArgs> OnSetBoardTileWithGameTile;
    /// <summary>
    /// Raised only when a placement earns hexagon or bridge bonus points, and before those points
    /// are added to the score.
    /// </summary>
    public event System.EventHandler<PlayersPointChangedEventArgs> OnPlayersPointChanged;

    /// <summary>
    /// When true, DrawPlayerTile() refuses to draw while DoTurn(this, true) holds for the current
    /// player.
    /// </summary>
    public bool DrawRestriction { get; protected set; }

    /// <summary>
    /// When true, CheckSpecialBoardTiles runs CheckImpossibleMoveTiles, which deactivates slots
    /// that no tile can fill.
    /// </summary>
    public bool HideImpossibleTiles { get; protected set; }

    /// <summary>
    /// When true, playable slots are marked for the human after draws and turn switches.
    /// </summary>
    public bool ShowPossibleTiles { get; protected set; }

    /// <summary>
    /// SwitchNextPlayer ends the game once the current player's score is at or above this value.
    /// </summary>
    public int EndGameAtPoints { get; protected set; }

    /// <summary>
    /// A flag counts as set only when stored as exactly 1. The end threshold starts at 400;
    /// toggleEnd200 is checked last, so if both toggles are 1 the result is 200, not 300.
    /// </summary>
    private void ReadPlayerPrefs()
    {
        DrawRestriction = (PlayerPrefs.GetInt("DrawRestriction", 0) == 1);
        HideImpossibleTiles = (PlayerPrefs.GetInt("HideImpossibleTiles", 0) == 1);
        ShowPossibleTiles = (PlayerPrefs.GetInt("ShowPossibleTiles", 0) == 1);
        UseSound = (PlayerPrefs.GetInt("UseSound", 1) == 1);
        EndGameAtPoints = 400;
        if (PlayerPrefs.GetInt("toggleEnd300", 0) == 1)
        {
            EndGameAtPoints = 300;
        }
        if (PlayerPrefs.GetInt("toggleEnd200", 0) == 1)
        {
            EndGameAtPoints = 200;
        }
    }

	/// <summary>
	/// Subclasses define how a game begins.
	/// </summary>
	public abstract void Start ();
	
	public int PlayersCount {
		get { return Players.Count; }
	}
	
	/// <summary>
	/// Returns the first player whose Human flag is set, or null when there is none.
	/// </summary>
	public PlayerBase GetHumanPlayer() {
		return Players.Find ( p => (p.Human == true) );
	}

    private PlayerBase currentPlayer;
	public PlayerBase CurrentPlayer {
		get {
			return currentPlayer;
		}
		// The outgoing player's score text turns black and the incoming one's white; a null player
		// or missing text is skipped. The event fires on every assignment, including null and the
		// same player again.
		set {
		    if (currentPlayer != null && currentPlayer.ScoreCountText != null)
		    {
		        currentPlayer.ScoreCountText.color = Color.black;
		    }

            currentPlayer = value;

            if (currentPlayer != null && currentPlayer.ScoreCountText != null)
		    {
                currentPlayer.ScoreCountText.color = Color.white;
            }
            if (OnPlayerChanged != null) OnPlayerChanged(this, new PlayerChangedEventArgs { reason = PlayerChangedEventArgs.changeType.currentchanged, player = currentPlayer });
		}
	}

	/// <summary>
	/// Builds a player whose type follows the flags, with human taking precedence over network, and
	/// appends it to the turn order. Returns false and changes nothing when a player with the same
	/// Id already exists, so adding one id twice returns true, then false.
	/// </summary>
	public bool AddPlayer(string id, string name, bool human, bool network) {
		bool ret = false;

		if(Players.Find ( p => (p.Id.Equals(id) == true) ) == null) {
			PlayerBase newPlayer;
			if (human) {
				newPlayer = new PlayerHuman {Id = id, Name = name, Human = true};
			} else if (network) {
				newPlayer = new PlayerNetwork {Id = id, Name = name, Human = false};
			} else {
				newPlayer = new PlayerComputer {Id = id, Name = name, Human = false};
			}
			ret = true;
			Players.Add(newPlayer);
            if (OnPlayerChanged != null) OnPlayerChanged(this, new PlayerChangedEventArgs { reason = PlayerChangedEventArgs.changeType.added, player = newPlayer });
		}
		return ret;
	}

    /// <summary>
    /// Only empties the three dictionaries; tile and slot GameObjects keep their positions, parents
    /// and active state.
    /// </summary>
    public void ResetGameTiles()
    {
        this.OccupiedTiles.Clear();
        this.PlayersTiles.Clear();
        this.ImpossibleTiles.Clear();
    }

    /// <summary>
    /// A slot is free when OccupiedTiles has no entry for it; slots marked impossible still count
    /// as free.
    /// </summary>
    public bool isBoardTileFree(BoardTile tile)
    {
        return !(OccupiedTiles.ContainsKey (tile));
    }

    /// <summary>
    /// Looks only at hand-area slots, never at the board.
    /// </summary>
    public bool isPlayersTileFree(BoardTile tile)
    {
        return !(PlayersTiles.ContainsKey(tile));
    }

    // this will check tiles and set them as possible tiles
    private void CheckPossibleMoveTiles()
    {
        // Marks with SetPlayable each playable empty slot that at least one of the human's
        // unplaced tiles fits, after earlier marks are reset. Fits are tested with simulate set,
        // so every probed tile gets its rotation back, and the inner loop stops at the first fit,
        // so a slot is marked at most once.
        ClearPossibleTiles();

        List<BoardTile> boardTilesToCheck = GetAllPlayableBoardTiles();
        foreach (var boardTile in boardTilesToCheck)
        {
            foreach (var tile in GetHumanPlayer().GetAllTiles())
            {
                if (OccupiedTiles.ContainsValue(tile))
                {
                    continue;
                }
                // This test depends only on the slot, so when it holds no tile is tried and the
                // slot stays unmarked.
                if (isBoardTileSuroundedByImpossibleTiles(boardTile))
                {
                    continue;
                }

                if (isGameTilePlayable(boardTile, tile, true))
                {
                    boardTile.SetPlayable();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Moves a tile into a free hand slot. Its previous hand-slot entry, if any, is removed first
    /// so one tile never maps to two slots. Returns false and leaves the tile where it was when the
    /// slot is taken.
    /// </summary>
    public bool SetPlayersTileWithGameTile(BoardTile boardTile, TilesController tilesController)
    {
        bool ret = false;

        if (isPlayersTileFree(boardTile))
        {
            RemoveTileFromBoard(PlayersTiles, tilesController);

            ret = true;
            PlayersTiles.Add(boardTile, tilesController);
            // Keeps the slot's x and y and uses a fixed z of -1, the same depth used for board
            // placements.
            tilesController.gameObject.transform.position = new Vector3(boardTile.gameObject.transform.position.x, boardTile.gameObject.transform.position.y, -1);
            // Set to true while the tile is in the hand; SetBoardTileWithGameTile calls it with
            // false when the tile is played.
            tilesController.SetColliderBig(true);
        }

        return ret;
    }

    /// <summary>
    /// Reverse lookup: finds the first key whose value equals the tile and removes that entry.
    /// Linear in the dictionary size and a no-op when the tile is absent; in this class only
    /// PlayersTiles is passed in.
    /// </summary>
    private void RemoveTileFromBoard(Dictionary<BoardTile, TilesController> Tiles, TilesController tilesController)
    {
        if (Tiles.ContainsValue(tilesController))
        {
            // remove current tile
            BoardTile bToRemove = null;
            foreach (KeyValuePair<BoardTile, TilesController> entry in Tiles)
            {
                if (entry.Value != null && entry.Value.Equals(tilesController))
                {
                    bToRemove = entry.Key;
                    break;
                }
            }
            // Removal waits until after the loop because changing a Dictionary while enumerating
            // it throws.
            if (bToRemove != null) Tiles.Remove(bToRemove);
        }
    }

    /// <summary>
    /// Deals one random pool tile to the player and, for a human, shows it in hand slot i, rotating
    /// it when that slot is tagged PlayersTileAreaDown. Tiles dealt to other players are activated
    /// but not positioned. Returns null when the pool is empty, leaving the player unchanged;
    /// doCounting false skips the one-point draw penalty, as the opening deal does.
    /// </summary>
    public virtual TilesController DrawPlayerTile(int i, PlayerBase player, bool doCounting = true)
    {
        // now we need to take one of the prepared free tiles and set it up
        TilesController tilesController = GetNextFreeTile(doCounting);

        if (tilesController)
        {

            player.AddTile(tilesController);

            if (player.Human)
            {
                tilesController.gameObject.SetActive(true);
                // GetChild throws unless i is below the area's childCount, so i must be a valid
                // slot index.
                BoardTile target = PlayersTileArea.transform.GetChild(i).gameObject.GetComponent("BoardTile") as BoardTile;

                SetPlayersTileWithGameTile(target, tilesController);

                // check if we should rotate the tile
                if (target.gameObject.tag == "PlayersTileAreaDown")
                {
                    tilesController.Rotate();
                }
            }
        }

        return tilesController;

    }

	/// <summary>
	/// Handles a draw request: allowed only in a solo game or on the human's turn, never before the
	/// first placement, and under DrawRestriction only when the current player has no move. A tile
	/// is drawn only if a hand slot is free; it goes to the human, fills the first free slot in
	/// child order and refreshes possible-slot marks. Returns true only when a tile was drawn.
	/// </summary>
	public bool DrawPlayerTile ()
    {
        bool ret = false;
        bool hasTile = false;
        
	    // Solo means the Unity Network flags report neither server nor client.
	    bool singlePlayer = isSoloGame();

        if (singlePlayer || CurrentPlayer.Human)
        {
            // check the board has already at least one game tile
            // will also stop from drawing initial tiles on first turn
            if (OccupiedTiles.Count > 0)
            {
                // check if draw restriction is set and human can play before drawing
                if (!DrawRestriction || !CurrentPlayer.DoTurn(this, true))
                {
                    // first we must check if any player tile slot is free
                    for (int m = 0; m < PlayersTileArea.transform.childCount; m++)
                    {
                        // Only checks whether any slot is free; the slot actually used is searched
                        // again below, after the tile is drawn.
                        BoardTile playerTile = PlayersTileArea.transform.GetChild(m).gameObject.GetComponent("BoardTile") as BoardTile;
                        if (!PlayersTiles.ContainsKey(playerTile))
                        {
                            hasTile = true;
                            break;
                        }
                    }

                    // only get next tile if we have one
                    TilesController tilesController = hasTile ? GetNextFreeTile() : null;
                    // Null when no slot was free or the pool is empty. GetNextFreeTile is not
                    // called without a free slot, so CurrentPlayer is never charged the one-point
                    // penalty for a tile that could not be shown.
                    if (tilesController)
                    {
                        ret = true;

                        GetHumanPlayer().AddTile(tilesController);
                        // playersAreaSlot is -1 because the slot is picked in the loop that
                        // follows.
                        if (OnPlayerTilesChanged != null) OnPlayerTilesChanged(this, new PlayerTilesChangedEventArgs { player = GetHumanPlayer(), playersAreaSlot = -1, reason = PlayerTilesChangedEventArgs.changeType.tileDraw, tile = tilesController });
                        
                        for (int m = 0; m < PlayersTileArea.transform.childCount; m++)
                        {
                            BoardTile playerTile = PlayersTileArea.transform.GetChild(m).gameObject.GetComponent("BoardTile") as BoardTile;
                            if (!PlayersTiles.ContainsKey(playerTile))
                            {
                                SetPlayersTileWithGameTile(playerTile, tilesController);

                                // check if we should rotate the tile
                                if (playerTile.gameObject.tag == "PlayersTileAreaDown")
                                {
                                    tilesController.Rotate();
                                }

                                tilesController.GiveFeedback(Color.green, 2);
                                break;
                            }
                        }

                        if (ShowPossibleTiles)
                        {
                            CheckPossibleMoveTiles();
                        }
                    }

                    // switch to next player if current player has no tile and no tile was drawed and has no tiles on player areas
                    if (!CurrentPlayer.DoTurn(this, true))
                    {
                        // The turn passes only when the player still has no move and either the
                        // hand area was full or the pool is now empty; with a free slot and tiles
                        // left, the human keeps the turn and may draw again.
                        if (!hasTile || (GetFreeTiles().Count == 0))
                        {
                            SwitchNextPlayer();
                        }
                    }

                }
            }

        }

        return ret;
	
	}

    /// <summary>
    /// checks if this controller is at the righ position and with the rotation
    /// </summary>
    internal bool isGameTilePlayable(BoardTile boardTile, TilesController tilesController, bool simmulate = false) 
    {
        // Tests whether the tile fits the slot, rotating it as a side effect. With simmulate the
        // rotation is stored first and restored at the end, so probes leave the tile as it was;
        // without it the tile keeps the orientation that matched, which SetBoardTileWithGameTile
        // relies on when it places the tile.
        bool ret = true;

        if (simmulate)
        {
            tilesController.StoreRotation();
        }

        // Rotate is called once whenever the slot's tag and the tile's isTileUp disagree; a slot
        // with neither tag is left alone.
        if (isBoardTileDown(boardTile) && tilesController.isTileUp())
        {
            tilesController.Rotate();
        }

        if (isBoardTileUp(boardTile) && !tilesController.isTileUp())
        {
            tilesController.Rotate();
        }

        // special case for first tile
        if (!simmulate && OccupiedTiles.Count == 0)
        {
            ret = true;
            if (CurrentPlayer.Equals(GetHumanPlayer()) && GetHumanPlayer().GetHighestTile(true) != null)
            {
                // if we have a hishest tile in our players area, then we must comapte with this
                // if a triplenumber (zero) is also in our players area we must then play the zero tile as the first one.
                ret = GetHumanPlayer().GetHighestTile(true).GetTilePoints().Equals(tilesController.GetTilePoints());
            }
            else if (CurrentPlayer.Equals(GetHumanPlayer()))
            {
                ret = GetHumanPlayer().GetHighestTile(false).GetTilePoints().Equals(tilesController.GetTilePoints());
            }

        }
        else
        {
            // On a non-empty board the slot must touch a placed tile along an edge, and then every
            // placed tile around it, including those in diagonal positions, must agree with the
            // tile's values.
            int row = boardTile.Row;
            int column = boardTile.Column;

            if (ret)
            {
                // first check if there is ANY neigbored tile
                TilesController neighbour0 = GetTile(row, column - 1);
                TilesController neighbour1 = GetTile(row, column + 1);
                TilesController neighbour2 = GetTile(row - 1, column);
                TilesController neighbour3 = GetTile(row + 1, column);
                    
                // Up slots need a tile left, right or at row-1; down slots need one left, right or
                // at row+1. A down slot whose only placed neighbour is at row-1 fails here.
                if (!isBoardTileDown(boardTile) && (neighbour0 == null) && (neighbour1 == null) && (neighbour2 == null)) ret = false;
                if (isBoardTileDown(boardTile) && (neighbour0 == null) && (neighbour1 == null) && (neighbour3 == null)) ret = false;
            }

            if (ret)
            {
                // Shared by every neighbour check below. The first neighbour that matches fixes
                // the tile's orientation, rotating it 2 or 4 times when needed, and clears the
                // flag, so later neighbours must match the orientation as it now stands. Later
                // calls read GetValueA, B and C after that rotation, because their arguments are
                // evaluated at call time.
                bool AllowRotation = true;

                // Each block passes two of the neighbour's values as p1 and p2 and three candidate
                // pairs from this tile, for the current, 2-call and 4-call orientations. ret
                // chains, so the first neighbour that fails skips all remaining checks.
                TilesController neighbour0 = GetTile(row, column - 1);
                if (ret && neighbour0 != null)
                {
                    TilesController comparer = neighbour0;
                    if (tilesController.isTileUp())
                    {
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueB(), comparer.GetValueC(), tilesController.GetValueB(), tilesController.GetValueA(), tilesController.GetValueA(), tilesController.GetValueC(), tilesController.GetValueC(), tilesController.GetValueB());
                    }
                    else
                    {
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueB(), comparer.GetValueC(), tilesController.GetValueA(), tilesController.GetValueC(), tilesController.GetValueC(), tilesController.GetValueB(), tilesController.GetValueB(), tilesController.GetValueA());
                    }
                }
                
                TilesController neighbour1 = GetTile(row, column + 1);
                if (ret && neighbour1 != null)
                {
                    TilesController comparer = neighbour1;
                    if (tilesController.isTileUp())
                    {
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueA(), comparer.GetValueC(), tilesController.GetValueB(), tilesController.GetValueC(), tilesController.GetValueA(), tilesController.GetValueB(), tilesController.GetValueC(), tilesController.GetValueA());
                    }
                    else
                    {
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueB(), comparer.GetValueA(), tilesController.GetValueB(), tilesController.GetValueC(), tilesController.GetValueA(), tilesController.GetValueB(), tilesController.GetValueC(), tilesController.GetValueA());
                    }
                }

                TilesController neighbour2 = GetTile(row - 1, column);
                if (ret && neighbour2 != null)
                {
                    TilesController comparer = neighbour2;
                    if (tilesController.isTileUp())
                    {
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueA(), comparer.GetValueB(), tilesController.GetValueA(), tilesController.GetValueC(), tilesController.GetValueC(), tilesController.GetValueB(), tilesController.GetValueB(), tilesController.GetValueA());
                    }
                    else
                    {
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueB(), comparer.GetValueB(), tilesController.GetValueC(), tilesController.GetValueC(), tilesController.GetValueB(), tilesController.GetValueB(), tilesController.GetValueA(), tilesController.GetValueA());
                    }
                }

                TilesController neighbour3 = GetTile(row + 1, column);
                if (ret && neighbour3 != null)
                {
                    TilesController comparer = neighbour3;
                    if (tilesController.isTileUp())
                    {
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueC(), comparer.GetValueC(), tilesController.GetValueB(), tilesController.GetValueB(), tilesController.GetValueA(), tilesController.GetValueA(), tilesController.GetValueC(), tilesController.GetValueC());
                    }
                    else
                    {
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueA(), comparer.GetValueC(), tilesController.GetValueA(), tilesController.GetValueB(), tilesController.GetValueC(), tilesController.GetValueA(), tilesController.GetValueB(), tilesController.GetValueC());
                    }
                }
                
                // Two columns away in the same row. The neighbour's value is passed twice and each
                // candidate pair repeats one value, so a single value of this tile has to equal
                // it.
                TilesController neighbour4 = GetTile(row, column - 2);
                if (ret && neighbour4 != null)
                {
                    TilesController comparer = neighbour4;
                    if (tilesController.isTileUp())
                    {
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueC(), comparer.GetValueC(), tilesController.GetValueA(), tilesController.GetValueA(), tilesController.GetValueC(), tilesController.GetValueC(), tilesController.GetValueB(), tilesController.GetValueB());
                    }
                    else
                    {
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueB(), comparer.GetValueB(), tilesController.GetValueA(), tilesController.GetValueA(), tilesController.GetValueC(), tilesController.GetValueC(), tilesController.GetValueB(), tilesController.GetValueB());
                    }
                }
                
                TilesController neighbour5 = GetTile(row, column + 2);
                if (ret && neighbour5 != null)
                {
                    TilesController comparer = neighbour5;
                    if (tilesController.isTileUp())
                    {
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueA(), comparer.GetValueA(), tilesController.GetValueC(), tilesController.GetValueC(), tilesController.GetValueB(), tilesController.GetValueB(), tilesController.GetValueA(), tilesController.GetValueA());
                    }
                    else
                    {
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueA(), comparer.GetValueA(), tilesController.GetValueB(), tilesController.GetValueB(), tilesController.GetValueA(), tilesController.GetValueA(), tilesController.GetValueC(), tilesController.GetValueC());
                    }
                }
                

                // we need to handle tiles on the opponite orientation,
                // since they are not necessarily on boardTile.orientation == true we can not check vertical
                if (tilesController.isTileUp())
                {
                    // Positions in the adjacent rows are chosen by the tile's isTileUp as it
                    // stands after the checks above; each again compares a single value of the
                    // neighbour with a single value of this tile.
                    TilesController neighbour6 = GetTile(row - 1, column + 1);
                    if (ret && neighbour6 != null)
                    {
                        TilesController comparer = neighbour6;
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueB(), comparer.GetValueB(), tilesController.GetValueC(), tilesController.GetValueC(), tilesController.GetValueB(), tilesController.GetValueB(), tilesController.GetValueA(), tilesController.GetValueA());
                    }

                    TilesController neighbour7 = GetTile(row - 1, column + 2);
                    if (ret && neighbour7 != null)
                    {
                        TilesController comparer = neighbour7;
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueA(), comparer.GetValueA(), tilesController.GetValueC(), tilesController.GetValueC(), tilesController.GetValueB(), tilesController.GetValueB(), tilesController.GetValueA(), tilesController.GetValueA());
                    }

                    TilesController neighbour8 = GetTile(row - 1, column - 1);
                    if (ret && neighbour8 != null)
                    {
                        TilesController comparer = neighbour8;
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueB(), comparer.GetValueB(), tilesController.GetValueA(), tilesController.GetValueA(), tilesController.GetValueC(), tilesController.GetValueC(), tilesController.GetValueB(), tilesController.GetValueB());
                    }

                    TilesController neighbour9 = GetTile(row - 1, column - 2);
                    if (ret && neighbour9 != null)
                    {
                        TilesController comparer = neighbour9;
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueB(), comparer.GetValueB(), tilesController.GetValueA(), tilesController.GetValueA(), tilesController.GetValueC(), tilesController.GetValueC(), tilesController.GetValueB(), tilesController.GetValueB());
                    }

                    TilesController neighbour10 = GetTile(row + 1, column + 1);
                    if (ret && neighbour10 != null)
                    {
                        TilesController comparer = neighbour10;
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueA(), comparer.GetValueA(), tilesController.GetValueB(), tilesController.GetValueB(), tilesController.GetValueA(), tilesController.GetValueA(), tilesController.GetValueC(), tilesController.GetValueC());
                    }

                    TilesController neighbour11 = GetTile(row + 1, column - 1);
                    if (ret && neighbour11 != null)
                    {
                        TilesController comparer = neighbour11;
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueC(), comparer.GetValueC(), tilesController.GetValueB(), tilesController.GetValueB(), tilesController.GetValueA(), tilesController.GetValueA(), tilesController.GetValueC(), tilesController.GetValueC());
                    }
                }
                else
                {
                    TilesController neighbour6 = GetTile(row - 1, column + 1);
                    if (ret && neighbour6 != null)
                    {
                        TilesController comparer = neighbour6;
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueA(), comparer.GetValueA(), tilesController.GetValueC(), tilesController.GetValueC(), tilesController.GetValueB(), tilesController.GetValueB(), tilesController.GetValueA(), tilesController.GetValueA());
                    }

                    TilesController neighbour7 = GetTile(row - 1, column - 1);
                    if (ret && neighbour7 != null)
                    {
                        TilesController comparer = neighbour7;
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueB(), comparer.GetValueB(), tilesController.GetValueC(), tilesController.GetValueC(), tilesController.GetValueB(), tilesController.GetValueB(), tilesController.GetValueA(), tilesController.GetValueA());
                    }

                    TilesController neighbour8 = GetTile(row + 1, column + 1);
                    if (ret && neighbour8 != null)
                    {
                        TilesController comparer = neighbour8;
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueC(), comparer.GetValueC(), tilesController.GetValueB(), tilesController.GetValueB(), tilesController.GetValueA(), tilesController.GetValueA(), tilesController.GetValueC(), tilesController.GetValueC());
                    }

                    TilesController neighbour9 = GetTile(row + 1, column + 2);
                    if (ret && neighbour9 != null)
                    {
                        TilesController comparer = neighbour9;
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueA(), comparer.GetValueA(), tilesController.GetValueB(), tilesController.GetValueB(), tilesController.GetValueA(), tilesController.GetValueA(), tilesController.GetValueC(), tilesController.GetValueC());
                    }

                    TilesController neighbour10 = GetTile(row + 1, column - 1);
                    if (ret && neighbour10 != null)
                    {
                        TilesController comparer = neighbour10;
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueC(), comparer.GetValueC(), tilesController.GetValueA(), tilesController.GetValueA(), tilesController.GetValueC(), tilesController.GetValueC(), tilesController.GetValueB(), tilesController.GetValueB());
                    }

                    TilesController neighbour11 = GetTile(row + 1, column - 2);
                    if (ret && neighbour11 != null)
                    {
                        TilesController comparer = neighbour11;
                        ret = isGameTilePlayable(ref AllowRotation, tilesController, comparer.GetValueC(), comparer.GetValueC(), tilesController.GetValueA(), tilesController.GetValueA(), tilesController.GetValueC(), tilesController.GetValueC(), tilesController.GetValueB(), tilesController.GetValueB());
                    }
                }
            }

        }

        // Restores the stored rotation whether the test passed or failed, so a simulated probe has
        // no lasting effect.
        if (simmulate)
        {
            tilesController.ResetRotationToStoredValue();
        }
        return ret;
	}

    /// <summary>
    /// Compares the neighbour pair (p1,p2) with the tile's current pair (p3,p4) and, while
    /// AllowRotation is true, with (p5,p6) and (p7,p8), which stand for 2 and 4 Rotate calls.
    /// Example: p1=3, p2=5, (p3,p4)=(1,2), (p5,p6)=(3,5): the first test fails and the second
    /// matches, so rotation becomes 2, Rotate runs twice and AllowRotation turns false. Any match
    /// disables further rotation; no match returns false and leaves the tile unrotated.
    /// </summary>
    private bool isGameTilePlayable(ref bool AllowRotation, TilesController tilesController, int p1, int p2, int p3, int p4, int p5, int p6, int p7, int p8) 
    {
        int rotation = 0;
        bool ret = false;

        // all no rotations first
        if (p1 == p3 && p2 == p4)
        {
            ret = true;
        }

        // all tiles needs to be rotate to be allowed once
        if (!ret)
        {
            if (AllowRotation)
            {
                if (p1 == p5 && p2 == p6)
                {
                    rotation = 2; // -90
                    ret = true;
                }
            }
        }

        // one turned tiles again, but With sheck if thers a turned piece in it already
        if (!ret)
        {
            if (AllowRotation)
            {
                if (p1 == p7 && p2 == p8)
                {
                    rotation = 4;  // 90
                    ret = true;
                }
            }
        }

        // we got a valid match, don allow from now on
        if (ret) AllowRotation = false;

        // if the rotation was needed to due the match, we turn now the actual tile
        RotateTileToFitBoard(tilesController, ret, rotation);

        return ret;
	}

    /// <summary>
    /// Orientation comes only from the GameObject tag, so a slot tagged neither way is neither up
    /// nor down.
    /// </summary>
    private static bool isBoardTileUp(BoardTile boardTile)
    {
        return boardTile.gameObject.tag.Equals("GameTileUp");
    }

    private static bool isBoardTileDown(BoardTile boardTile)
    {
        return boardTile.gameObject.tag.Equals("GameTileDown");
    }

    /// <summary>
    /// Returns the tile on the slot at row and column, or null when no slot has those coordinates,
    /// as past the grid edge, or the slot is empty. The free check keeps the dictionary indexer
    /// from throwing.
    /// </summary>
    private TilesController GetTile(int row, int column)
    {
        TilesController tile = null;

        BoardTile boardTile = GetBoardTile(row, column);
        if (boardTile && !isBoardTileFree(boardTile))
        {
            tile = GetGameTileofBoardTile(boardTile);
        }

        return tile;
    }

    /// <summary>
    /// Linear scan returning the first slot with matching coordinates, or null. Every neighbour
    /// lookup goes through it, so a single fit test makes many full passes over the board.
    /// </summary>
    public BoardTile GetBoardTile(int row, int column)
    {
        BoardTile boardTile = null;

        foreach (var boardTile2 in _boardTiles)
        {
            if (boardTile2.Row == row && boardTile2.Column == column)
            {
                boardTile = boardTile2;
                break;
            }
        }

        return boardTile;

    }

    /// <summary>
    /// Throws KeyNotFoundException for an empty slot; GetTile checks isBoardTileFree before calling
    /// it.
    /// </summary>
    private TilesController GetGameTileofBoardTile(BoardTile BoardTile)
    {
        return OccupiedTiles [BoardTile];
    }

    /// <summary>
    /// Marks as impossible, and deactivates, each empty slot that no unplaced tile, whether in a
    /// hand or still in the pool, can fill, or that is already boxed in by impossible slots or the
    /// grid edge. Each newly marked slot can box in its neighbours, so the method recurses until a
    /// pass marks nothing; this ends because every repeat marks at least one more of a finite set
    /// of slots.
    /// </summary>
    public void CheckImpossibleMoveTiles()
    {
        // With false this lists every unoccupied slot, including ones already impossible or with
        // no neighbour; the filtering happens below.
        List <BoardTile> boardTilesToCheck = GetAllPlayableBoardTiles(false);
        bool doCheck = false;
        
        foreach (var boardTile in boardTilesToCheck)
        {
            bool found = false;
            // A boxed-in slot skips the tile search, leaving found false, so it is marked
            // impossible directly.
            if (!(ImpossibleTiles.ContainsKey(boardTile)) && !isBoardTileSuroundedByImpossibleTiles(boardTile))
            {
                foreach (var tile in tilesControllers)
                {
                    if (OccupiedTiles.ContainsValue(tile))
                    {
                        continue;
                    }
                    // The fit test applies only when the slot has a placed edge neighbour; a slot
                    // with none takes the first unplaced tile as a fit and stays possible.
                    if (isBoardTilePlayable(boardTile) && !isGameTilePlayable(boardTile, tile, true))
                    {
                        continue;
                    }
                    found = true;
                    break;
                }
            }

            if (!found && !(ImpossibleTiles.ContainsKey(boardTile))) 
            {
                // add to imossible tiles list
                ImpossibleTiles.Add(boardTile, true);

                doCheck = true;
                // Deactivation hides the slot, but it stays in _boardTiles, so GetBoardTile still
                // finds it for neighbour tests.
                boardTile.gameObject.SetActive(false);
            }
        }

        if (doCheck)
        {
            // A new pass is needed because the slots just marked can make neighbours that passed
            // above count as boxed in.
            CheckImpossibleMoveTiles();
        }
    }

    /// <summary>
    /// True when left and right are each missing or impossible and the vertical side is also
    /// closed: the slot at row-1 for up slots or row+1 for down slots is missing or impossible, or
    /// else both diagonal slots on that side are. Coordinates with no slot count the same as
    /// impossible slots.
    /// </summary>
    private bool isBoardTileSuroundedByImpossibleTiles(BoardTile boardTile)
    {
        bool ret = false;

        int row = boardTile.Row;
        int column = boardTile.Column;

        BoardTile neighbour0 = GetBoardTile(row, column - 1);
        BoardTile neighbour1 = GetBoardTile(row, column + 1);
        BoardTile neighbour4 = GetBoardTile(row, column - 2);
        BoardTile neighbour5 = GetBoardTile(row, column + 2);

        BoardTile neighbour2 = GetBoardTile(row - 1, column);
        BoardTile neighbour8 = GetBoardTile(row - 1, column - 1);
        BoardTile neighbour6 = GetBoardTile(row - 1, column + 1);

        BoardTile neighbour3 = GetBoardTile(row + 1, column);
        BoardTile neighbour10 = GetBoardTile(row + 1, column - 1);
        BoardTile neighbour7 = GetBoardTile(row + 1, column + 1);

        if (isBoardTileUp(boardTile))
        {
            if ((neighbour0 == null || ImpossibleTiles.ContainsKey(neighbour0)) &&
            (neighbour1 == null || ImpossibleTiles.ContainsKey(neighbour1)) &&
            (neighbour2 == null || ImpossibleTiles.ContainsKey(neighbour2) ||
            ((neighbour8 == null || ImpossibleTiles.ContainsKey(neighbour8)) &&
            (neighbour6 == null || ImpossibleTiles.ContainsKey(neighbour6)))))
            {
                ret = true;
            }
        }
        else
        {
            if ((neighbour0 == null || ImpossibleTiles.ContainsKey(neighbour0)) &&
            (neighbour1 == null || ImpossibleTiles.ContainsKey(neighbour1)) &&
            (neighbour3 == null || ImpossibleTiles.ContainsKey(neighbour3) ||
            ((neighbour10 == null || ImpossibleTiles.ContainsKey(neighbour10)) &&
            (neighbour7 == null || ImpossibleTiles.ContainsKey(neighbour7)))))
            {
                ret = true;
            }
        }

        return ret;

    }

    /// <summary>
    /// True when a tile sits on an edge neighbour: left, right, and row+1 for down slots or row-1
    /// otherwise. Tile values are ignored here; isGameTilePlayable decides the actual fit.
    /// </summary>
    private bool isBoardTilePlayable(BoardTile boardTile)
    {
        bool ret = false;

        int row = boardTile.Row;
        int column = boardTile.Column;

        // first check if there is ANY neigbored tile
        TilesController neighbour0 = GetTile(row, column - 1);
        TilesController neighbour1 = GetTile(row, column + 1);
        TilesController neighbour2 = GetTile(row - 1, column);
        TilesController neighbour3 = GetTile(row + 1, column);

        if (isBoardTileDown(boardTile))
        {
            ret = ((neighbour0 != null) || (neighbour1 != null) || (neighbour3 != null));
        }
        else
        {
            ret = ((neighbour0 != null) || (neighbour1 != null) || (neighbour2 != null));
        }

        return ret;
    }

    /// <summary>
    /// Returns the unoccupied slots in array order; with checkImpossibleTiles true it also drops
    /// impossible slots and those with no placed edge neighbour.
    /// </summary>
    internal List<BoardTile> GetAllPlayableBoardTiles(bool checkImpossibleTiles = true)
    {
        List <BoardTile> boardTilesToCheck = new List<BoardTile>();
        if ( OccupiedTiles.Count == 0 )
        {
            // With an empty board the only candidate is the fixed slot at row 5, column 7,
            // whatever checkImpossibleTiles says.
            boardTilesToCheck.Add(GetBoardTile(5, 7));
        }
        else
        {
            foreach ( var boardTile in _boardTiles )
            {
                if (OccupiedTiles.ContainsKey(boardTile))
                {
                    continue;
                }
                if (checkImpossibleTiles && ImpossibleTiles.ContainsKey(boardTile))
                {
                    continue;
                }
                if (checkImpossibleTiles && !isBoardTilePlayable(boardTile))
                {
                    continue;
                }
                boardTilesToCheck.Add(boardTile);
            }
        }
        return boardTilesToCheck;
    }

    /// <summary>
    /// Looks up fourteen positions around the slot (up to two columns each way in its own row and
    /// in the rows above and below) and scores its three corners. For each corner one hexagon check
    /// and one bridge check get the same five positions; the hexagon needs all five occupied and
    /// the bridge needs the first two empty, so at most one scores per corner and the total runs
    /// from 0 to 180. Example: one completed hexagon plus one bridge gives 90.
    /// </summary>
    private int GetspecialPoints(BoardTile boardTile)
    {
        int ret = 0;

        int row = boardTile.Row;
        int column = boardTile.Column;

        TilesController neighbour0 = GetTile(row, column - 1);
        TilesController neighbour1 = GetTile(row, column + 1);
        TilesController neighbour4 = GetTile(row, column - 2);
        TilesController neighbour5 = GetTile(row, column + 2);

        TilesController neighbour2 = GetTile(row - 1, column);
        TilesController neighbour3 = GetTile(row + 1, column);

        TilesController neighbour6 = GetTile(row - 1, column - 1);
        TilesController neighbour7 = GetTile(row - 1, column - 2);
        TilesController neighbour8 = GetTile(row - 1, column + 1);
        TilesController neighbour9 = GetTile(row - 1, column + 2);

        TilesController neighbour10 = GetTile(row + 1, column - 1);
        TilesController neighbour11 = GetTile(row + 1, column - 2);
        TilesController neighbour12 = GetTile(row + 1, column + 1);
        TilesController neighbour13 = GetTile(row + 1, column + 2);

        if (isBoardTileUp(boardTile))
        {
            ret += CheckHexagon(neighbour4, neighbour0, neighbour7, neighbour6, neighbour2);
            ret += CheckHexagon(neighbour1, neighbour5, neighbour9, neighbour8, neighbour2);
            ret += CheckHexagon(neighbour1, neighbour0, neighbour12, neighbour10, neighbour3);

            ret += CheckBridge(neighbour0, neighbour1, neighbour10, neighbour12, neighbour3);
            ret += CheckBridge(neighbour0, neighbour2, neighbour4, neighbour7, neighbour6);
            ret += CheckBridge(neighbour1, neighbour2, neighbour5, neighbour8, neighbour9);
        }
        else
        {
            ret += CheckHexagon(neighbour4, neighbour0, neighbour11, neighbour10, neighbour3);
            ret += CheckHexagon(neighbour1, neighbour5, neighbour13, neighbour12, neighbour3);
            ret += CheckHexagon(neighbour1, neighbour0, neighbour8, neighbour6, neighbour2);

            ret += CheckBridge(neighbour0, neighbour3, neighbour4, neighbour11, neighbour10);
            ret += CheckBridge(neighbour1, neighbour3, neighbour5, neighbour13, neighbour12);
            ret += CheckBridge(neighbour0, neighbour1, neighbour6, neighbour8, neighbour2);
        }


        return ret;

    }

    /// <summary>
    /// Scores 30 when the first two positions are empty but at least one of the other three is
    /// occupied, and flashes each occupied one yellow.
    /// </summary>
    private int CheckBridge(TilesController tile1, TilesController tile2, TilesController tile3, TilesController tile4, TilesController tile5)
    {
        int ret = 0;
        if (tile1 == null && tile2 == null && (tile3 != null || tile4 != null || tile5 != null))
        {
            ret = 30;
            if (tile3 != null) tile3.GiveFeedback(Color.yellow, 4);
            if (tile4 != null) tile4.GiveFeedback(Color.yellow, 4);
            if (tile5 != null) tile5.GiveFeedback(Color.yellow, 4);
        }

        return ret;
    }

    /// <summary>
    /// Scores 60 only when all five positions are occupied, flashing each yellow. The placed slot
    /// is never among the five, so these plus the new tile make six.
    /// </summary>
    private int CheckHexagon(TilesController tile1, TilesController tile2, TilesController tile3, TilesController tile4, TilesController tile5)
    {
        int ret = 0;

        if (tile1 != null && tile2 != null && tile3 != null && tile4 != null && tile5 != null)
        {
            ret = 60;
            tile1.GiveFeedback(Color.yellow, 4);
            tile2.GiveFeedback(Color.yellow, 4);
            tile3.GiveFeedback(Color.yellow, 4);
            tile4.GiveFeedback(Color.yellow, 4);
            tile5.GiveFeedback(Color.yellow, 4);
        }

        return ret;
    }

    /// <summary>
    /// Resets only the slots that GetAllPlayableBoardTiles returns at call time, before
    /// CheckPossibleMoveTiles marks a fresh set.
    /// </summary>
    private void ClearPossibleTiles()
    {
        List<BoardTile> boardTilesToCheck = GetAllPlayableBoardTiles();
        foreach (var bt in boardTilesToCheck)
        {
            bt.SetNormal();
        }
    }

    /// <summary>
    /// Ends the game instead of switching when the pool is empty and no player has a move, or when
    /// the current player has emptied their hand or reached EndGameAtPoints; the pool test runs
    /// first. Otherwise it advances CurrentPlayer, runs the computer hook and refreshes slot
    /// markers.
    /// </summary>
    public virtual void SwitchNextPlayer()
    {
        // check if any player has a turn at all
        if (GetFreeTiles().Count == 0 )
        {
            bool foundPlayer = false;
            foreach (var player in this.Players)
            {
                if (player.DoTurn(this, true))
                {
                    foundPlayer = true;
                    break;
                }
            }
            // if no player has a turn left, then terminate game
            if (!foundPlayer)
            {
                EndGame();
                return;
            }
        }

        // check if game over
        if (CurrentPlayer.GetTilesCount() == 0 || CurrentPlayer.Score >= EndGameAtPoints)
        {
            EndGame();
            return;
        }

        // fetch the current player index
        int i = Players.FindIndex( p => p.Equals(CurrentPlayer) );

        // increment / or goback index
        i += 1;
        // Wraparound: with 3 players the index after 2 is 3, which equals Count and becomes 0.
        if (i == Players.Count) i = 0;

        // save new current player
        CurrentPlayer = Players[i];

        // if its a net client, do a callback needed
        DoComputerPlayer();

        // Runs after DoComputerPlayer, so the markers reflect the board as it stands when that
        // hook returns.
        CheckSpecialBoardTiles();
    }

    /// <summary>
    /// Only raises OnGameChanged with reason endGame; it changes no state of its own.
    /// </summary>
    protected void EndGame()
    {
        if (OnGameChanged != null) OnGameChanged(this, new GameChangedEventArgs { reason = GameChangedEventArgs.changeType.endGame });
    }

    /// <summary>
    /// Opening deal: 7 tiles each for 3 or 4 players, 6 for 5 or 6, and 9 for any other count,
    /// drawn without the one-point penalty. The human's tile i goes to hand slot i, so
    /// PlayersTileArea needs at least tilesPerPlayer children. If the pool runs out, later players
    /// simply get fewer tiles.
    /// </summary>
    public void GivePlayerTiles()
    {
        int tilesPerPlayer = 9;
        if (Players.Count == 3 || Players.Count == 4) tilesPerPlayer = 7;
        if (Players.Count == 5 || Players.Count == 6) tilesPerPlayer = 6;
        foreach (var player in Players)
        {
            for (int i = 0; i < tilesPerPlayer; i++)
            {
                DrawPlayerTile(i, player, false);
            }
        }
    }

    /// <summary>
    /// Undrawn tiles are exactly those whose own active flag is off (activeSelf ignores parents);
    /// the list is rebuilt on every call.
    /// </summary>
    protected List<TilesController> GetFreeTiles()
    {
        List<TilesController> freeTiles = new List<TilesController>();

        foreach (var controllerInList in tilesControllers)
        {
            if (!controllerInList.gameObject.activeSelf)
            {
                freeTiles.Add(controllerInList);
            }
        }
        return freeTiles;
    }

    /// <summary>
    /// Picks uniformly among undrawn tiles (the int overload of Random.Range excludes its upper
    /// bound) and activates the pick, which takes it out of the pool. With doCounting,
    /// CurrentPlayer loses one point per successful draw; an empty pool returns null and costs
    /// nothing.
    /// </summary>
    protected TilesController GetNextFreeTile(bool doCounting = true)
    {
        TilesController tilesController = null;
        List<TilesController> freeTiles = GetFreeTiles();

        if (freeTiles.Count > 0)
        {
            int r = UnityEngine.Random.Range(0, freeTiles.Count);
            tilesController = freeTiles[r];
            tilesController.gameObject.SetActive(true);
        }

        if (doCounting && tilesController != null && CurrentPlayer != null)
        {
            CurrentPlayer.Score -= 1;
        }

        return tilesController;
    }

    /// <summary>
    /// Calls Rotate as many times as the matcher's rotation count; does nothing on no match, a zero
    /// count or a null tile.
    /// </summary>
    private static void RotateTileToFitBoard(TilesController tilesController, bool ret, int rotation)
    {
        if (ret && rotation != 0 && null != tilesController)
        {
            for (int i = 0; i < rotation; i++)
            {
                tilesController.Rotate();
            }
        }
    }

    /// <summary>
    /// A game counts as solo when the Unity Network flags mark this instance as neither server nor
    /// client.
    /// </summary>
    private bool isSoloGame()
    {
        return (!Network.isServer && !Network.isClient);
    }

    /// <summary>
    /// Places a tile from the current player on an empty slot if it fits and scores it: tile
    /// points, plus 40 for an opening triple worth 0 or 10 for an opening triple worth more, plus
    /// hexagon and bridge bonuses. An opening triple worth 15 scores 25. Returns false when the
    /// slot is taken or the tile does not fit; the fit test may still have rotated the tile.
    /// </summary>
    public bool SetBoardTileWithGameTile(BoardTile boardTile, TilesController tilesController, bool sendRPC = true)
    {
        bool ret = false;
        if (isBoardTileFree(boardTile) && isGameTilePlayable (boardTile, tilesController))
        {

            RemoveTileFromBoard(PlayersTiles, tilesController);

            ret = true;
            // Added before scoring, so a Count of 1 below identifies the opening placement.
            OccupiedTiles.Add(boardTile, tilesController);

            int playingPoints = tilesController.GetTilePoints();
            if (OccupiedTiles.Count == 1 && tilesController.isTrippleNumber() && tilesController.GetTilePoints() == 0)
            {
                playingPoints += 40;
            }
            if (OccupiedTiles.Count == 1 && tilesController.isTrippleNumber() && tilesController.GetTilePoints() != 0)
            {
                playingPoints += 10;
            }

            // check for bonus points
            int specialPoints = GetspecialPoints(boardTile);
            if (specialPoints > 0 && OnPlayersPointChanged != null)
            {
                OnPlayersPointChanged(this, new PlayersPointChangedEventArgs { player = CurrentPlayer, reason = PlayersPointChangedEventArgs.changeType.specialPoints });
            }
            playingPoints += specialPoints;

            CurrentPlayer.Score += playingPoints;

            tilesController.SetColliderBig(false);
            tilesController.gameObject.transform.position = new Vector3(boardTile.gameObject.transform.position.x, boardTile.gameObject.transform.position.y, -1);
            // Parented to the slot, so from here on it follows the slot's transform.
            tilesController.gameObject.transform.parent = boardTile.gameObject.transform;

            if (specialPoints > 0)
            {
                tilesController.GiveFeedback(Color.yellow, 4);
            }
            else if (!CurrentPlayer.Human) {
                tilesController.GiveFeedback(Color.green, 4);
            }

            CurrentPlayer.UpdateScoreCountText();
            // Removed from the player only after scoring, so an emptied hand is seen by the next
            // SwitchNextPlayer call through GetTilesCount.
            CurrentPlayer.RemoveTile(tilesController);

            // The event's sendRPC flag is true only when the caller passed true and the game is
            // not solo.
            int row = boardTile.Row, column = boardTile.Column;
            // send to client
            if (OnSetBoardTileWithGameTile != null) OnSetBoardTileWithGameTile(this, new PlayerTilesChangedEventArgs { player = CurrentPlayer, boardTile = boardTile, tile = tilesController, reason = PlayerTilesChangedEventArgs.changeType.tilePlaced, column = column, row = row, sendRPC = (sendRPC && !isSoloGame()) });
            
        }

        return ret;
    }

    /// <summary>
    /// Refreshes possible-slot marks and impossible-slot hiding as the preferences ask; the
    /// impossible check is skipped while the board is empty.
    /// </summary>
    internal void CheckSpecialBoardTiles()
    {
        if (ShowPossibleTiles)
        {
            CheckPossibleMoveTiles();
        }
        if (OccupiedTiles.Count > 0 && HideImpossibleTiles)
        {
            CheckImpossibleMoveTiles();
        }
    }

    /// <summary>
    /// Resets every player's score and refreshes its on-screen text.
    /// </summary>
    public void ResetScoreCount()
    {
        foreach (PlayerBase player in Players)
        {
            player.ResetScore();
            player.UpdateScoreCountText();
        }
    }

    /// <summary>
    /// Lets other classes raise OnPlayerTilesChanged, since a C# event can only be invoked inside
    /// its declaring class.
    /// </summary>
    internal void InformPlayerTileChanged(PlayerTilesChangedEventArgs playerTilesChangedEventArgs)
    {
        if (OnPlayerTilesChanged != null)
        {
            OnPlayerTilesChanged(this, playerTilesChangedEventArgs);
        }
    }

    /// <summary>
    /// Called by SwitchNextPlayer after each turn change; the base version does nothing.
    /// </summary>
    virtual protected void DoComputerPlayer()
    {
        // noop, should be overwritten
    }
}
