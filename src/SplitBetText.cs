/*
 * Mirrors player.splitBet into this object's Text every frame, leaving it blank while the value is
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class SplitBetText : MonoBehaviour
{
    public Player player;

    void Update()
    {
        if (player.splitBet == 0)
        {
            GetComponent<Text>().text = "";
            return;
        }
        GetComponent<Text>().text = player.splitBet.ToString();
    }
}
