/*
 * Timing modes, numbered 0 to 2, from inexact to exact-while-idle.
 */
namespace Assets.SimpleAndroidNotifications.Enums
{
    public enum NotificationExecuteMode
    {
        Inexact = 0,
        Exact = 1,
        ExactAndAllowWhileIdle = 2,
    }
}
