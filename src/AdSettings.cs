using UnityEngine;
using LordaRel;

/// <summary>
/// Ad flags are substring matches on the remote "ad_settings" string, so any token containing the
/// word enables that ad.
/// </summary>
public static class AdSettings
{
	static OrionCloud _oc;

	public static bool SupportsStartAd()
	{
		if (!SupportsAd()) return false;
		return CxApi.Settings.GetVariable("ad_settings", string.Empty).Contains("start");
	}

	public static bool SupportsResumeAd()
	{
		if (!SupportsAd()) return false;
		return CxApi.Settings.GetVariable("ad_settings", string.Empty).Contains("resume");
	}

	// useful to not support a secondary ad, depending on the client
	public static bool SupportsExitAd()
	{
		if (!SupportsAd()) return false;
		return CxApi.Settings.GetVariable("ad_settings", string.Empty).Contains("exit");
	}

	// useful to not support a secondary ad, depending on the client
	public static bool SupportsRewardedAd()
	{
		// default is to follow ad user acquistion flag
		if ( SupportsAd())
			return CxApi.Settings.GetVariable("ad_settings", string.Empty).Contains("rewarded");
		else
			return CxApi.Settings.GetVariable("ad_settings", string.Empty).Contains("rewarded*");
	}

	/// <summary>
	/// Ads stay on when no OrionCloud exists, and go off once any amount has been spent.
	/// </summary>
	public static bool SupportsAd()
	{
		// Unity's null check is true for a destroyed object, so a destroyed OrionCloud is looked
		// up again.
		if (_oc == null)
		{
			_oc = Object.FindObjectOfType<OrionCloud>();
		}
		if (_oc)
		{
			return !(_oc.GetAmountSpent() > 0);
		}
		
		return true;
	}
}
