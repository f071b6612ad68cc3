/*
 * Tests small game helpers, each in a world built in code: the Creator singleton and its placement
 * methods, Vector2.Rotate, InfluenceUtil commitments kept on PlayerData, the news camera's render
 * target and the table zoom camera. Creator's methods are not public, so Place calls them by
 * reflection, picking the first static method with that name and argument count. Round cuts floats
 * to one decimal so rounding noise doesn't fail comparisons.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Orion.Tests
{
	/// <summary>
	/// The small helpers.
	/// </summary>
	public class HelpersTests : PhoneTest
	{
		[Fact]
		public void CreatorIsASingletonThatPlacesPrefabsAndSprites()
		{
			Creator first = new GameObject("Creator").AddComponent<Creator>();
			Creator copy = new GameObject("Copy").AddComponent<Creator>();
			Host.Frame();
			Assert.Same(first, Creator.Instance);
			// A destroyed Unity object compares as false, so the second Creator has been removed
			// after one frame.
			Assert.False(copy);

			Transform parent = new GameObject("Parent").transform;
			parent.localScale = new Vector3(2, 2, 2);
			Vector3 at = new Vector3(1, 2, 3);
			// The arguments are the prefab, the parent, the world position and the lifetime. The
			// coin keeps the parent's scale of 2 and is gone once the 0.5 s lifetime has passed.
			GameObject coin = (GameObject)Place("InstantiatePrefabAtPosition", new GameObject("Coin"), parent, at, 0.5f);
			Assert.Equal((at, parent.lossyScale, parent), (coin.transform.position, coin.transform.lossyScale, coin.transform.parent));
			Host.Wait(0.6f);
			Assert.False(coin);
			// A null prefab gives no object.
			Assert.Null(Place("InstantiatePrefabAtPosition", null, parent, at, 0f));

			Sprite sprite = new Sprite();
			Material material = new Material();
			// The last two arguments become the sorting layer (3) and the sorting order (7).
			SpriteRenderer sr = (SpriteRenderer)Place("CreateSpriteAtPosition", parent, sprite, material, at, 3, 7);
			Assert.Equal((at, parent, sprite, material, 3, 7), (sr.transform.position, sr.transform.parent, sr.sprite, sr.material, sr.sortingLayerID, sr.sortingOrder));
		}

		[Fact]
		public void Vector2RotatesCounterClockwise()
		{
			// Turning (1,0) by 90 gives (0,1), and turning (0,2) by -90 gives (2,0).
			Vector2 up = new Vector2(1, 0).Rotate(90);
			Vector2 right = new Vector2(0, 2).Rotate(-90);
			Assert.Equal((0f, 1f, 2f, 0f), (Round(up.x), Round(up.y), Round(right.x), Round(right.y)));
		}

		[Fact]
		public void CommitmentsAddUpOnThePlayersData()
		{
			// With no PlayerData in the scene, the adjustment is lost and the commitment reads 0.
			InfluenceUtil.AdjustCommitment("mia", 1f);
			Assert.Equal(0f, InfluenceUtil.GetCommitment("mia"));

			new GameObject("Player").AddComponent<PlayerData>();
			InfluenceUtil.AdjustCommitment("mia", 2f);
			InfluenceUtil.AdjustCommitment("mia", 0.5f);
			// Adjustments add up, 2 + 0.5 = 2.5, and a name that was never adjusted reads 0.
			Assert.Equal((2.5f, 0f), (InfluenceUtil.GetCommitment("mia"), InfluenceUtil.GetCommitment("viktor")));
		}

		[Fact]
		public void NewsCameraRendersIntoTheNewsTextureOnlyOnThePhone()
		{
			// Started on its own, the news scene renders to the screen.
			Host.Start(StoryFlow.NewsScene);
			Assert.Null(Host.Find("NewsCamera").GetComponent<Camera>().targetTexture);

			Unlock();
			SceneManager.LoadSceneAsync(StoryFlow.NewsScene, LoadSceneMode.Additive);
			// The additive load is asynchronous and needs two frames.
			Host.Frames(2);
			GameObject cam = Host.Find("NewsCamera");
			Assert.Same(cam.GetComponent<NewsCamera>().newsRenderer, cam.GetComponent<Camera>().targetTexture);
		}

		[Fact]
		public void CameraBacksOffUntilTheTableShowsAndComesBackWhileAHandPlays()
		{
			SpriteRenderer edge = new GameObject("Edge").AddComponent<SpriteRenderer>();
			edge.transform.position = new Vector3(2, 1, 0);
			Text trigger = new GameObject("Deal").AddComponent<Text>();
			trigger.text = "Deal";
			new GameObject("Player").AddComponent<Player>();
			GameObject cam = new GameObject("Camera");
			cam.AddComponent<Camera>();
			cam.transform.position = new Vector3(0, 0, -1);
			ZoomOutUntilObjectInSight zoom = cam.AddComponent<ZoomOutUntilObjectInSight>();
			zoom.targetObject = edge;
			// Going from -1 to -3.5 takes five steps of -0.5 before the edge sprite is visible,
			// and the overlay camera follows the same z.
			zoom.direction = new Vector3(0, 0, -0.5f);
			zoom.txtTrigger = trigger;
			zoom.secondCam = new GameObject("Overlay").transform;

			Host.Frames(10);
			Assert.Equal((-3.5f, true, -3.5f), (cam.transform.position.z, edge.isVisible, zoom.secondCam.position.z));
			// Hit on the trigger text means a hand is in play, and within a second both cameras
			// return to z -1.
			trigger.text = "Hit";
			Host.Wait(1);
			Assert.Equal((-1f, -1f), (Round(cam.transform.position.z), Round(zoom.secondCam.position.z)));
		}

		static float Round(float v)
		{
			return (float)System.Math.Round(v, 1);
		}

		/// <summary>
		/// Creator's placement methods are internal to the game's assembly.
		/// </summary>
		static object Place(string method, params object[] args)
		{
			return typeof(Creator).GetMethods(BindingFlags.NonPublic | BindingFlags.Static).First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(null, args);
		}
	}
}
