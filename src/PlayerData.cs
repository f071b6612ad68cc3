using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's commitments by name. An unknown commitment reads 0.
/// </summary>
public class PlayerData : MonoBehaviour {

	private Dictionary<string, float> _commitments = new Dictionary<string, float>();

	public void AdjustCommitment(string commitment, float value)
	{
		_commitments[commitment] = GetCommitment(commitment) + value;
	}

	public float GetCommitment(string commitment)
	{
		float value;
		_commitments.TryGetValue(commitment, out value);
		return value;
	}
}
