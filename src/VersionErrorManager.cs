/*
 * Offers an update link read from LordaRel.CxApi settings, falling back to the community link.
 * Back or Escape loads main_menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class VersionErrorManager : MonoBehaviour
{
	public GameObject buttonUpdate;
	public GameObject buttonCancel;
	private string updateLink = null;

	void Start()
	{
		this.updateLink = LordaRel.CxApi.Settings.GetVariable("link_update", string.Empty);
		if (string.IsNullOrEmpty(this.updateLink))
		{
			this.updateLink = LordaRel.CxApi.Settings.GetVariable("link_community", string.Empty);
		}

		// With neither link set, both buttons are hidden, leaving Escape as the way out.
		if (string.IsNullOrEmpty(this.updateLink))
		{
			this.buttonCancel.SetActive(false);
			this.buttonUpdate.SetActive(false);
		}
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			this.OnClickBack();
		}
	}

	public void OnClickUpdate()
	{
		Application.OpenURL(this.updateLink);
	}

	public void OnClickBack()
	{
		SceneManager.LoadScene("main_menu");
	}
}
