/*
 * Holds one launcher icon's image, title and badge, and on click passes this icon's GameObject to
 * the scene's LauncherApp.
 */
using UnityEngine;
using UnityEngine.UI;

public class AppIcon : MonoBehaviour
{

	public Image imgIcon;
	public Text txtAppTitle;

	public RectTransform badge;
	public Text txtBadge;

	[HideInInspector]
	public string appId;

	public void ClickIcon()
	{
		LauncherApp launcher = GameObject.FindObjectOfType<LauncherApp>();
		launcher.ClickIcon(this.gameObject);
	}
}
