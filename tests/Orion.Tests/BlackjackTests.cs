using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static CardData.Rank;

namespace Orion.Tests
{
	/// <summary>
	/// Job 21: the blackjack table in the phone's BlackJack app, and the rules Player, PlayerHand,
	/// UIStates, TableResetManager and Hand keep.
	/// </summary>
	public class BlackjackTests : PhoneTest
	{
		[Fact]
		public void RoundAtTheTablePaysAndSweeps()
		{
			Player player = Table();
			int start = Balance();

			// the chip and Stand buttons are the scene's; dealing is the game's part, played here
			Host.Tap("@BlackJack/Chips/Chip25");
			player.SubtractBet();
			player.DealCard(new CardData { rank = Ten });
			player.DealCard(new CardData { rank = Nine });
			player.uiStates.OnStateChange();
			Assert.Equal(start - 25, Balance());
			Assert.Equal("Hit", Text("@BlackJack/UI/Deal/Text"));
			Host.Tap("@BlackJack/UI/Stand");
			Assert.True(player.IsEnded());

			// 19 against the dealer's 17 pays the stake twice
			player.AwardWinnings(17, false);
			Assert.Equal(start + 25, Balance());
			Assert.Equal("Winnings: 50", Text("@BlackJack/UI/GameOverText"));
			TableResetManager.done = player.ResetTable;
			TableResetManager.Cleanup();
			Until(() => player.standardHand.tableCards.Count == 0);
			Assert.Equal(25, player.currentBet);
			Assert.Equal("Deal", Text("@BlackJack/UI/Deal/Text"));
		}

		[Theory]
		[InlineData(18, false, 20, null, Ten, Nine)]
		[InlineData(20, false, 25, "Blackjack", Ace, King)]
		[InlineData(18, false, 10, "Push", Ten, Eight)]
		[InlineData(18, false, 0, "You Lose!", Ten, Seven)]
		[InlineData(18, false, 0, "Bust", Ten, Six, Nine)]
		[InlineData(22, false, 20, null, Ten, Two)]
		[InlineData(21, true, 0, "You Lose!", Ten, Nine, Two)]
		[InlineData(21, true, 10, "Push", Ace, King)]
		public void PayoutsAndOutcomeLabels(int dealer, bool dealerBlackjack, int paid, string label, params CardData.Rank[] cards)
		{
			Player player = Dealt(10, cards);
			player.StandOnCurrentHand();
			int before = Balance();
			player.AwardWinnings(dealer, dealerBlackjack);

			Assert.Equal(paid, Balance() - before);
			Assert.Equal(label != null, player.standardHand.outcomeText.activeSelf);
			if (label != null) Assert.Equal(label, player.standardHand.outcomeText.GetComponent<Text>().text);
			Assert.Equal(paid > 0, Host.Find("@BlackJack/UI/GameOverText").activeSelf);
		}

		[Fact]
		public void InsuranceAndEvenMoney()
		{
			// insurance costs half the bet, rounded down, and pays it twice against the dealer's blackjack
			Player player = Dealt(15, Ten, Nine);
			int before = Balance();
			player.Insurance();
			Assert.Equal((7, 22, before - 7), (player.insuredBet, player.currentBet, Balance()));
			player.StandOnCurrentHand();
			player.AwardWinnings(21, true);
			Assert.Equal(before + 7, Balance());

			// even money replaces the payout: twice the bet
			player.ResetTable();
			Assert.Equal(15, player.currentBet);
			player.DealCard(new CardData { rank = Ace });
			player.DealCard(new CardData { rank = King });
			player.evenMoney = true;
			before = Balance();
			player.AwardWinnings(21, true);
			Assert.Equal((before + 30, false), (Balance(), player.evenMoney));
		}

		[Fact]
		public void DoubleDownOnNineToFifteenDoublesTheStakeAndStands()
		{
			Player player = Dealt(10, Five, Four);
			Assert.True(player.DoubleDownAvailable());
			int before = Balance();
			player.DoubleDown(new CardData { rank = Ten });

			Assert.Equal((20, before - 10, 19, true), (player.currentBet, Balance(), player.standardHand.currentScore, player.HandIsEnded()));
			player.AwardWinnings(18, false);
			Assert.Equal(before + 30, Balance());

			player.ResetTable();
			player.DealCard(new CardData { rank = Ten });
			player.DealCard(new CardData { rank = Six });
			Assert.False(player.DoubleDownAvailable());
		}

		[Fact]
		public void SplitPlaysTwoHandsWithTheirOwnBets()
		{
			Player player = Dealt(10, Eight, Eight);
			Assert.True(player.SplitAvailable());
			int before = Balance();
			player.Split();
			Assert.Equal((10, before - 10, 8, 8), (player.splitBet, Balance(), player.standardHand.currentScore, player.splitHand.currentScore));
			Assert.True(player.splitHand.splitArrow.activeSelf);

			// the split hand plays first, then the standard hand
			player.DealCard(new CardData { rank = Ten });
			player.StandOnCurrentHand();
			Assert.False(player.IsEnded());
			player.NextHand();
			Assert.Equal((true, false), (player.standardHand.splitArrow.activeSelf, player.splitHand.splitArrow.activeSelf));
			player.DealCard(new CardData { rank = Seven });
			player.StandOnCurrentHand();
			Assert.True(player.IsEnded());

			// 18 wins and 15 loses against 17: only the split stack's chips are won
			player.AwardWinnings(17, false);
			Assert.Equal(before + 10, Balance());
			Assert.Equal((false, true), (Stack("Stack").isWinningStack, Stack("SplitStack").isWinningStack));
			Assert.Equal("You Lose!", player.standardHand.outcomeText.GetComponent<Text>().text);

			// ranks must match: a king and a queen don't split
			player.ResetTable();
			player.DealCard(new CardData { rank = King });
			player.DealCard(new CardData { rank = Queen });
			Assert.False(player.SplitAvailable());
		}

		[Fact]
		public void ButtonStatesFollowTheRound()
		{
			Player player = Table();
			UIStates ui = player.uiStates;
			Assert.Equal((false, true, false), (ui.dealButton.enabled, Chip().interactable, ui.clearButton.activeSelf));

			Host.Tap("@BlackJack/Chips/Chip5");
			Assert.Equal((true, "Deal", true, false), (ui.dealButton.enabled, Text("@BlackJack/UI/Deal/Text"), ui.clearButton.activeSelf, ui.standButton.gameObject.activeSelf));
			Assert.False(ui.rootPlaceBetTip.activeSelf);

			player.DealCard(new CardData { rank = Ten });
			player.DealCard(new CardData { rank = Five });
			ui.OnStateChange();
			Assert.Equal((true, "Hit", true, true, false), (ui.dealButton.enabled, Text("@BlackJack/UI/Deal/Text"), ui.standButton.enabled, ui.doubleDownButton.enabled, ui.splitButton.enabled));
			Assert.Equal(Color.grey, ui.splitButton.GetComponentInChildren<Text>().color);
			Assert.Equal("CREDITS: " + Balance(), Text("@BlackJack/UI/Credits"));

			// while insurance is offered the buttons wait; Yes insures half the bet
			ui.SetEnabled(false);
			ui.ToggleInsurancePanel(true);
			Assert.Equal("Would you like insurance?", Text("@BlackJack/UI/Insurance"));
			Assert.Equal("Yes", Text("@BlackJack/UI/Insurance/YesButton/Text"));
			Assert.Equal((false, false, false), (ui.dealButton.enabled, ui.standButton.enabled, Chip().interactable));
			Host.Tap("@BlackJack/UI/Insurance/YesButton");
			Assert.Equal(2, player.insuredBet);
		}

		[Theory]
		[InlineData(19, "PlayerChips")]
		[InlineData(17, "Tray")]
		public void SweepTakesChipsByOutcomeThenTheCards(int score, string chipsTo)
		{
			Player player = Dealt(10, Ten, score == 19 ? Nine : Seven);
			player.StandOnCurrentHand();
			player.AwardWinnings(18, false);
			GameObject chip = Stack("Stack").transform.GetChild(0).gameObject;
			GameObject card = player.standardHand.tableCards[0];
			Vector3 cardAt = card.transform.position;
			Vector3 cardSwept = Vector3.zero;
			TableResetManager.done = () => cardSwept = card.transform.position;

			TableResetManager.Cleanup();
			Until(() => !chip.activeSelf);
			Assert.True(Vector3.Distance(Host.Find("@BlackJack/TableReset/" + chipsTo).transform.position, chip.transform.position) <= .05f);
			Assert.Equal(cardAt, card.transform.position);
			Until(() => cardSwept != Vector3.zero);
			Assert.True(Vector3.Distance(Host.Find("@BlackJack/TableReset/Discard").transform.position, cardSwept) <= .05f);
			Assert.True(chip.activeSelf && card.activeSelf);
		}

		[Theory]
		[InlineData(21, Ace, King)]
		[InlineData(15, Ace, Nine, Five)]
		[InlineData(22, King, Queen, Two)]
		public void HandScoresAcesOneOrElevenAndFaceCardsTen(int score, params CardData.Rank[] cards)
		{
			new GameObject("TableReset").AddComponent<TableResetManager>();
			Hand hand = new GameObject("Hand").AddComponent<Hand>();
			hand.scoreText = new GameObject("Score").AddComponent<Text>();
			Host.Frame();
			foreach (var rank in cards) hand.DealCard(new CardData { rank = rank });
			hand.UpdateScoreView();

			Assert.Equal((score, score > 21, score.ToString()), (hand.currentScore, hand.IsBust(), hand.scoreText.text));
		}

		/// <summary>
		/// Opens the BlackJack app with 1000 Bytecoins in the wallet, and resets the table as the game does.
		/// </summary>
		Player Table()
		{
			Unlock();
			Open("blackjack");
			Until(() => Host.Find("@BlackJack/Game") != null);
			WalletApp.instance.ReceiveByteCoins(1000, "test", "chips", false);
			Player player = Host.Find("@BlackJack/Player").GetComponent<Player>();
			player.ResetTable();
			return player;
		}

		/// <summary>
		/// A table with a bet placed and the cards dealt to the player's hand.
		/// </summary>
		Player Dealt(int bet, params CardData.Rank[] cards)
		{
			Player player = Table();
			player.AddBet(bet);
			foreach (var rank in cards) player.DealCard(new CardData { rank = rank });
			return player;
		}

		static int Balance()
		{
			return WalletApp.instance.GetBalance();
		}

		static ChipStack Stack(string name)
		{
			return Host.Find("@BlackJack/Chips/" + name).GetComponent<ChipStack>();
		}

		static Button Chip()
		{
			return Host.Find("@BlackJack/Chips/Chip5").GetComponent<Button>();
		}
	}
}
