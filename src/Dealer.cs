using UnityEngine;

/// <summary>
/// The dealer's hand. Until the dealer's turn the second card stays face down, so the score shows
/// the first card alone.
/// </summary>
public class Dealer : Hand
{
    public bool ShowsAce()
    {
        return tableCards[0].GetComponent<Card>().cardData.rank == CardData.Rank.Ace;
    }

    public void ShowFirstCard()
    {
        scoreText.text = (ShowsAce() ? 11 : tableCards[0].GetComponent<Card>().cardData.GetValue()).ToString();
    }

    public bool HasBlackjack()
    {
        return tableCards.Count == 2 && currentScore == 21;
    }
}
