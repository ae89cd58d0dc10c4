using System;

/// <summary>
/// Raised by GameBase when a round or the game is over.
/// </summary>
public class GameChangedEventArgs : EventArgs
{
    public enum changeType
    {
        endGame
    }

    public changeType reason;
}
