using UnityEngine;

/// <summary>
/// The dealer's seat at the table, referenced by UIStates.
/// </summary>
public class Dealer : MonoBehaviour
{
}
