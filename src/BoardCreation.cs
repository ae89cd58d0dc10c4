/*
 * Builds a grid of board tiles as children of this object when it starts, and offers lookups on
 * that grid. Start fills a list of rows, each a list of columns, and calls CreateGameTile for
 * every cell. That method picks the up or down prefab in a checkerboard pattern and places it from
 * this object's position, scale and the two offsets. The other methods only read the grid, so they
 * return empty or not-found results until Start has run.
 */
using System.Collections.Generic;

using UnityEngine;

public class BoardCreation : MonoBehaviour {
    public BoardTile BoardTileUp;
    public BoardTile BoardTileDown;

    public int _BoardRows = 8;
    public int BoardColumns = 19;

    public float _offsetX = 2.9f;
    public float _offsetY = 4.5f;

    private List<List<BoardTile>> BoardTiles = new List<List<BoardTile>>();

	// Use this for initialization
    void Start () {

        for (int rows = 0; rows < _BoardRows; rows++)
        {
            List<BoardTile> rowList = new List<BoardTile>();
            BoardTiles.Add(rowList);
            for (int column = 0; column < BoardColumns; column++)
            {            
                rowList.Add(CreateGameTile(rows, column));
            }
        }
	}

    //Erstellt einen Spielobjekt BoardTile und positioniert es auf die Relative Position um zwei der 4 Ecken besser positionieren zu können
    BoardTile CreateGameTile(int row, int column)
    {
        BoardTile objectToInstantiate = null;

        // Cells where row plus column is odd get the up tile, so row 0 column 1 is up and row 1
        // column 1 is down, alternating like a checkerboard.
        if ((row % 2 == 0 && column % 2 != 0) || (row % 2 != 0 && column % 2 == 0))
        {
            objectToInstantiate = Instantiate(BoardTileUp) as BoardTile;
        }
        else
        {
            objectToInstantiate = Instantiate(BoardTileDown) as BoardTile;
        }

        objectToInstantiate.Row = row;
        objectToInstantiate.Column = column;
        objectToInstantiate.transform.parent = gameObject.transform;

        float width = gameObject.transform.lossyScale.x;
        float height = gameObject.transform.lossyScale.y;

        // X advances by _offsetX per column and Y by _offsetY per row, measured from half the
        // lossy scale. With the defaults, column 2 lands at 2*2.9 - width/2 + x + 2.9 = 8.7 -
        // width/2 + x.
        objectToInstantiate.transform.position = new Vector2((column * _offsetX) - (width/2) + gameObject.transform.position.x +_offsetX, (row * _offsetY) - (height/2) + gameObject.transform.position.y + _offsetY/2);
        return objectToInstantiate;
    }

	// Update is called once per frame
	void Update () {
	
	}

    public bool GetRowColumnOfGameObject(BoardTile other, out int row, out int column)
    {
        bool foundit = false;
        // The outputs stay 0,0 when no tile matches, so callers must check the return value.
        row = column = 0;
        for (int r = 0; r < BoardTiles.Count; r++)
        {
            for (int c = 0; c < BoardTiles[r].Count; c++)
            {
                if (BoardTiles[r][c].Equals(other))
                {
                    row = r;
                    column = c;
                    foundit = true;
                    break;
                }
            }
        }
        return foundit;
    }

    //Holt sich den BoardTile miteiner bestimmten Row und Column aus der Liste, gibt null zurueck wenn es nichts gibt
    public BoardTile GetBoardtile(int row, int column)
    {
        BoardTile foundtile = null;

        if (row >= 0 && column >= 0 && BoardTiles.Count > row && BoardTiles[row].Count > column)
        {
            foundtile = BoardTiles[row][column];
        }

        return foundtile;
    }

    public List<BoardTile> GetAllGameObjects()
    {
        List<BoardTile> allGameObjects = new List<BoardTile>();

        for (int r = 0; r < BoardTiles.Count; r++)
        {
            for (int c = 0; c < BoardTiles[r].Count; c++)
            {
                allGameObjects.Add(BoardTiles[r][c]);
            }
        }
        return allGameObjects;
    }

    //holt sich den in der Mitte des Plegefeldes gelegenen BoardTile 
    internal BoardTile GetBoardtileStart() {
        // With the default 8 rows and 19 columns, integer division picks row 4, column 9.
        return GetBoardtile(_BoardRows / 2, BoardColumns / 2);
    }
}
