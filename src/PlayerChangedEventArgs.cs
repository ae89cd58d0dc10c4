using System;

/// <summary>
/// Raised by GameBase when a player joins the game or becomes the current player.
/// </summary>
public class PlayerChangedEventArgs : EventArgs
{
    public enum changeType
    {
        added,
        currentchanged
    }

    public changeType reason;
    public PlayerBase player;
}
