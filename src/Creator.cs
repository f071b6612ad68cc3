/*
 * Keeps the first Creator as the static Instance and destroys any later one in Awake. Static
 * helpers spawn a prefab, or a new sprite object, at a world position, optionally parented and
 * with sorting and material applied.
 */
using UnityEngine;

public class Creator : MonoBehaviour
{
	public static Creator Instance;

	void Awake()
	{
		if (Instance)
		{
			Destroy(gameObject);
			return;
		}
		else
		{
			Instance = this;
		}
	}

	internal static GameObject InstantiatePrefabAtPosition(GameObject prefab, Transform parent, Vector3 position, float destroyTime)
	{
		if (!prefab) return null;
		GameObject obj = GameObject.Instantiate(prefab, position, Quaternion.identity);
		if (parent)
		{
			// Setting parent keeps world scale, so copying lossyScale first leaves the object at
			// the parent's world scale, with local scale near one.
			obj.transform.localScale = parent.lossyScale;
			obj.transform.parent = parent;
		}
		// A destroyTime of zero or less keeps the object; 2 removes it after two seconds.
		if (destroyTime > 0)
		{
			Destroy(obj, destroyTime);
		}
		return obj;
	}

	internal static SpriteRenderer CreateSpriteAtPosition(Transform parent, Sprite sprite, Vector3 position, int sortingLayerID, int sortingOrder)
	{
		GameObject go = new GameObject();
		if (parent)
		{
			go.transform.localScale = parent.lossyScale;
			go.transform.parent = parent;
		}
		go.transform.position = position;
		SpriteRenderer spriteR = go.AddComponent<SpriteRenderer>();
		spriteR.sprite = sprite;
		spriteR.sortingLayerID = sortingLayerID;
		spriteR.sortingOrder = sortingOrder;
		return spriteR;
	}

	internal static SpriteRenderer CreateSpriteAtPosition(Transform parent, Sprite sprite, Material material, Vector3 position, int sortingLayerID, int sortingOrder)
	{
		SpriteRenderer spriteR = CreateSpriteAtPosition(parent, sprite, position, sortingLayerID, sortingOrder);
		if (spriteR && material)
		{
			spriteR.material = material;
		}
		return spriteR;
	}	
}
