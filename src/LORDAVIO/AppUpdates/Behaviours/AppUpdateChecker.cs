/*
 * Runs the update check from a scene object and turns the outcome into UnityEvents wired in the
 * inspector. CheckForUpdates always raises OnCheck first. It then either asks cxAppUpdates for a
 * fresh result or, if the last success is within checkInterval, replays the stored status.
 * _lastCheck is static, so every instance shares one timer, while each instance uses its own
 * checkInterval.
 */
using UnityEngine;
using UnityEngine.Events;
using LORDAVIO.AppUpdates.API;
namespace LORDAVIO.AppUpdates.Behaviours
{
    /// <summary>
    /// This behaviour can be used to check for app updates. Drag & Drop
    /// into your scene and configure using events.
    /// </summary>
    public class AppUpdateChecker : MonoBehaviour
    {
        public bool checkOnStart = true;
        /// <summary>
        /// Measured in seconds of real time since startup, the same clock used for _lastCheck.
        /// </summary>
        public float checkInterval = 720f;

        [Header("Events")]
        public UnityEvent OnCheck;
        public UnityEvent OnUpToDate;
        public UnityEvent OnUpdateAvailable;
        public UnityEvent OnUpdateRequired;
        public UnityEvent OnCompleted;
        public UnityEvent OnFailed;

        /// <summary>
        /// Zero means there has been no successful check yet or the last one failed, so the next
        /// call queries again.
        /// </summary>
        static float _lastCheck = 0f;

        void Start()
        {
            if(checkOnStart)
            {
                CheckForUpdates();
            }
        }

        /// <summary>
        /// Open the app store page for this game
        /// </summary>
        public void OpenStorePage()
        {
            cxAppUpdates.OpenStorePage();
        }

        /// <summary>
        /// Check for updates
        /// </summary>
        /// <param name="ignoreInterval">True to check regardless of last check time</param>
        public void CheckForUpdates(bool ignoreInterval=false)
        {
            // OnCheck fires even when the cached result is about to be reused.
            TriggerCheck();
            if (IsIntervalExpired() || ignoreInterval)
            {
                cxAppUpdates.CheckForUpdates((status) =>
                {
                    _lastCheck = Time.realtimeSinceStartup;
                    TriggerCompleted(status);
                },
                (fail) =>
                {
                    // Clearing the timestamp lets the next call retry at once instead of waiting
                    // out the interval.
                    _lastCheck = 0f;
                    TriggerFailed(fail);
                });
            }
            else
            {
                // Replays the status stored in cxAppUpdates without a network request.
                TriggerCompleted(cxAppUpdates.latestUpdateStatus);
            }
        }


        bool IsIntervalExpired()
        {
            if (_lastCheck <= 0f) return true;
            return Time.realtimeSinceStartup > (_lastCheck + checkInterval);
        }

        void TriggerCheck()
        {
            OnCheck.Invoke();
        }

        void TriggerFailed(string err)
        {
            // OnFailed takes no argument, so err is not passed on.
            OnFailed.Invoke();
        }

        void TriggerUpToDate()
        {
            OnUpToDate.Invoke();
        }
        void TriggerUpdateAvailable()
        {
            OnUpdateAvailable.Invoke();
        }
        void TriggerUpdateRequired()
        {
            OnUpdateRequired.Invoke();
        }

        void TriggerCompleted(UpdateStatus status)
        {
            // OnCompleted fires before the status-specific event, and an Unknown status raises
            // only OnCompleted.
            OnCompleted.Invoke();

            if (status == UpdateStatus.UpdateAvailable) TriggerUpdateAvailable();
            else if (status == UpdateStatus.UpdateRequired) TriggerUpdateRequired();
            else if (status == UpdateStatus.LatestVersion) TriggerUpToDate();
        }
    }
}
