/// <summary>
/// Implemented by objects that must refresh themselves when notified of a theme change.
/// </summary>
public interface IThemeBehaviour
{
    void NotifyThemeChanged();
}
