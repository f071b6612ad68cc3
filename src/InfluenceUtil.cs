/*
 * Static helpers that find the scene's PlayerData and forward commitment changes and reads to it;
 * without it, changes are dropped and reads return 0.
 */
using UnityEngine;

public static class InfluenceUtil {

	public static void AdjustCommitment(string commitment, float value)
	{
		PlayerData playerData = GameObject.FindObjectOfType<PlayerData>();
        if (playerData) {
		  playerData.AdjustCommitment(commitment, value);
        }
	}

	public static float GetCommitment(string commitment)
	{
		PlayerData playerData = GameObject.FindObjectOfType<PlayerData>();
		if (playerData) {
			return playerData.GetCommitment(commitment);
		}
		return 0.0f;
	}
}
