/*
 * Extends Hand with blackjack play state: standing, the double-down flag, the split arrow and an
 * outcome label. Its checks on currentScore and tableCards feed Player's betting rules and
 * UIStates' button checks. ShowOutcome picks one label, testing the cases in a fixed priority
 * order.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerHand : Hand
{
    public GameObject splitArrow;

    public bool doubleDown;
    public bool stand;

    public bool isSplitHand;

    public GameObject outcomeText;
    public GameObject outcomePanel;

    public Translations translations;

    public override void ResetHand()
    {
        base.ResetHand();
        stand = false;
        doubleDown = false;

        ResetOutcomes();
    }

    public void ResetOutcomes()
    {
        splitArrow.SetActive(false);
        outcomeText.SetActive(false);
        outcomePanel.SetActive(false);
    }

    public void Stand()
    {
        stand = true;
    }

    public bool CanHit()
    {
        // Needs at least one counted card, a score under 21, and no stand.
        return (currentScore > 0 && currentScore < 21 && !stand);
    }

    public bool IsEnded()
    {
        // A score of 21 or more ends the hand without a stand.
        return (currentScore > 20 || stand);
    }

    public bool HasPush(int dealerScore)
    {
        return IsEnded() && currentScore == dealerScore;
    }

    public bool HasLost(int dealerScore, bool dealerBlackjack)
    {
        // True when the dealer is higher without busting, or when the dealer has blackjack against
        // a hand that is not a natural; busts are handled before this in ShowOutcome.
        return (dealerScore > currentScore && dealerScore < 22) || (!IsNatural21() && dealerBlackjack);
    }

    public bool DoubleDownAvailable()
    {
        // Exactly two cards totalling 9 to 15.
        return (tableCards.Count == 2 && currentScore > 8 && currentScore < 16);
    }

    public bool SplitAvailable()
    {
        // Compares rank, not value, so a king with a queen cannot be split.
        return (tableCards.Count == 2 && tableCards[0].GetComponent<Card>().cardData.rank == tableCards[1].GetComponent<Card>().cardData.rank);
    }

    public bool IsNatural21()
    {
        // Two cards, one of them an ace, whose GetValue results sum to 11.
        return (tableCards.Count == 2 && tableCards[0].GetComponent<Card>().cardData.GetValue() + tableCards[1].GetComponent<Card>().cardData.GetValue() == 11 && (tableCards[0].GetComponent<Card>().cardData.rank == CardData.Rank.Ace || tableCards[1].GetComponent<Card>().cardData.rank == CardData.Rank.Ace));
    }

    public GameObject TakeCard(int index)
    {
        var card = tableCards[index];
        tableCards.RemoveAt(index);
        // Rescoring leaves the hand scored on its remaining cards alone.
        CalculateScore();

        return card;
    }

    public void StartSplit(GameObject card)
    {
        AddCardToHand(card);
        SetSplit(true);
    }

    public void SetSplit(bool split)
    {
        splitArrow.SetActive(split);
    }

    public void ShowOutcome(int dealerScore, bool dealerBlackjack)
    {
        // Only ended hands get a label, and a hand that beat the dealer matches none of the
        // branches and shows nothing, e.g. 20 against 18.
        if (IsEnded())
        {
            // Blackjack is tested before bust, so a natural is labelled even before the dealer's
            // result is compared.
            if (HasBlackjack(dealerScore) && !dealerBlackjack)
            {
                ShowBlackjack();
            }
            else if (IsBust())
            {
                ShowBust();
            }
            else if (HasLost(dealerScore, dealerBlackjack))
            {
                ShowLose();
            }
            else if (HasPush(dealerScore))
            {
                ShowPush();
            }
        }
    }

    private bool HasBlackjack(int dealerScore)
    {
        // dealerScore is not used; the result depends only on the hand being a natural.
        return IsNatural21();
    }

    private void ShowBlackjack()
    {
        outcomeText.SetActive(true);
        outcomePanel.SetActive(true);
        outcomeText.GetComponent<Text>().text = translations.BLACKJACK;
    }

    private void ShowBust()
    {
        outcomeText.SetActive(true);
        outcomePanel.SetActive(true);
        outcomeText.GetComponent<Text>().text = translations.BUST;
    }

    private void ShowPush()
    {
        outcomeText.SetActive(true);
        outcomePanel.SetActive(true);
        outcomeText.GetComponent<Text>().text = translations.PUSH;
    }

    private void ShowLose()
    {
        outcomeText.SetActive(true);
        outcomePanel.SetActive(true);
        outcomeText.GetComponent<Text>().text = translations.YOU_LOSE;
    }
}
