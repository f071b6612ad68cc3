using UnityEngine;

/// <summary>
/// A dealt card on the table.
/// </summary>
public class Card : MonoBehaviour
{
    public CardData cardData;
}
