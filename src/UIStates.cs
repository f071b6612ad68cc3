/*
 * Maps Player state onto the table UI. OnStateChange rechecks the chip selector, deal/hit, stand,
 * double down, split, clear and credits after each game action, and Update keeps the place-bet tip
 * in step with currentBet. buttonsEnabled, set through SetEnabled, gates only the enabling of
 * deal, stand, double down and split: while it is false the checks can still grey those buttons
 * but never enable them. Clear and stand share a slot and swap visibility; other buttons are
 * greyed through EnableButton.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIStates : MonoBehaviour
{
    private enum DealText
    {
        Deal,
        Hit,
    }

    public GameObject rootPlaceBetTip;
    public Button dealButton;
    public Button doubleDownButton;
    public GameObject clearButton;
    public Button splitButton;
    public Button standButton;

    public GameObject gameOverPanel;
    public GameObject gameOverText;
    public GameObject creditsText;
    public GameObject insurancePanel;

    public Player player;
    public Dealer dealer;
    public BlackjackGame game;

    public ChipToggle chipToggle;

    public Translations translations;

    bool buttonsEnabled;

    public void Awake()
    {
        buttonsEnabled = true;
        insurancePanel.SetActive(false);
        // The same button deals and later hits, so it starts with the Deal label.
        ChangeDealText(translations.DEAL);

        clearButton.GetComponentInChildren<Text>().text = translations.CLEAR;
        standButton.GetComponentInChildren<Text>().text = translations.STAND;
        doubleDownButton.GetComponentInChildren<Text>().text = translations.DOUBLE_DOWN;
        splitButton.GetComponentInChildren<Text>().text = translations.SPLIT;
    }

    void Update()
    {
        rootPlaceBetTip.SetActive(player.currentBet <= 0);
    }

    /**
    * Reset happens when the game is restarted. This calls OnStateChange to
    * update the buttons by the state
    */
    public void Reset()
    {
        OnStateChange();
        ShowOutcomeText();
    }

    /**
    * SetEnabled determines entire UI Button state
    */
    public void SetEnabled(bool enabled)
    {
        buttonsEnabled = enabled;

        if (!enabled)
        {
            EnableButton(dealButton, false);
            EnableButton(doubleDownButton, false);
            EnableButton(standButton, false);
            EnableButton(splitButton, false);
            clearButton.SetActive(false);
            // Stand stays visible, greyed out, in the slot where clear would otherwise be shown.
            standButton.gameObject.SetActive(true);
            chipToggle.ToggleChips(false);
        }
    }

    /**
    * OnStateChange called whenever a game action happens
    */
    public void OnStateChange()
    {
        CheckChips();
        CheckDeal();
        CheckStand();
        CheckDoubleDown();
        CheckSplit();
        CheckClear();
        CheckCredits();
    }

    public void ShowOutcomeText()
    {
        CheckWinningsText();
    }

    void ChangeDealText(string text)
    {
        dealButton.GetComponentInChildren<Text>().text = text;
    }

    void CheckChips()
    {
        // Chips can be picked only before any card is dealt.
        if (player.IsIdle() || player.IsPlacingBet())
        {
            chipToggle.ToggleChips(true);
            return;
        }

        chipToggle.ToggleChips(false);
    }

    void CheckDeal()
    {
        // Idle means there is nothing to deal, and ended means there is nothing to hit; if no
        // branch matches, the button keeps its previous state.
        if (player.IsIdle() || player.IsEnded())
        {
            EnableButton(dealButton, false);
        }
        else if (player.IsPlacingBet() && buttonsEnabled)
        {
            ChangeDealText(translations.DEAL);
            EnableButton(dealButton, true);
        }
        else if (player.CanHit() && buttonsEnabled)
        {
            ChangeDealText(translations.HIT);
            EnableButton(dealButton, true);
        }
    }

    void CheckClear()
    {
        // While a bet is being placed, clear takes the slot; otherwise stand does.
        if (player.IsPlacingBet())
        {
            clearButton.SetActive(true);
            standButton.gameObject.SetActive(false);
        }
        else
        {
            clearButton.SetActive(false);
            standButton.gameObject.SetActive(true);
        }
    }

    void CheckStand()
    {
        if (player.CanHit() && buttonsEnabled)
        {
            EnableButton(standButton, true);
        }
        else
        {
            EnableButton(standButton, false);
        }
    }

    void CheckDoubleDown()
    {
        // Besides the hand's own rule, double down is blocked once the round has ended.
        if (buttonsEnabled && !player.IsEnded() && player.DoubleDownAvailable())
        {
            EnableButton(doubleDownButton, true);
        }
        else
        {
            EnableButton(doubleDownButton, false);
        }
    }

    void CheckSplit()
    {
        if (player.SplitAvailable() && buttonsEnabled)
        {
            EnableButton(splitButton, true);
        }
        else
        {
            EnableButton(splitButton, false);
        }
    }

    void CheckWinningsText()
    {
        // A push pays back the stake, so it also shows a positive winnings line.
        if (player.totalWinnings > 0)
        {
            gameOverText.GetComponent<Text>().text = translations.WINNINGS + player.totalWinnings;
            gameOverText.SetActive(true);
            gameOverPanel.SetActive(true);
        }
        else
        {
            HideWinningsText();
        }
    }

    public void HideWinningsText()
    {
        gameOverText.SetActive(false);
        gameOverPanel.SetActive(false);
    }

    void CheckCredits()
    {
        creditsText.GetComponent<Text>().text = translations.CREDITS + player.credit;
    }

    public void ToggleInsurancePanel(bool show, bool evenMoney = false)
    {
        insurancePanel.SetActive(show);
        if (show)
        {
            // GameObject.Find returns only active objects, so the panel is activated before its
            // Yes and No labels are looked up.
            insurancePanel.GetComponentInChildren<Text>().text = evenMoney ? translations.EVEN_MONEY : translations.INSURANCE;
            GameObject.Find("YesButton").GetComponentInChildren<Text>().text = translations.YES;
            GameObject.Find("NoButton").GetComponentInChildren<Text>().text = translations.NO;
        }
    }

    public void EnableButton(Button button, bool enabled)
    {
        button.enabled = enabled;
        // Passing true also finds an inactive label, so the colour is set either way; disabling
        // the Button component stops it from reacting to clicks.
        button.GetComponentInChildren<Text>(true).color = enabled ? Color.white : Color.grey;
        button.image.color = enabled ? Color.white : new Color(.5f, .5f, .5f, .5f);
    }
}
