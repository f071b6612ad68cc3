using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The chips of one bet, stacked up from the stack's position. The split bet has its own stack.
/// </summary>
public class ChipStack : MonoBehaviour
{
    public bool isSplitBetStack;
    public float chipHeight = 0.05f;

    [HideInInspector]
    public bool isWinningStack;

    private List<GameObject> _chips = new List<GameObject>();

    public bool ContainsChip(GameObject chip)
    {
        return _chips.Contains(chip);
    }

    /// <summary>
    /// Replaces the chips with ones worth amount, largest values first: 1260 with values
    /// 1000, 100, 10 gives one 1000, two 100 and six 10 chips.
    /// </summary>
    public void SetChips(int amount, int[] values)
    {
        foreach (var chip in _chips)
        {
            TableResetManager.RemoveChip(chip);
            Destroy(chip);
        }
        _chips.Clear();

        foreach (int value in values)
        {
            for (; amount >= value; amount -= value)
            {
                var chip = new GameObject("Chip " + value);
                chip.transform.SetParent(transform);
                chip.transform.position = transform.position + new Vector3(0f, chipHeight * _chips.Count, 0f);
                _chips.Add(chip);
                TableResetManager.AddChip(chip);
            }
        }
    }
}
