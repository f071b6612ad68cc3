using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the rounds at the table: takes the bet, deals from the shoe, offers insurance on a dealer
/// ace, moves play from hand to hand, plays the dealer's hand and pays out, then sweeps the table.
/// </summary>
public class BlackjackGame : MonoBehaviour
{
    public Player player;
    public Dealer dealer;
    public UIStates uiStates;

    // The next card is the last one. A low shoe is refilled and shuffled before a draw.
    [HideInInspector]
    public List<CardData> shoe = new List<CardData>();

    bool evenMoneyOffered;

    void Start()
    {
        Shuffle();
        player.ResetTable();
    }

    /// <summary>
    /// The Deal button, which reads Hit while a hand plays.
    /// </summary>
    public void OnDeal()
    {
        if (!player.IsPlacingBet())
        {
            player.DealCard(Draw());
            MoveOn();
            return;
        }

        if (!Covers(player.currentBet))
        {
            return;
        }

        player.SubtractBet();
        player.DealCard(Draw());
        dealer.DealCard(Draw());
        player.DealCard(Draw());
        dealer.DealCard(Draw());
        player.UpdateScore();
        dealer.ShowFirstCard();

        if (dealer.ShowsAce())
        {
            // Play waits for Yes or No.
            evenMoneyOffered = player.IsNatural21();
            uiStates.SetEnabled(false);
            uiStates.ToggleInsurancePanel(true, evenMoneyOffered);
            return;
        }

        PlayAfterDeal();
    }

    public void OnStand()
    {
        player.StandOnCurrentHand();
        MoveOn();
    }

    public void OnDoubleDown()
    {
        if (!Covers(player.currentBet))
        {
            return;
        }

        player.DoubleDown(Draw());
        MoveOn();
    }

    /// <summary>
    /// The split hand, played first, and the standard hand each get a second card.
    /// </summary>
    public void OnSplit()
    {
        if (!Covers(player.currentBet))
        {
            return;
        }

        player.Split();
        player.splitHand.DealCard(Draw());
        player.standardHand.DealCard(Draw());
        MoveOn();
    }

    public void OnInsurance(bool accept)
    {
        if (accept && evenMoneyOffered)
        {
            player.evenMoney = true;
        }
        else if (accept)
        {
            if (!Covers(player.currentBet / 2))
            {
                return;
            }

            player.Insurance();
        }

        uiStates.ToggleInsurancePanel(false);
        uiStates.SetEnabled(true);
        PlayAfterDeal();
    }

    void PlayAfterDeal()
    {
        // A natural on either side ends the player's part at once.
        if (player.IsNatural21() || dealer.HasBlackjack())
        {
            player.StandOnCurrentHand();
            StartCoroutine(DealerTurn());
            return;
        }

        MoveOn();
    }

    /// <summary>
    /// A hand that has ended (stand, 21, bust or double down) hands play to the other hand of a
    /// split game, or to the dealer.
    /// </summary>
    void MoveOn()
    {
        player.UpdateScore();

        if (player.HandIsEnded())
        {
            if (!player.IsEnded())
            {
                player.NextHand();
            }
            else
            {
                StartCoroutine(DealerTurn());
                return;
            }
        }

        uiStates.OnStateChange();
    }

    IEnumerator DealerTurn()
    {
        player.endingGame = true;
        uiStates.SetEnabled(false);

        // The dealer draws to 17 unless every player hand is bust.
        var allBust = player.standardHand.IsBust() && (!player.IsSplitGame() || player.splitHand.IsBust());
        while (!allBust && dealer.currentScore < 17)
        {
            dealer.DealCard(Draw());
        }
        dealer.UpdateScoreView();
        player.AwardWinnings(dealer.currentScore, dealer.HasBlackjack());

        yield return new WaitForSeconds(2f);

        TableResetManager.done = ResetTable;
        TableResetManager.Cleanup();
    }

    void ResetTable()
    {
        // Enabled first, so the reset's state change turns the buttons back on.
        uiStates.SetEnabled(true);
        dealer.ResetHand();
        player.ResetTable();
        player.chipManager.UpdateStacks();
    }

    /// <summary>
    /// A stake the wallet can't cover is refused, and the badge says that funds are short.
    /// </summary>
    bool Covers(int amount)
    {
        if (player.bytecoins.CanSpend(amount))
        {
            return true;
        }

        player.bytecoins.HighlightOutOfFunds();
        return false;
    }

    CardData Draw()
    {
        if (shoe.Count < 15)
        {
            Shuffle();
        }

        var card = shoe[shoe.Count - 1];
        shoe.RemoveAt(shoe.Count - 1);
        return card;
    }

    /// <summary>
    /// Refills the shoe with the 52 cards, each rank four times, in a new order.
    /// </summary>
    void Shuffle()
    {
        shoe.Clear();
        for (int i = 0; i < 52; i++)
        {
            shoe.Insert(Random.Range(0, shoe.Count + 1), new CardData { rank = (CardData.Rank)(i % 13 + 1) });
        }
    }
}
