/*
 * Tracks a blackjack player's stakes across a standard hand and an optional split hand. Credit
 * moves through the bytecoins badge, and UIStates is refreshed after each change. Bets go into
 * currentBet or splitBet depending on which hand is current, and insurance, double down and split
 * each spend extra credit on top. AwardWinnings settles the round: it totals the payouts per hand
 * against the dealer's score, flags chip stacks as won or lost, pays out, and then shows outcomes.
 * ResetTable prepares the next round and restores the stake recorded at the first deal.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
    public BytecoinsBadge bytecoins;
    public UIStates uiStates;

    [HideInInspector]
    public int currentBet;
    [HideInInspector]
    public int splitBet;
    [HideInInspector]
    public int insuredBet;
    [HideInInspector]
    public bool evenMoney;
    [HideInInspector]
    public int doubleDownBet;
    [HideInInspector]
    public int totalWinnings;
    [HideInInspector]
    public bool endingGame;
    [HideInInspector]
    int startingBet;

    public PlayerHand standardHand;
    public PlayerHand splitHand;

    [HideInInspector]
    public PlayerHand[] hands;
    [HideInInspector]
    public PlayerHand currentHand;

    bool splitGame;

    public ChipManager chipManager;

    public int credit
    {
        get
        {
            return bytecoins.balance;
        }
    }

    void Awake()
    {
        // Standard hand first, then split hand; AwardWinnings and ShowOutcomes walk both hands in
        // this order, whether or not a split happened.
        hands = new PlayerHand[]{standardHand, splitHand};
    }

    public void SubtractBet()
    {
        bytecoins.Spend(currentBet, "BlackJack", "Playing Black Jack", null);
        uiStates.OnStateChange();
    }

    public void AwardWinnings(int dealerScore, bool dealerBlackjack)
    {
        // Cleared first so a second call recomputes the total instead of adding to the previous
        // one.
        totalWinnings = 0;
        var playWinSound = false;

        if (insuredBet > 0 && dealerBlackjack)
        {
            // Insurance pays twice the side bet, e.g. currentBet 10 gives insuredBet 5, which
            // returns 10 when the dealer has blackjack.
            totalWinnings += insuredBet * 2;
        }

        foreach (var hand in hands)
        {
            // Snapshot of the total, so the stack flags below can tell whether this hand added
            // anything.
            int winningsBefore = totalWinnings;
            // As long as the hand ended not busted the player can win
            if (hand.IsEnded() && !hand.IsBust())
            {
                /* The player gets winnings if their hand was a natural 21 against the dealer's score less than 21
                 * OR their score is higher than the dealers and it's not > 21
                 * OR if the dealers score is > 21
                 */
                if ((hand.IsNatural21() && !dealerBlackjack) || (dealerScore < 22 && hand.currentScore > dealerScore) || dealerScore > 21)
                {
                    // Any ended, non-bust hand wins against a dealer over 21; e.g. with currentBet
                    // 10, a hand of 20 against 18 pays 20.
                    playWinSound = true;
                    totalWinnings += GetWinnings(hand);
                }
                else if ((dealerScore < 22 && hand.currentScore == dealerScore) && (!dealerBlackjack || hand.IsNatural21())) // Push
                {
                    // Equal scores of 21 or less; a dealer blackjack pushes only against a player
                    // natural, and otherwise the player loses.
                    totalWinnings += GetPushWinnings(hand);
                }
            }

            // A push also raises the total by the stake, so its stacks are flagged as winning too.
            foreach (var stack in chipManager.stacks)
            {
                // Split stacks follow splitHand and all other stacks follow the standard hand. The
                // flag reads what this hand added to the total.
                if ((stack.isSplitBetStack && hand == splitHand) || (!stack.isSplitBetStack && hand != splitHand))
                {
                    // Only reward won chips if player won
                    stack.isWinningStack = totalWinnings > winningsBefore;
                }
            }
        }

        if (evenMoney)
        {
            evenMoney = false;
            // Even money replaces every amount computed above with exactly twice currentBet, e.g.
            // 10 gives 20; clearing the flag limits it to this one settlement.
            totalWinnings = currentBet * 2;
        }

        if (playWinSound)
        {
            GetComponent<AudioSource>().Play();
        }

        // Receive is called even when the total is 0.
        bytecoins.Receive(totalWinnings, "BlackJack", "Black Jack Winnings");
        uiStates.OnStateChange();
        uiStates.ShowOutcomeText();
        ShowOutcomes(dealerScore, dealerBlackjack);
        // Runs last, after every stack's isWinningStack has been set for this round.
        chipManager.UpdateStacks();
    }

    /// <summary>
    /// Returns the stake plus an equal win, and a natural adds half the stake rounded down: a bet
    /// of 15 pays 30 + 7 = 37.
    /// </summary>
    int GetWinnings(PlayerHand hand)
    {
        var bet = currentBet;

        if (hand == splitHand)
            bet = splitBet;

        var winnings = bet * 2;

        //Blackjack hands get bonus
        if (hand.IsNatural21())
            winnings += (int) Mathf.Floor(bet * 0.5f);

        return winnings;
    }

    /// <summary>
    /// A push hands back only that hand's own stake.
    /// </summary>
    int GetPushWinnings(PlayerHand hand)
    {
        if (hand == splitHand)
            return splitBet;

        return currentBet;
    }

    /// <summary>
    /// Chips go to whichever hand is being played, so while the split hand is current they build
    /// splitBet.
    /// </summary>
    public void AddBet(int bet)
    {
        if (currentHand == splitHand)
            splitBet += bet;
        else
            currentBet += bet;

        uiStates.OnStateChange();
    }

    public void ClearBet()
    {
        currentBet = 0;
        uiStates.OnStateChange();
    }

    public bool IsDoubleDown()
    {
        return currentHand.doubleDown;
    }

    public bool IsStandardDoubleDown()
    {
        return standardHand.doubleDown;
    }

    public bool IsSplitDoubleDown()
    {
        return splitHand.doubleDown;
    }

    public void Insurance()
    {
        // Subtract bet first, so doesn't include double bets
        SubtractInsuranceBet();
    }

    /// <summary>
    /// The hand stands before the card is dealt, so it ends after exactly this one extra card; the
    /// dealt card object is returned.
    /// </summary>
    public GameObject DoubleDown(CardData card)
    {
        // Subtract bet first, so doesn't include double bets
        SubtractDoubleDownBet();

        currentHand.doubleDown = true;
        currentHand.Stand();

        return DealCard(card);
    }

    public GameObject DealCard(CardData card)
    {
        // Only true before any card is on the table, so startingBet records the bet as placed,
        // before any additions from insurance or double down.
        if (IsPlacingBet())
        {
            startingBet = currentBet;
        }

        return currentHand.DealCard(card);
    }

    public void UpdateScore()
    {
        standardHand.UpdateScoreView();
        splitHand.UpdateScoreView();
    }

    public void ResetScore()
    {
        standardHand.ResetScore();
        splitHand.ResetScore();

        standardHand.ResetOutcomes();
        splitHand.ResetOutcomes();
    }

    /// <summary>
    /// uiStates.Reset runs after every field is cleared, so the button checks read the fresh state.
    /// </summary>
    public void ResetTable()
    {
        // Reset bet (useful to quickly toggle game again)
        currentBet = startingBet;

        insuredBet = 0;
        totalWinnings = 0;
        doubleDownBet = 0;
        splitBet = 0;
        standardHand.ResetHand();
        splitHand.ResetHand();
        currentHand = standardHand;
        splitGame = false;
        endingGame = false;

        uiStates.Reset();
    }

    public bool IsSplitGame()
    {
        return splitGame;
    }

    public bool IsIdle()
    {
        // No cards in either hand and no stake: the state before the first chip is placed.
        return (currentHand.currentScore == 0 && splitHand.currentScore == 0 && currentBet == 0);
    }

    public bool IsPlacingBet()
    {
        // currentHand is only assigned in ResetTable; until then Unity's null check makes this
        // return false.
        if (!currentHand || !splitHand)
        {
            return false;
        }

        return (currentHand.currentScore == 0 && splitHand.currentScore == 0 && currentBet > 0);
    }

    public bool CanHit()
    {
        return currentHand.CanHit();
    }

    public bool HandIsEnded()
    {
        return currentHand.IsEnded();
    }

    public bool IsNatural21()
    {
        return standardHand.IsNatural21();
    }

    public bool IsEnded()
    {
        // In a split, the round ends only once both hands have ended, not just the current one.
        if (splitGame)
        {
            return standardHand.IsEnded() && splitHand.IsEnded();
        }

        return currentHand.IsEnded();
    }

    public bool HasLost()
    {
        // A push pays back the stake and so does not count as lost.
        return IsEnded() && totalWinnings == 0;
    }

    public bool DoubleDownAvailable()
    {
        return !endingGame && currentHand.DoubleDownAvailable();
    }

    public bool SplitAvailable()
    {
        // Only one split per round, and none once the game is ending.
        return !splitGame && !endingGame && currentHand.SplitAvailable();
    }

    public void StandOnCurrentHand()
    {
        currentHand.Stand();
    }

    void SubtractInsuranceBet()
    {
        // Half of currentBet rounded down, e.g. 15 gives 7; after spending, it is also added into
        // currentBet.
        insuredBet = Mathf.FloorToInt(currentBet * 0.5f);
        bytecoins.Spend(insuredBet, "BlackJack", "Black Jack Insurance", null);
        currentBet += insuredBet;
    }

    void SubtractDoubleDownBet()
    {
        // The extra stake equals currentBet whichever hand is current, and it is added to that
        // hand's own bet.
        doubleDownBet = currentBet;

        bytecoins.Spend(doubleDownBet, "BlackJack", "Black Jack Double Down", null);

        if (currentHand == splitHand)
            splitBet += doubleDownBet;
        else
            currentBet += doubleDownBet;
    }

    void SubtractSplitBet()
    {
        // The split hand is staked with the same amount as the standard hand.
        splitBet = currentBet;
        bytecoins.Spend(splitBet, "BlackJack", "Black Jack Split Bet", null);
    }

    /**
   * Split returns a card to give the split Player
   */
    public GameObject Split()
    {
        // Set first so that IsEnded from now on waits for both hands.
        splitGame = true;

        // Split first so the bet isn't doubled
        var card = standardHand.TakeCard(1);
        splitHand.StartSplit(card);
        SubtractSplitBet();

        // The split hand is played first; NextHand later returns play to the standard hand.
        currentHand = splitHand;

        return card;
    }

    public void NextHand()
    {
        // Outside a split this does nothing; during a split it moves the active arrow from the
        // split hand to the standard hand.
        if (splitGame)
        {
            currentHand = standardHand;
            currentHand.ResetPositionForSplit();

            splitHand.SetSplit(false);
            standardHand.SetSplit(true);
        }
    }

    void ShowOutcomes(int dealerScore, bool dealerBlackjack)
    {
        foreach (var hand in hands)
        {
            hand.ShowOutcome(dealerScore, dealerBlackjack);
        }
    }
}
