using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cards laid out from the hand's position, cardOffset apart, and their blackjack score.
/// </summary>
public class Hand : MonoBehaviour
{
    public Text scoreText;
    public Vector3 cardOffset = new Vector3(0.3f, 0f, 0f);

    [HideInInspector]
    public List<GameObject> tableCards = new List<GameObject>();
    [HideInInspector]
    public int currentScore;

    /// <summary>
    /// Clears the hand. Its cards leave the table and the sweep list.
    /// </summary>
    public virtual void ResetHand()
    {
        foreach (var card in tableCards)
        {
            TableResetManager.RemoveCard(card);
            Destroy(card);
        }
        tableCards.Clear();
        ResetScore();
    }

    public GameObject DealCard(CardData cardData)
    {
        var card = new GameObject("Card " + cardData.rank);
        card.AddComponent<Card>().cardData = cardData;
        TableResetManager.AddCard(card);
        AddCardToHand(card);
        return card;
    }

    public void AddCardToHand(GameObject card)
    {
        card.transform.SetParent(transform);
        tableCards.Add(card);
        PlaceCard(tableCards.Count - 1);
        CalculateScore();
    }

    /// <summary>
    /// Aces count 1, and one of them 11 while that keeps the score at 21 or under.
    /// </summary>
    public void CalculateScore()
    {
        int score = 0;
        bool hasAce = false;
        foreach (var card in tableCards)
        {
            var cardData = card.GetComponent<Card>().cardData;
            score += cardData.GetValue();
            hasAce |= cardData.rank == CardData.Rank.Ace;
        }
        if (hasAce && score + 10 <= 21)
        {
            score += 10;
        }
        currentScore = score;
    }

    public bool IsBust()
    {
        return currentScore > 21;
    }

    public void ResetScore()
    {
        currentScore = 0;
        UpdateScoreView();
    }

    public void UpdateScoreView()
    {
        scoreText.text = currentScore > 0 ? currentScore.ToString() : string.Empty;
    }

    /// <summary>
    /// Lays the cards out again, closing the gap a split leaves.
    /// </summary>
    public void ResetPositionForSplit()
    {
        for (int i = 0; i < tableCards.Count; i++)
        {
            PlaceCard(i);
        }
    }

    void PlaceCard(int index)
    {
        tableCards[index].transform.position = transform.position + cardOffset * index;
    }
}
