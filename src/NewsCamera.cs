/*
 * Renders this camera into the news texture, but only when a NewsApp exists at start.
 */
using UnityEngine;

public class NewsCamera : MonoBehaviour {

	public RenderTexture newsRenderer;

	void Start () {
		if(FindObjectOfType<NewsApp>()) {
			GetComponent<Camera>().targetTexture = newsRenderer;
		}
	}
}
