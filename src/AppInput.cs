/// <summary>
/// Input the OS passes to the front app's OnInput.
/// </summary>
public enum AppInput
{
	BACK
}
