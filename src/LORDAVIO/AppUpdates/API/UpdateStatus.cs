/*
 * Result of an app update check; UpdateRequired makes OrionCloud.Sync refuse to sync.
 */
namespace LORDAVIO.AppUpdates.API
{
    public enum UpdateStatus
    {
        Unknown,
        LatestVersion,
        UpdateAvailable,
        UpdateRequired
    }
}
