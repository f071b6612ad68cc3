namespace LordaRel
{
	/// <summary>
	/// How a scene ad is prepared. Its values match cxAds' AdDisplayMode, which is cast to it.
	/// </summary>
	public enum PrepareExperienceAdMode
	{
		Current
	}
}
