using UnityEngine;

/// <summary>
/// Shows the player's bets as chip stacks: split stacks hold the split bet, the others the bet.
/// </summary>
public class ChipManager : MonoBehaviour
{
    public Player player;
    public ChipStack[] stacks;
    public int[] chipValues = { 1000, 500, 100, 50, 10, 5, 1 };

    public void UpdateStacks()
    {
        foreach (var stack in stacks)
        {
            stack.SetChips(stack.isSplitBetStack ? player.splitBet : player.currentBet, chipValues);
        }
    }
}
