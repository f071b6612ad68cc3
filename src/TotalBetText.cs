/*
 * Mirrors player.currentBet into this object's Text every frame, leaving it blank while the value
 * is zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class TotalBetText : MonoBehaviour
{
    public Player player;

    void Update()
    {
        if (player.currentBet == 0)
        {
            GetComponent<Text>().text = "";
            return;
        }
        GetComponent<Text>().text = player.currentBet.ToString();
    }
}
