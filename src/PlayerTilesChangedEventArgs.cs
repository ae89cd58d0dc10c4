using System;

/// <summary>
/// Raised when a player draws a tile (into hand slot playersAreaSlot, -1 for the first free one)
/// or places one on the board cell at row and column.
/// </summary>
public class PlayerTilesChangedEventArgs : EventArgs
{
    public enum changeType
    {
        tileDraw,
        tilePlaced
    }

    public changeType reason;
    public PlayerBase player;
    public TilesController tile;
    public int playersAreaSlot;
    public BoardTile boardTile;
    public int row;
    public int column;
    public bool sendRPC;
}
