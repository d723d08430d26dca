/*
 * Four update states; Unknown comes first, so it is the default value 0.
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
