using LordaRel;
using LORDAVIO.AssetBundles;
using CX.Internal;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace LORDAVIO.AssetBundles.API
{
	/// <summary>
	/// Api for working with AssetBundles. Use cxAssetBundles.LoadRemoteBundle() to
	/// asynchronously request bundles over the network.
	/// </summary>
    public static class cxAssetBundles
    {
		/// <summary>
		/// Request a remote AssetBundle from the specified URL. Use the AssetBundle that was loaded in the
		/// callback to perform asset loads from the bundle
		/// </summary>
		/// <example>
		/// cxAssetBundles.LoadRemoteBundle(url, (bundle) => {
		///     GameObject prefab bundle.LoadAsset<GameObject>("cube") as GameObject;
		///	    Instantiate(prefab);
		/// })
		///	</example>
		/// <param name="url">URL to remote AssetBundle to load</param>
		/// <param name="ready">Callback to invoke when AssetBundle is ready to use</param>
		/// <param name="error">Callback to invoke when loading has failed</param>
		/// <returns>Progress object to track network progress</returns>
		public static Progress LoadRemoteBundle(string url, Action<AssetBundle> ready, Action<string> error = null)
        {
            // A CRC of 0 tells Unity to skip the CRC check on the downloaded bundle.
            uint crc = 0;
            return LoadRemoteBundle(url, crc, ready, error);
        }


		/// <summary>
		/// Perform downloading of the AssetBundle packages.
		/// </summary>
		/// <param name="url">URL to remote AssetBundle to load</param>
		/// <param name="crc">Bundle CRC for verification of package</param>
		/// <param name="ready">Callback to invoke when AssetBundle is ready to use</param>
		/// <param name="error">Callback to invoke when loading has failed</param>
		/// <returns>Progress object to track network progress</returns>
		public static Progress LoadRemoteBundle(string url, uint crc, Action<AssetBundle> ready, Action<string> error = null)
        {
            // Patch first so that relative names get the server prefix before the URL is used as
            // the cache key. IsBundleCached patches the same way, so both methods see the same
            // key.
            url = PatchURL(url);
            uint cacheVersion = GetCacheVersion();

            UnityWebRequest wr;
            // Only the versioned overload stores the bundle in Unity's cache, keyed by URL and
            // version. The overload without a version always downloads and does not cache.
            if (cacheVersion > 0)
                wr = UnityWebRequestAssetBundle.GetAssetBundle(url, cacheVersion, crc);
            else
                wr = UnityWebRequestAssetBundle.GetAssetBundle(url, crc);

            // These headers ask HTTP caches and proxies not to serve a stored copy, so a bundle
            // replaced at the same URL is fetched fresh. Unity's versioned cache is a separate
            // layer.
            wr.SetRequestHeader("Cache-Control", "no-cache, no-store, must-revalidate");
            wr.SetRequestHeader("Pragma", "no-cache");
            wr.SetRequestHeader("Expires", "0");

            // Both callbacks are wrapped so that a null ready or error becomes a no-op inside the
            // coroutine.
            StartCoroutine(DownloadBundleCoroutine(wr, (done) => { if (ready != null) ready(done); }, (failed) => { if (error != null) error(failed); }));
            // The progress object wraps the same request, so callers can poll it while the
            // coroutine runs.
            return new DownloadProgress(wr);
        }


		/// <summary>
		/// Check if the specified bundle has already been downloaded locally. 
		/// Compares both URL and cacheVersion.
		/// </summary>
		/// <param name="url">URL to Bundle</param>
		/// <returns>True if already cached</returns>
		public static bool IsBundleCached(string url)
        {
            url = PatchURL(url);
            // Uses the same patched URL and version as LoadRemoteBundle, so both agree on which
            // cache entry is meant.
            return Caching.IsVersionCached(url, (int)GetCacheVersion());
        }


		/// <summary>
		/// Get the Cache version from the BuildProfile, or 0 if not enableed
		/// </summary>
		/// <returns>Cache version</returns>
		static uint GetCacheVersion()
        {
            // A negative setting wraps on the cast, for example -1 becomes 4294967295. The test
            // below therefore checks the signed source value and maps it to 0, which turns
            // versioned caching off.
            uint cacheVersion = (uint)CxApi.Settings.BuildProfile.cacheWithVersion;
            if (CxApi.Settings.BuildProfile.cacheWithVersion < 0) cacheVersion = 0;
            return cacheVersion;
        }

		/// <summary>
		/// Clear the localy cached AssetBundles
		/// </summary>
		public static void ClearCache()
        {
            // Caching.ClearCache removes every cached bundle, including ones not loaded through
            // this class.
            Caching.ClearCache();
        }


		static Coroutine StartCoroutine(IEnumerator r)
        {
            // Coroutines need a MonoBehaviour to run on, so this static class borrows the shared
            // runtime behaviour.
            return InternalUtil.GetRuntimeBehaviour().StartCoroutine(r);
        }

		/// <summary>
		/// Convert URL to full URL location
		/// Adds remoteBundleServerURL if needed
		/// </summary>
		static string PatchURL(string url)
        {
            // Any URL starting with "http" is used as is, and this also covers "https". Anything
            // else is appended to assetBundleServerURL with no separator added. For example
            // "…/bundles/" + "cube" gives "…/bundles/cube".
            if(url.StartsWith("http"))
                return url;

			return CxApi.Settings.BuildProfile.assetBundleServerURL + url;
        }

		/// <summary>
		/// Request a remote AssetBundle. The callback will be issued when the bundle is ready to use. 
		/// The bundle.manifest will be appended to the URL and downloaded.
		/// </summary>
		/// <param name="bundleURL">URL</param>
		/// <param name="ready">Ready callback, includes the remoteBundleInfo</param>
		/// <param name="error">On error callback</param>
		public static void LoadRemoteBundleInfo(string bundleURL, Action<RemoteBundleInfo> ready, Action<string> error = null)
        {
            bundleURL = PatchURL(bundleURL);
            // ".manifest" is appended after patching, so relative bundle names also resolve
            // against the server.
            StartCoroutine(DownloadManifestCoroutine(bundleURL + ".manifest", (done) => { if (ready != null) ready(done); }, (failed) => { if (error != null) error(failed); }));
        }


		/// <summary>
		/// IEM to download a unity asset manifest
		/// </summary>
		static IEnumerator DownloadManifestCoroutine(string manifestURL, Action<RemoteBundleInfo> ready, Action<string> error = null)
        {
            using (WWW www = new WWW(manifestURL))
            {
                yield return www;
                if (!string.IsNullOrEmpty(www.error))
                {
                    // error is never null here because LoadRemoteBundleInfo always passes a
                    // wrapper.
                    error(www.error);
                    yield break;
                }

                var crc = ParseCRC(www.text);
                var version = ParseVersion(www.text);

                if(string.IsNullOrEmpty(crc))
                {
                    error("Failed to parse CRC");
                }
                else
                {
                    RemoteBundleInfo info = new RemoteBundleInfo();
                    info.crc = uint.Parse(crc);
                    // Strips ".manifest" back off to give the bundle URL, for example
                    // "…/cube.manifest" becomes "…/cube". Replace removes every occurrence in the
                    // URL, not just the suffix.
                    info.url = manifestURL.Replace(".manifest", string.Empty);
                    ready(info);
                }

                yield return null;
            }

        }


		/// <summary>
		/// Locate the CRC: in the manifest and return the numeric sequence that follows
		/// </summary>
		/// <returns>CRC in string format. Use uint.Parse to convert</returns>
		static string ParseCRC(string manifest)
        {
            string crc = string.Empty;
            int start = manifest.IndexOf("CRC:");
            // Without the key the result is empty, which the caller reports as a failed parse.
            if (start == -1) return crc;
            start += "CRC:".Length;
            int end = start;
            // The scan stops at the first character that is neither a space nor a digit. For "CRC:
            // 1234\n" the result is " 1234", and uint.Parse accepts the leading space.
            for (; end < manifest.Length && (manifest[end] == ' ' || IsNumeric(manifest[end])); ++end) {}
            return manifest.Substring(start, end - start);
        }

		/// <summary>
		/// Locates the serializedVersion in the manifest and returns the numeric case that follows.
		/// </summary>
		/// <returns>The version.</returns>
		/// <param name="manifest">Manifest.</param>
		static string ParseVersion(string manifest){
			
			string version = string.Empty;
			int start = manifest.IndexOf("serializedVersion:");
			if (start == -1) return version;
			start += "serializedVersion:".Length;
			int end = start;
			// Same scan as ParseCRC: only spaces and ASCII digits after the key are kept.
			for (; end < manifest.Length && (manifest[end] == ' ' || IsNumeric(manifest[end])); ++end) {}
			return manifest.Substring(start, end - start);
		}

		/// <summary>
		/// Locates the Hash: in the manifest and returns the hash that follows. 
		/// If you compare the hash for successive builds, you see that the Hash:
		/// varies from build to build. The CRC: - which is seemingly the same as
		/// hash, but converted to an integer - is the consistent between runs of
		/// the same asset
		/// </summary>
		/// <returns>The hash.</returns>
		/// <param name="manifest">Manifest.</param>
		static string ParseHash(string manifest){
			
			string hash = string.Empty;
			// The leading space keeps the search from matching inside keys whose names end in
			// "Hash:". IndexOf returns the first match in the manifest.
			int start = manifest.IndexOf(" Hash:");
			if( start == -1 ) return hash;
			start += " Hash:".Length;
			int end = start;
			for( ; end < manifest.Length && (manifest[end]==' ' || manifest [end] != '\n'); ++end) {}
			return manifest.Substring (start, end - start);
		}

		/// <summary>
		/// Check if given character is numeric
		/// </summary>
		static bool IsNumeric(char c)
        {
            // Accepts ASCII 0-9 only, unlike char.IsDigit, which also accepts other Unicode
            // digits.
            if (c == '0') return true;
            if (c == '1') return true;
            if (c == '2') return true;
            if (c == '3') return true;
            if (c == '4') return true;
            if (c == '5') return true;
            if (c == '6') return true;
            if (c == '7') return true;
            if (c == '8') return true;
            if (c == '9') return true;
            return false;
        }

		/// <summary>
		/// IEM to request and load an asset bundle
		/// </summary>
		static IEnumerator DownloadBundleCoroutine(UnityWebRequest wr, Action<AssetBundle> ready, Action<string> error)
        {
            // Wait for download to complete
            yield return wr.Send();

            // Check for an error
            if (wr.isNetworkError)
            {
                // Only network-level failures are reported here. A response with an HTTP error
                // status takes the else branch and is checked through the bundle below.
                error(wr.error);
            }
            else
            {
                // Get downloaded asset bundle
                var bundle = ((DownloadHandlerAssetBundle)wr.downloadHandler).assetBundle;
                if (bundle == null)
                {
                    // A null bundle is reported through error, and ready is not called.
                    error("Error loading bundle, probably another bundle with same files is already loaded.");
                    yield break;
                }

                ready(bundle);
            }
        }

		/// <summary>
		/// Load a local bundle relative to Application.streamingAssetsPath, 
		/// e.g. Assets/StreamingAssets/<name>/...
		/// </summary>
		/// <param name="name">Relative path to bundle</param>
		/// <param name="ready">Loaded callback</param>
		/// <param name="error">Error loading callback</param>
		/// <returns></returns>
		public static Progress LoadLocalBundle(string name, Action<AssetBundle> ready, Action<string> error)
        {
            // name is joined to streamingAssetsPath with "/", so it must be relative and must not
            // start with a separator.
            var request = AssetBundle.LoadFromFileAsync(Application.streamingAssetsPath + "/" + name);
            // ready is passed unwrapped because the coroutine checks it for null itself.
            StartCoroutine(LoadLocalBundleCoroutine(request, name, ready, (fail) => { if (error != null) error(fail); }));
            return new LoadFileProgress(request);
        }


		/// <summary>
		/// IEM for loading local bundle
		/// </summary>
		static IEnumerator LoadLocalBundleCoroutine(AssetBundleCreateRequest r, string bundleName, Action<AssetBundle> ready, Action<string> error)
        {
            yield return r;

            // A null bundle after the request completes means the file could not be loaded as a
            // bundle.
            if (r.assetBundle == null)
            {
                if (error != null) error("Failed to load local asset bundle");
                yield break;
            }

            if (ready != null)
                ready(r.assetBundle);
        }


		/// <summary>
		/// Translate Unity platform to platform string
		/// </summary>
		static string CurrentPlatformString()
        {
            // The editor and the player on the same OS map to the same string. Every other
            // platform gives "unknown".
            switch(Application.platform)
            {
                case RuntimePlatform.OSXEditor: return "macOS";
                case RuntimePlatform.OSXPlayer: return "macOS";
                case RuntimePlatform.Android: return "Android";
                case RuntimePlatform.IPhonePlayer: return "iOS";
                case RuntimePlatform.WindowsEditor: return "StandaloneWindows";
                case RuntimePlatform.WindowsPlayer: return "StandaloneWindows";
            }
            return "unknown";
        }


    }
}
