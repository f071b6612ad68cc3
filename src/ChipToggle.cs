using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The chip buttons the player bets with.
/// </summary>
public class ChipToggle : MonoBehaviour
{
    public Button[] chips;

    public void ToggleChips(bool enabled)
    {
        foreach (var chip in chips)
        {
            chip.interactable = enabled;
        }
    }
}
