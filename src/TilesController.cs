/*
 * Controls one draggable tile that carries three digits parsed from its GameObject name. The
 * sprite index currentIcon encodes the orientation (even is up, odd is down) and also which stored
 * digit each GetValue accessor reports. Trigger callbacks rotate the tile to match the
 * Up/Down-tagged slots it enters and track the BoardTile under it. OnMouseDown starts a drag only
 * on the human player's turn, and OnMouseUp hands the tile to GameController to place on the board
 * or the player area. StoreRotation and ResetRotationToStoredValue let callers try rotations and
 * then restore one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TilesController : MonoBehaviour
{
	/// <summary>
	/// Indexed by currentIcon; even indices count as up and odd ones as down.
	/// </summary>
	public Sprite[] TileSprites;

	private int ValueA;
	private int ValueB;
    private int ValueC;
	private int currentIcon = 0;
	private SpriteRenderer spriteRenderer;
    private CircleCollider2D circleCollider;
	private GameController gameController;
	private bool hasMouseActive;
	private BoardTile currentGameTile;
    private Vector3 positionOnMouseDown;
    private bool onPlayersTileArea;
    private bool touchDevice;
    /// <summary>
    /// Icon index saved by StoreRotation.
    /// </summary>
    private int savedIndex;

    void Start ()
	{
        touchDevice = SystemInfo.deviceType == DeviceType.Handheld;
        gameController = FindObjectOfType<GameController>();
		spriteRenderer = GetComponent<SpriteRenderer> ();
		spriteRenderer.sprite = TileSprites [currentIcon];
		// The name must hold three digits right after its first underscore, e.g. Tile_123 gives
		// ValueA 1, ValueB 2, ValueC 3. A non-digit is logged, and that value and the ones after
		// it stay 0.
		String[] parts = this.gameObject.name.Split ('_');
		if (!int.TryParse (parts [1].Substring (0, 1), out ValueA) ||
            !int.TryParse(parts[1].Substring(1, 1), out ValueB) ||
            !int.TryParse(parts[1].Substring(2, 1), out ValueC))
        {
			Debug.Log (string.Format ("Tile can not get its value {0}", this.gameObject.name));
		}
        circleCollider = GetComponent<CircleCollider2D>();
	}

    public void Rotate ()
	{
		currentIcon++;
		// Wraps to 0 after the last sprite, so with six sprites index 5 goes to 0.
		if (currentIcon > TileSprites.Length - 1) {
			currentIcon = 0;		
		}
		spriteRenderer.sprite = TileSprites [currentIcon];
	}
	
	void Update ()
	{
        // Z is reset to 0 every frame before drag handling.
        this.gameObject.transform.position = new Vector3(this.gameObject.transform.position.x, this.gameObject.transform.position.y ,0);
        if (hasMouseActive) {
			Vector3 pZ = Camera.main.ScreenToWorldPoint (Input.mousePosition);
			// A dragged tile sorts above resting ones.
			spriteRenderer.sortingOrder = 5;
            int offY=0;
            int offX=0;
            // On handheld devices the tile sits 40 units above the touch point, and 20 units to
            // one side depending on landscape orientation.
            if (touchDevice)
            {
                if (Screen.orientation.Equals(ScreenOrientation.LandscapeRight))
                {
                    offX = -20;
                }
                if (Screen.orientation.Equals(ScreenOrientation.LandscapeLeft))
                {
                    offX = 20;
                }
                offY = 40;
            }
            this.gameObject.transform.position = new Vector3(pZ.x+offX, pZ.y+offY, this.gameObject.transform.position.z);
		} else {
			spriteRenderer.sortingOrder = 0;
		}        
	}
	
	void OnTriggerEnter2D(Collider2D other)
	{
        // Rotation runs before the slot is recorded, so the tile's orientation already matches the
        // slot when it is dropped.
        HandleTriggerEnter_GameTileRotate(other);
		HandleTriggerEnter_GameTile (other);
        HandleTriggerEnter_GamingArea(other);
        HandleTriggerEnter_PlayersTileArea(other);
        HandleTriggerExit_PlayersTileArea(other);
	}

    private BoardTile GetBoardTile(Collider2D other)
    {
        // Null when the collider has no BoardTile component.
        return other.GetComponent("BoardTile") as BoardTile;
    }

    private void HandleTriggerExit_PlayersTileArea(Collider2D other)
    {
        BoardTile boardTile = GetBoardTile(other);
        if (!IsGameTileBoardTile(boardTile))
        {
            onPlayersTileArea = false;
        }
    }

    private void HandleTriggerEnter_PlayersTileArea(Collider2D other)
    {
        BoardTile boardTile = GetBoardTile(other);
        if (!IsGameTileBoardTile(boardTile))
        {
            onPlayersTileArea = true;
        }
    }

    private void HandleTriggerEnter_GamingArea(Collider2D other)
    {
        BoardTile boardTileBoardTile = GetBoardTile(other);
        if (IsGameTileBoardTile(boardTileBoardTile) || IsGameTilePlayersTile(boardTileBoardTile))
        {
            // Any board slot or player-area slot becomes the drop target.
            currentGameTile = boardTileBoardTile;
        }
    }

    private void HandleTriggerEnter_GameTile(Collider2D other)
    {
        if (other.gameObject.tag.Equals("GameTileDown") ||
            other.gameObject.tag.Equals("GameTileUp"))
        {
            currentGameTile = GetBoardTile(other);
        }
    }

	void OnTriggerExit2D(Collider2D other)
	{
        HandleTriggerExit_GameTile(other);
	}

    private void HandleTriggerExit_GameTile(Collider2D other)
    {
        // Leaving clears the target only if it is the one tracked, so entering a new slot before
        // leaving the old one keeps the new target.
        if (GetBoardTile(other) == currentGameTile)
        {
            currentGameTile = null;
        }
    }

    private void HandleTriggerEnter_GameTileRotate(Collider2D other)
    {
        // One rotation flips parity, so a tile entering a slot of the opposite orientation turns
        // to fit, e.g. icon 0 (up) over GameTileDown becomes icon 1.
        if (other.gameObject.tag.Equals("GameTileDown") && isTileUp())
        {
            Rotate();
        }
        if (other.gameObject.tag.Equals("GameTileUp") && !isTileUp())
        {
            Rotate();
        }
        if (other.gameObject.tag.Equals("PlayersTileAreaDown") && isTileUp())
        {
            Rotate();
        }
        if (other.gameObject.tag.Equals("PlayersTileAreaUp") && !isTileUp())
        {
            Rotate();
        }
    }

    internal bool isTileUp()
    {
        // Even icon indices are up.
        return currentIcon % 2 == 0;
    }

    void OnMouseDown()
	{
        // A drag starts only on the human's turn and only for tiles not placed on the board. The
        // collider shrinks and the start position is saved for a failed drop.
        if (gameController.isHumanPlayerActive() && isDragAble())
        {
            SetColliderBig(false);
            hasMouseActive = true;
            positionOnMouseDown = this.gameObject.transform.position;
            SetToForeground(true);
        }
	}

    private bool isDragAble()
    {
        // A tile with no slot, or on a player-area slot, can move; a tile on a GameTile slot
        // cannot.
        return currentGameTile == null || currentGameTile.tag.StartsWith("PlayersTileArea");
    }

    private void SetToForeground(bool foreGround)
    {
        if (foreGround)
        {
            // Z is -2 while dragged and -1 at rest.
            this.gameObject.transform.position = new Vector3(this.gameObject.transform.position.x, this.gameObject.transform.position.y, -2);
        }
        else
        {
            this.gameObject.transform.position = new Vector3(this.gameObject.transform.position.x, this.gameObject.transform.position.y, -1);
        }
    }

    void OnMouseUp()
	{
		if (hasMouseActive) 
		{
			hasMouseActive = false;
            BoardTile boardTile = currentGameTile;
            // Unity's bool conversion is false for null and destroyed objects, so a drop over no
            // slot snaps back.
            if (boardTile)
			{
                bool tileSet = false;
                // GameController decides whether the placement is accepted; a false result leads
                // to the fallback below.
                if (IsGameTileBoardTile(boardTile))
                {
                    tileSet = gameController.SetBoardTileWithGameTile(boardTile, this);
                }
                if (IsGameTilePlayersTile(boardTile))
                {
                    tileSet = gameController.SetPlayersTileWithGameTile(boardTile, this);
                }
                if (!tileSet)
                {
                    // A failed drop returns the tile to its start position unless
                    // onPlayersTileArea is set.
                    if (!onPlayersTileArea)
                    {
                        this.gameObject.transform.position = positionOnMouseDown;
                    }
                    if (IsGameTilePlayersTile(boardTile))
                    {
                        // Two rotations keep the up/down parity but move to the next value order,
                        // e.g. from icon 0 to icon 2, where A,B,C read as C,A,B.
                        Rotate();
                        Rotate();
                    }
                }
            } 
			else 
			{
                this.gameObject.transform.position = positionOnMouseDown;
            }
            // The collider grows back and z returns to rest level whether or not the drop
            // succeeded.
            SetColliderBig(true);
            SetToForeground(false);
        }
    }

    private bool IsCurrentBoardTileUp()
    {
        // Requires a non-null currentGameTile; up means a GameTileUp or PlayersTileAreaUp tag.
        bool boardTileIsUp = currentGameTile.gameObject.tag.Equals("GameTileUp") || currentGameTile.gameObject.tag.Equals("PlayersTileAreaUp");
        return boardTileIsUp;
    }

    private bool IsGameTileBoardTile(BoardTile other)
    {
        bool isBoardTile = other != null && other.gameObject.tag.StartsWith("GameTile");
        return isBoardTile;
    }

    private bool IsGameTilePlayersTile(BoardTile other)
    {
        bool isBoardTile = other != null && other.gameObject.tag.StartsWith("PlayersTileArea");
        return isBoardTile;
    }

    internal void Reset()
    {
        // Icon 0 followed by one Rotate leaves icon 1, the down orientation. The tile is also left
        // with a small collider and no tint, hidden and parked at (200, -200).
        currentIcon = 0;
        Rotate();
        SetColliderBig(false);
        spriteRenderer.color = Color.white;
        this.gameObject.SetActive(false);
        this.gameObject.transform.position = new Vector3(200, -200, this.gameObject.transform.position.z);
    }

    internal bool isTrippleNumber()
	{
        // Independent of rotation, because it compares the stored digits.
        return ValueA == ValueB && ValueB == ValueC;
    }

    /// <summary>
    /// Icons 2–3 read the stored order as C,A,B, icons 4–5 as B,C,A, and any other index as A,B,C.
    /// For Tile_123 at icon 4 the results are A=2, B=3, C=1.
    /// </summary>
    internal int GetValueA()
    {
        if(currentIcon == 2 || currentIcon == 3)
        {
            return ValueC;
        }
        if (currentIcon == 4 || currentIcon == 5)
        {
            return ValueB;
        }
        return ValueA;
    }

    internal int GetValueB()
    {
        if (currentIcon == 2 || currentIcon == 3)
        {
            return ValueA;
        }
        if (currentIcon == 4 || currentIcon == 5)
        {
            return ValueC;
        }
        return ValueB;
    }

    internal int GetValueC()
    {
        if (currentIcon == 2 || currentIcon == 3)
        {
            return ValueB;
        }
        if (currentIcon == 4 || currentIcon == 5)
        {
            return ValueA;
        }
        return ValueC;
    }

    public void StoreRotation()
    {
        savedIndex = currentIcon;
    }

    public void ResetRotationToStoredValue()
    {
        // Rotates forward through the cycle until the saved index comes back; the loop ends
        // because Rotate visits every valid index.
        while(savedIndex!=currentIcon)
        {
            Rotate();
        }
    }

    internal int GetTilePoints()
    {
        int punkte = 0;
        int valueA = GetValueA();
        int valueB = GetValueB();
        int valueC = GetValueC();
        // The sum is the same for every rotation, e.g. 1+2+3 = 6.
        punkte = valueA + valueB + valueC;
        return punkte;
    }

    public void SetColliderBig(bool big)
    {
        // The radius is 0.3 at rest and 0.2 while dragged or after Reset.
        if(big)
        {
            circleCollider.radius = 0.3F;
        }
        if(!big)
        {
            circleCollider.radius = 0.2F;
        }
    }

    internal void GiveFeedback(Color color, int seconds = 4)
    {
        // The tint lasts the given seconds (default 4), then a coroutine resets it to white.
        spriteRenderer.color = color;
        StartCoroutine(SetNormalFeedback(seconds));
    }

    IEnumerator SetNormalFeedback(int seconds)
    {
        yield return new WaitForSeconds(seconds);
        spriteRenderer.color = Color.white;
    }

    
}
