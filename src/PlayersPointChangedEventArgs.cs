using System;

/// <summary>
/// Raised when a player's points change: a tile placed, a tile drawn, or bonus points.
/// </summary>
public class PlayersPointChangedEventArgs : EventArgs
{
    public enum changeType
    {
        correctPlaced,
        tileDraw,
        specialPoints
    }

    public changeType reason;
    public PlayerBase player;
}
