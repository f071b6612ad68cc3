namespace LORDAVIO.Ads.API
{
    public enum AdState
    {
        NoAd,
        Loading,
        AdReady
    }

    public enum LayoutAdType
    {
        Corner
    }

    /// <summary>
    /// Its values match LordaRel.PrepareExperienceAdMode, to which it is cast.
    /// </summary>
    public enum AdDisplayMode
    {
        Current
    }
}
