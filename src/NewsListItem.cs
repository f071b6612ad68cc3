/*
 * Shows one news story either as the large featured card or as a compact list row. AttachNews
 * stores the data and the flag, and then UpdateUI switches on the matching roots.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewsListItem : MonoBehaviour {

	public Text txtFeaturedTitle;
	public Text txtFeaturedStory;
	public Text txtListTitle;
	public Text txtListStory;

	public GameObject rootFeatured;
	public GameObject rootListed;
	public GameObject rootDivider;
	public RawImage streamRenderer;

	private NEWS_ITEM_DATA _data;
	private bool _isFeatured;

	private void UpdateUI()
	{
		rootListed.SetActive(!_isFeatured);
		rootFeatured.SetActive(_isFeatured);
		rootDivider.SetActive(_isFeatured);

		// featured story
		txtFeaturedStory.text = _data.s;
		// Both text sets are filled, so only the root toggles decide which one is seen.
		txtFeaturedTitle.text = _data.t.ToUpper();

		// list story
		txtListStory.text = _data.s;
		txtListTitle.text = _data.t.ToUpper();

		// Featured items are 1000 units tall and listed ones are 380.
		GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _isFeatured?1000:380);
	}

	public void AttachNews(NEWS_ITEM_DATA data, bool isFeatured = false)
	{
		_data = data;
		_isFeatured = isFeatured;
		UpdateUI();
	}
}
