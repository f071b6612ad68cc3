using UnityEngine;

/// <summary>
/// The table's game object, referenced by UIStates.
/// </summary>
public class BlackjackGame : MonoBehaviour
{
}
