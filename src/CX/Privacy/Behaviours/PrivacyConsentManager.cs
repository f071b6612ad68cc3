using System;
using System.Globalization;
using UnityEngine;

namespace CX.Privacy.Behaviours
{
	/// <summary>
	/// Shows the privacy consent panel to users whose device region is in the European Economic Area.
	/// </summary>
	public class PrivacyConsentManager : MonoBehaviour
	{
		static readonly string[] EEA = { "AT", "BE", "BG", "HR", "CY", "CZ", "DK", "EE", "FI", "FR", "DE", "GR", "HU", "IE", "IS", "IT", "LV", "LI", "LT", "LU", "MT", "NL", "NO", "PL", "PT", "RO", "SK", "SI", "ES", "SE" };

		public string privacyURL;
		public GameObject consentPanel;

		public void ShowUI(bool show)
		{
			consentPanel.SetActive(show);
		}

		public bool IsShowingUI()
		{
			return consentPanel.activeSelf;
		}

		public bool IsUserQualifiedForConsent()
		{
			return Array.IndexOf(EEA, RegionInfo.CurrentRegion.TwoLetterISORegionName) >= 0;
		}

		/// <summary>
		/// For the panel's privacy policy button.
		/// </summary>
		public void OpenPrivacyPolicy()
		{
			Application.OpenURL(privacyURL);
		}
	}
}
