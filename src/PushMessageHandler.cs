/*
 * Waits up to about 30 seconds for LordaRel.CxApi to report Firebase ready, then subscribes to
 * Firebase message events. Each incoming message whose data holds an integer "bytecoins" entry
 * starts a coroutine. That coroutine waits until a scene whose name contains "orion_smartphone" is
 * active and its SmartphoneOS reports ready, then credits the amount through WalletApp as a gift
 * with any message text.
 */
using UnityEngine;
using System.Collections;
using Firebase.Messaging;
using UnityEngine.SceneManagement;

public class PushMessageHandler : MonoBehaviour
{
    IEnumerator Start()
    {
        // Counts down by frame time and gives up after about 30 s; if the flag is still false
        // then, the handler never subscribes.
        float wait = 30f;
        while(!LordaRel.CxApi.firebaseReady && wait > 0f)
        {
            wait -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        if (LordaRel.CxApi.firebaseReady)
        {
            FirebaseMessaging.MessageReceived += OnMessageReceived;
        }
    }

    void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        if (e.Message.Data.ContainsKey("bytecoins"))
        {
            // TryParse always overwrites the 100. A value like "abc" fails to parse, and the
            // message is ignored.
            int amount = 100;
            if (int.TryParse(e.Message.Data["bytecoins"], out amount))
            {
                string message = e.Message.Data.ContainsKey("message") ? e.Message.Data["message"] : string.Empty;
                StartCoroutine(ProcessingBytecoinsGift(amount, message));
            }
        }
    }

    IEnumerator ProcessingBytecoinsGift(int amount, string message)
    {
        while(SceneManager.GetActiveScene().name.ToLower().Contains("orion_smartphone") == false)
        {
            yield return new WaitForEndOfFrame();
        }
        // wait
        yield return new WaitForEndOfFrame();

        SmartphoneOS os = FindObjectOfType<SmartphoneOS>();
        while(!os.IsSystemReady())
        {
            yield return new WaitForEndOfFrame();
        }

        // wait
        yield return new WaitForEndOfFrame();

        // An empty or missing message is passed on as null instead of an empty string.
        if (string.IsNullOrEmpty(message))
        {
            WalletApp.instance.ReceiveByteCoins(
                amount, 
                "GIFT", 
                "Reward Notification", 
                true, 
                null);
        }
        else
        {
            WalletApp.instance.ReceiveByteCoins(
                amount,
                "GIFT",
                "Reward Notification",
                true,
                message);
        }
    }
}
