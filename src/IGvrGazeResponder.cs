/// <summary>
/// Contract for objects that respond when gaze enters, exits or triggers them.
/// </summary>
public interface IGvrGazeResponder
{
    void OnGazeEnter();
    void OnGazeExit();
    void OnGazeTrigger();
}
