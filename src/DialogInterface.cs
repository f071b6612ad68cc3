/// <summary>
/// Dialog button identifiers, using the same negative values as Android's DialogInterface button
/// constants.
/// </summary>
public enum DialogInterface
{
    Positive = -1,
    Negative = -2,
    Neutral = -3,
}
