/*
 * Drives the BlackJack app through Host taps and direct calls on Player, checking the wallet,
 * button states and on-screen texts. Table unlocks the phone, opens the app, credits the wallet
 * and returns the Player. Shoe, from PhoneTest, stacks the next cards so every deal is known in
 * advance; in these rounds the cards go player, dealer, player, dealer, and then any draws. Dealt
 * skips the buttons entirely, placing a bet and dealing ranks straight to the player's hand so
 * that payouts and the sweep can be checked on their own. Balance reads the wallet, so every
 * payout is measured as a difference.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static CardData.Rank;

namespace Orion.Tests
{
	/// <summary>
	/// The blackjack table in the phone's BlackJack app: the rounds BlackjackGame runs through the
	/// table's buttons, and the rules Player, PlayerHand, TableResetManager and Hand keep.
	/// </summary>
	public class BlackjackTests : PhoneTest
	{
		[Fact]
		public void RoundAtTheTablePaysAndSweeps()
		{
			Player player = Table();
			int start = Balance();
			Assert.Equal((false, false, false, true), (Button("Deal").enabled, Button("Stand").enabled, Button("Split").enabled, Chip().interactable));

			// a bet of 30, then 20 against the dealer's 16, who draws a two
			Shoe(King, Ten, Queen, Six, Two);
			// One 25 chip and one 5 chip make the bet of 30.
			Host.Tap("@BlackJack/Chips/Chip25");
			Host.Tap("@BlackJack/Chips/Chip5");
			Assert.Equal((true, "Deal", true, false, false), (Button("Deal").enabled, Text("@BlackJack/UI/Deal/Text"), Shown("@BlackJack/UI/Clear"), Shown("@BlackJack/UI/Stand"), Shown("@BlackJack/UI/PlaceBetTip")));
			Host.Tap("@BlackJack/UI/Deal");
			// The deal takes the 30 from the wallet and relabels Deal as Hit. The dealer's score
			// shows only the Ten, 10, while the Six stays hidden.
			Assert.Equal((start - 30, "20", "10", "Hit", "CREDITS: " + (start - 30)), (Balance(), Text("@BlackJack/Player/Hand/Score"), Text("@BlackJack/Dealer/Score"), Text("@BlackJack/UI/Deal/Text"), Text("@BlackJack/UI/Credits")));
			// Split stays off and its label is greyed because the King and the Queen are different
			// ranks.
			Assert.Equal((true, false, Color.grey), (Button("Stand").enabled, Button("Split").enabled, Button("Split").GetComponentInChildren<Text>().color));
			Host.Tap("@BlackJack/UI/Stand");
			// The dealer reveals 16 and draws the Two to 18. Player 20 wins twice the bet, 60, so
			// the net change is +30.
			Assert.Equal(("18", "Winnings: 60", start + 30), (Text("@BlackJack/Dealer/Score"), Text("@BlackJack/UI/GameOverText"), Balance()));
			Assert.False(Shown("@BlackJack/Player/Hand/Outcome"));

			// swept, and ready for the same bet again
			Until(() => player.standardHand.tableCards.Count == 0);
			// currentBet keeps 30 after the sweep, so Deal is enabled again without any new chip
			// taps.
			Assert.Equal((30, "Deal", true, ""), (player.currentBet, Text("@BlackJack/UI/Deal/Text"), Button("Deal").enabled, Text("@BlackJack/Dealer/Score")));

			// a bust ends the round, and the dealer draws nothing to 16
			Shoe(Ten, Ten, Six, Six, King);
			Host.Tap("@BlackJack/UI/Deal");
			// 16 is outside the nine-to-fifteen range that double down allows.
			Assert.False(Button("DoubleDown").enabled);
			// The button now reads Hit, so this tap draws the King and busts at 26. The 30 staked
			// is lost, which brings the balance back to start.
			Host.Tap("@BlackJack/UI/Deal");
			Assert.Equal(("16", "Bust", start), (Text("@BlackJack/Dealer/Score"), Text("@BlackJack/Player/Hand/Outcome"), Balance()));
		}

		[Fact]
		public void ABetTheWalletCannotCoverIsNotDealt()
		{
			Player player = Table();
			int balance = Balance();
			// Taps 100 chips one time more than the balance covers: with a balance of 1000, that
			// is 11 taps and a bet of 1100.
			for (int i = 0; i <= balance / 100; i++) Host.Tap("@BlackJack/Chips/Chip100");
			Host.Tap("@BlackJack/UI/Deal");
			Assert.Equal((0, balance, true), (player.standardHand.tableCards.Count, Balance(), Shown("@BlackJack/Bytecoins/Message")));
		}

		/// <summary>
		/// Bet 10 in every case. A blackjack pays 25 and a push returns 10. A dealer bust at 22
		/// pays 20 with no label. A dealer blackjack beats a three-card 21 but pushes with a player
		/// blackjack.
		/// </summary>
		[Theory]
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
			// The hand is stood before scoring, in the same order a round takes.
			player.StandOnCurrentHand();
			int before = Balance();
			// The dealer's total and blackjack flag are passed in directly instead of being dealt.
			player.AwardWinnings(dealer, dealerBlackjack);

			Assert.Equal(paid, Balance() - before);
			Assert.Equal(label != null, player.standardHand.outcomeText.activeSelf);
			if (label != null) Assert.Equal(label, player.standardHand.outcomeText.GetComponent<Text>().text);
			// The winnings text shows exactly when something was paid back, and that includes the
			// 10 returned on a push.
			Assert.Equal(paid > 0, Host.Find("@BlackJack/UI/GameOverText").activeSelf);
		}

		[Fact]
		public void InsuranceAndEvenMoneyOnADealerAce()
		{
			// insurance costs half the bet of 15, rounded down, and pays it twice against the dealer's blackjack
			Player player = Table();
			int before = Balance();
			// Bet(3) makes 15. The player gets Ten and Nine (19); the dealer shows the Ace and
			// holds the King, which is a blackjack.
			Shoe(Ten, Ace, Nine, King);
			Bet(3);
			Host.Tap("@BlackJack/UI/Deal");
			Assert.Equal(("Would you like insurance?", "Yes"), (Text("@BlackJack/UI/Insurance"), Text("@BlackJack/UI/Insurance/YesButton/Text")));
			// While the insurance offer is open, dealing, standing and betting are all disabled.
			Assert.Equal((false, false, false), (Button("Deal").enabled, Button("Stand").enabled, Chip().interactable));
			Host.Tap("@BlackJack/UI/Insurance/YesButton");
			// The insurance is 15 / 2 = 7 in integer division and pays 14. The net is -15 - 7 + 14
			// = -8, and the hand itself still loses.
			Assert.Equal((7, before - 15 - 7 + 14, "You Lose!"), (player.insuredBet, Balance(), Text("@BlackJack/Player/Hand/Outcome")));

			// even money on a natural pays twice the bet
			Until(() => player.standardHand.tableCards.Count == 0);
			before = Balance();
			// The bet of 15 carries over. The player's Ace and King are a natural against the
			// dealer's Ace, so even money is offered, and the dealer's second card is a Six.
			Shoe(Ace, Ace, King, Six);
			Host.Tap("@BlackJack/UI/Deal");
			Assert.Equal("Would you like even money?", Text("@BlackJack/UI/Insurance"));
			Host.Tap("@BlackJack/UI/Insurance/YesButton");
			// Even money pays 30 for the 15 staked, a net +15, and it closes the offer.
			Assert.Equal((before + 15, false), (Balance(), Shown("@BlackJack/UI/Insurance")));
		}

		[Fact]
		public void DoubleDownOnNineToFifteenDoublesTheStakeAndStands()
		{
			Player player = Table();
			int before = Balance();
			// The player gets Five and Four (9), the dealer Ten and Seven (17), and the Ten is the
			// one double-down card.
			Shoe(Five, Ten, Four, Seven, Ten);
			Bet(2);
			Host.Tap("@BlackJack/UI/Deal");
			Host.Tap("@BlackJack/UI/DoubleDown");

			// one card makes 19, and the doubled stake of 20 pays 40 against 17
			Assert.Equal((3, 19, before + 20), (player.standardHand.tableCards.Count, player.standardHand.currentScore, Balance()));
		}

		[Fact]
		public void SplitPlaysTwoHandsWithTheirOwnBets()
		{
			Player player = Table();
			int before = Balance();
			// The player gets two Eights against the dealer's Ten and Seven (17). After the split,
			// the split hand draws a Ten (18) and the standard hand a Seven (15).
			Shoe(Eight, Ten, Eight, Seven, Ten, Seven);
			Bet(2);
			Host.Tap("@BlackJack/UI/Deal");
			Host.Tap("@BlackJack/UI/Split");
			// The split adds a second bet of 10, so 20 is out of the wallet in all.
			Assert.Equal((before - 20, 18, 15), (Balance(), player.splitHand.currentScore, player.standardHand.currentScore));
			Assert.True(player.splitHand.splitArrow.activeSelf);

			// the split hand plays first, then the standard hand
			Host.Tap("@BlackJack/UI/Stand");
			Assert.Equal((true, false), (player.standardHand.splitArrow.activeSelf, player.splitHand.splitArrow.activeSelf));
			Host.Tap("@BlackJack/UI/Stand");

			// 18 wins and 15 loses against 17: only the split stack's chips are won
			Assert.Equal(before, Balance());
			Assert.Equal((false, true), (Stack("Stack").isWinningStack, Stack("SplitStack").isWinningStack));
			Assert.Equal("You Lose!", player.standardHand.outcomeText.GetComponent<Text>().text);

			// ranks must match: a king and a queen don't split
			player.ResetTable();
			player.DealCard(new CardData { rank = King });
			player.DealCard(new CardData { rank = Queen });
			Assert.False(player.SplitAvailable());
		}

		[Theory]
		[InlineData(19, "PlayerChips")]
		[InlineData(17, "Tray")]
		public void SweepTakesChipsByOutcomeThenTheCards(int score, string chipsTo)
		{
			// Ten and Nine make 19, which beats the dealer's 18, while Ten and Seven make 17,
			// which loses; the chips go to PlayerChips on the win and to the Tray on the loss.
			Player player = Dealt(10, Ten, score == 19 ? Nine : Seven);
			player.StandOnCurrentHand();
			player.AwardWinnings(18, false);
			GameObject chip = Stack("Stack").transform.GetChild(0).gameObject;
			GameObject card = player.standardHand.tableCards[0];
			Vector3 cardAt = card.transform.position;
			// Vector3.zero serves as the "not swept yet" mark until the done hook records the
			// card's position.
			Vector3 cardSwept = Vector3.zero;
			TableResetManager.done = () => cardSwept = card.transform.position;

			TableResetManager.Cleanup();
			Until(() => !chip.activeSelf);
			Assert.True(Vector3.Distance(Host.Find("@BlackJack/TableReset/" + chipsTo).transform.position, chip.transform.position) <= .05f);
			// The cards haven't moved yet when the chips arrive, which shows chips are swept
			// before cards.
			Assert.Equal(cardAt, card.transform.position);
			Until(() => cardSwept != Vector3.zero);
			Assert.True(Vector3.Distance(Host.Find("@BlackJack/TableReset/Discard").transform.position, cardSwept) <= .05f);
			// Both the chip and the card are active again once the sweep has finished.
			Assert.True(chip.activeSelf && card.activeSelf);
		}

		[Fact]
		public void HandScoresAcesOneOrElevenAndFaceCardsTen()
		{
			// The Hand is built in code with a TableResetManager beside it, and one frame lets
			// them start before any card is dealt.
			new GameObject("TableReset").AddComponent<TableResetManager>();
			Hand hand = new GameObject("Hand").AddComponent<Hand>();
			hand.scoreText = new GameObject("Score").AddComponent<Text>();
			Host.Frame();
			foreach (var rank in new[] { Ace, Nine, Five }) hand.DealCard(new CardData { rank = rank });
			hand.UpdateScoreView();

			// Counting the Ace as 11 would give 11 + 9 + 5 = 25, a bust, so it counts as 1, making
			// 15.
			Assert.Equal((15, false, "15"), (hand.currentScore, hand.IsBust(), hand.scoreText.text));
		}

		/// <summary>
		/// Opens the BlackJack app with 1000 Bytecoins in the wallet.
		/// </summary>
		Player Table()
		{
			Unlock();
			Open("blackjack");
			// The app loads over several frames, so this waits for its Game object to appear.
			Until(() => Host.Find("@BlackJack/Game") != null);
			WalletApp.instance.ReceiveByteCoins(1000, "test", "chips", false);
			return Host.Find("@BlackJack/Player").GetComponent<Player>();
		}

		/// <summary>
		/// Taps the 5 chip that many times.
		/// </summary>
		static void Bet(int chips)
		{
			// Each tap adds a 5 chip, so Bet(3) stakes 15.
			for (int i = 0; i < chips; i++) Host.Tap("@BlackJack/Chips/Chip5");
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

		static Button Button(string name)
		{
			return Host.Find("@BlackJack/UI/" + name).GetComponent<Button>();
		}
	}
}
