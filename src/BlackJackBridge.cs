using UnityEngine;

/// <summary>
/// What the phone's BlackJack app asks of the table. It sits on an "@" root of BlackJackScene.
/// </summary>
public class BlackJackBridge : MonoBehaviour
{
    public Player player;

    /// <summary>
    /// Cards are dealt and the player's hands have not ended.
    /// </summary>
    public bool IsGameActive()
    {
        return player.standardHand.tableCards.Count > 0 && !player.IsEnded();
    }

    /// <summary>
    /// The app waits while the round is being ended.
    /// </summary>
    public bool IsCloseReady()
    {
        return !player.endingGame;
    }
}
