/*
 * Holds the player-facing strings as fields that can be edited in the inspector. PlayerHand reads
 * them for outcome labels, and UIStates reads them for button captions, the insurance prompts and
 * the winnings and credits prefixes.
 */
using UnityEngine;

public class Translations : MonoBehaviour
{
    public string WINNINGS = "Winnings: ";
    public string YOU_LOSE = "You Lose!";
    public string PUSH = "Push";
    public string CREDITS = "CREDITS: ";
    public string BUST = "Bust";
    public string BLACKJACK = "Blackjack";
    public string INSURANCE = "Would you like insurance?";
    public string EVEN_MONEY = "Would you like even money?";
    public string YES = "Yes";
    public string NO = "No";
    public string DEAL = "Deal";
    public string HIT = "Hit";
    public string CLEAR = "Clear";
    public string STAND = "Stand";
    public string DOUBLE_DOWN = "Double Down";
    public string SPLIT = "Split";
}
