/*
 * Tests the cxAssetBundles remote and local loading API against a LocalServer that serves a small
 * bundle and its manifest. The constructor registers both files on the server and points the build
 * profile's bundle server address at it, so every remote call in a test reaches that server. Load,
 * LoadError and InfoError turn the callback API into plain return values: each starts a call, runs
 * frames with Until until the expected callback has set a value, and fails the test if the other
 * callback fires. The server's request count tells a cache hit from a download.
 */
using System;
using System.IO;
using LordaRel;
using LORDAVIO.AssetBundles;
using LORDAVIO.AssetBundles.API;
using UnityEngine;
using Xunit;

namespace Orion.Tests
{
	/// <summary>
	/// Bundles from the build profile's bundle server (127.0.0.1), their manifests, the
	/// versioned cache, and local bundles.
	/// </summary>
	public class AssetBundlesTests : ApiTest
	{
		// the CRC-32 of the bundle's bytes "123456789"
		const uint Crc = 3421780262;
		/// <summary>
		/// Manifest text in the form LoadRemoteBundleInfo reads; its CRC line equals Crc, so the
		/// test can compare the parsed info.crc with that constant.
		/// </summary>
		const string Manifest = "ManifestFileVersion: 0\nCRC: 3421780262\nHashes:\n  AssetFileHash:\n    serializedVersion: 2\n    Hash: 5f1e\n";

		public AssetBundlesTests()
		{
			Server().Serve("/bundles/cube", "123456789");
			Server().Serve("/bundles/cube.manifest", Manifest);
			// The bundle server address ends in "bundles/", so the bundle name "cube" resolves to
			// the served path "/bundles/cube", which is the url the info check expects.
			CxApi.Settings.BuildProfile.assetBundleServerURL = Server().url + "bundles/";
		}

		[Fact]
		public void RemoteBundleLoadsByItsManifestAndIsCachedWithTheVersion()
		{
			RemoteBundleInfo info = null;
			cxAssetBundles.LoadRemoteBundleInfo("cube", i => info = i);
			Until(() => info != null);
			Assert.Equal((Crc, Server().url + "bundles/cube"), (info.crc, info.url));

			// The first load by URL and CRC downloads the bundle and should leave it in the
			// versioned cache.
			Assert.Equal("cube", Load(info.url, info.crc).name);
			Assert.True(cxAssetBundles.IsBundleCached("cube"));
			// Loading by name with the same CRC must come from the cache: an unchanged request
			// count shows that no download took place.
			int requests = Server().requests;
			Load("cube", Crc);
			Assert.Equal(requests, Server().requests);

			cxAssetBundles.ClearCache();
			Assert.False(cxAssetBundles.IsBundleCached("cube"));
		}

		[Theory]
		[InlineData(0)]
		[InlineData(-1)]
		public void WithoutACacheVersionEveryLoadDownloads(int version)
		{
			// A cacheWithVersion of 0 or below turns caching off, so both loads reach the server
			// (2 requests) and nothing is left cached.
			CxApi.Settings.BuildProfile.cacheWithVersion = version;
			Load("cube", 0);
			Load("cube", 0);
			Assert.Equal(2, Server().requests);
			Assert.False(cxAssetBundles.IsBundleCached("cube"));
		}

		[Fact]
		public void FailedLoadsReportTheirError()
		{
			// A name the server has no file for is expected to come back as the loader's generic
			// message, not as an HTTP status.
			const string unloadable = "Error loading bundle, probably another bundle with same files is already loaded.";
			Assert.Equal(unloadable, LoadError("sphere", 0));
			string gone;
			// The using block disposes the server straight away, so its url points at a closed
			// port and the load fails with a connection error.
			using (LocalServer closed = new LocalServer()) gone = closed.url;
			Assert.Equal("Connection refused", LoadError(gone + "cube", 0));

			// For info, the manifest request's HTTP status is passed through unchanged.
			Assert.Equal("404 Not Found", InfoError("sphere"));
			// Serving the manifest again replaces its content, here with one that has no CRC line,
			// so parsing fails.
			Server().Serve("/bundles/cube.manifest", "ManifestFileVersion: 0\n");
			Assert.Equal("Failed to parse CRC", InfoError("cube"));
		}

		[Fact]
		public void LocalBundleLoadsFromStreamingAssets()
		{
			// The random suffix keeps the file from clashing with one left by another run.
			string name = "cube-" + Guid.NewGuid().ToString("N");
			Directory.CreateDirectory(Application.streamingAssetsPath);
			File.WriteAllText(Path.Combine(Application.streamingAssetsPath, name), "123456789");
			try
			{
				AssetBundle bundle = null;
				// No error callback is given because this load must succeed; the returned Progress
				// should report done once the bundle arrives.
				Progress progress = cxAssetBundles.LoadLocalBundle(name, b => bundle = b, null);
				Until(() => bundle != null);
				Assert.Equal((name, true), (bundle.name, progress.isDone));

				string error = null;
				cxAssetBundles.LoadLocalBundle("missing", null, e => error = e);
				Until(() => error != null);
				Assert.Equal("Failed to load local asset bundle", error);
			}
			finally
			{
				// Runs even when an assertion fails, so no bundle file is left in streaming
				// assets.
				File.Delete(Path.Combine(Application.streamingAssetsPath, name));
			}
		}

		static AssetBundle Load(string url, uint crc)
		{
			AssetBundle bundle = null;
			// Passing the loader's message to Assert.Fail shows why an unexpected failure
			// happened.
			cxAssetBundles.LoadRemoteBundle(url, crc, b => bundle = b, e => Assert.Fail(e));
			Until(() => bundle != null);
			return bundle;
		}

		static string LoadError(string url, uint crc)
		{
			string error = null;
			cxAssetBundles.LoadRemoteBundle(url, crc, b => Assert.Fail("loaded"), e => error = e);
			Until(() => error != null);
			return error;
		}

		static string InfoError(string url)
		{
			string error = null;
			// The argument is passed on as a bundle name, and a successful read fails the test.
			cxAssetBundles.LoadRemoteBundleInfo(url, i => Assert.Fail("read"), e => error = e);
			Until(() => error != null);
			return error;
		}
	}
}
