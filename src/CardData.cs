/// <summary>
/// A playing card's rank. Aces score 1 here; Hand counts one ace as 11 where that fits.
/// </summary>
[System.Serializable]
public class CardData
{
    public enum Rank
    {
        Ace = 1, Two, Three, Four, Five, Six, Seven, Eight, Nine, Ten, Jack, Queen, King
    }

    public Rank rank;

    public int GetValue()
    {
        // Face cards count 10.
        return (int)rank > 10 ? 10 : (int)rank;
    }
}
