// Stands in for Unity's web access (WWW, UnityWebRequest), asset bundles and their cache. Requests
// go through HttpClient or the file system (file://) and complete in the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Requests start at construction and finish on the host's frame loop. Fetch runs on a worker
	/// task, and Engine.Later hands its answer back, so isDone, results and download handlers
	/// change only between frames.
	/// </summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		Networking.WebAnswer _answer;

		public WWW(string url)
		{
			var task = Networking.WebAnswer.Fetch(url, null);
			Engine.Later(task, () => _answer = task.Result);
		}

		public bool isDone { get { return _answer != null; } }
		public override bool keepWaiting { get { return !isDone; } }
		public string error { get { return _answer == null ? null : _answer.error; } }
		public byte[] bytes { get { return _answer == null || _answer.data == null ? new byte[0] : _answer.data; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public void Dispose() { }
	}

	public class AssetBundle : Object
	{
		internal byte[] bytes;

		internal AssetBundle(byte[] bytes, string name)
		{
			this.bytes = bytes;
			this.name = name;
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			var request = new AssetBundleCreateRequest();
			Engine.Later(Task.CompletedTask, () =>
			{
				if (File.Exists(path)) request.assetBundle = new AssetBundle(File.ReadAllBytes(path), Path.GetFileName(path));
				else Debug.LogError("Unable to open archive file: " + path);
				request.isDone = true;
			});
			return request;
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	// Versioned bundle downloads are kept under persistentDataPath, keyed by URL and version.
	public static class Caching
	{
		static string Dir { get { return Path.Combine(Application.persistentDataPath, "BundleCache"); } }

		internal static string FileOf(string url, long version)
		{
			return Path.Combine(Dir, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(url))) + "_" + version);
		}

		public static bool IsVersionCached(string url, int version)
		{
			return File.Exists(FileOf(url, version));
		}

		public static bool ClearCache()
		{
			if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
			// This always reports success, whereas Unity's ClearCache returns false when a cached
			// bundle is still in use.
			return true;
		}

		internal static void Store(string url, long version, byte[] data)
		{
			Directory.CreateDirectory(Dir);
			File.WriteAllBytes(FileOf(url, version), data);
		}
	}
}

namespace UnityEngine.Networking
{
	internal sealed class WebAnswer
	{
		static HttpClient _http = new HttpClient();
		internal byte[] data;
		internal long code;
		internal string error;
		internal bool networkError;

		internal static Task<WebAnswer> Fetch(string url, List<KeyValuePair<string, string>> headers)
		{
			return Task.Run(async () =>
			{
				var a = new WebAnswer();
				try
				{
					if (url.StartsWith("file://"))
					{
						a.data = File.ReadAllBytes(new Uri(url).LocalPath);
						a.code = 200;
						return a;
					}
					var request = new HttpRequestMessage(HttpMethod.Get, url);
					if (headers != null)
						foreach (var h in headers) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
					var response = await _http.SendAsync(request);
					a.code = (long)response.StatusCode;
					a.data = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode) a.error = a.code + " " + response.ReasonPhrase;
				}
				catch (Exception e)
				{
					a.networkError = true;
					a.error = e.InnerException != null ? e.InnerException.Message : e.Message;
				}
				return a;
			});
		}
	}

	public class UnityWebRequest : IDisposable
	{
		public string url;
		public DownloadHandler downloadHandler;
		List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();

		public UnityWebRequest(string url) { this.url = url; }

		public bool isDone { get; private set; }
		public bool isNetworkError { get; private set; }
		public string error { get; private set; }
		/// <summary>
		/// Progress jumps straight from 0 to 1 on completion, whereas Unity reports fractional
		/// progress as body data arrives.
		/// </summary>
		public float downloadProgress { get { return isDone ? 1 : 0; } }

		public void SetRequestHeader(string name, string value)
		{
			_headers.Add(new KeyValuePair<string, string>(name, value));
		}

		public AsyncOperation Send()
		{
			var op = new AsyncOperation();
			var bundle = downloadHandler as DownloadHandlerAssetBundle;
			Task<WebAnswer> task;
			if (bundle != null && bundle._version > 0 && File.Exists(Caching.FileOf(url, bundle._version)))
				task = Task.FromResult(new WebAnswer { data = File.ReadAllBytes(Caching.FileOf(url, bundle._version)), code = 200 });
			else task = WebAnswer.Fetch(url, _headers);
			Engine.Later(task, () =>
			{
				WebAnswer a = task.Result;
				isNetworkError = a.networkError;
				error = a.error;
				if (downloadHandler != null) downloadHandler.Receive(a.data, a.error == null);
				isDone = true;
				op.isDone = true;
			});
			return op;
		}

		/// <summary>
		/// Dispose neither aborts the request nor releases the handler here, unlike Unity's
		/// UnityWebRequest.Dispose.
		/// </summary>
		public void Dispose() { }
	}

	public class DownloadHandler
	{
		public byte[] data { get; private set; }

		internal virtual void Receive(byte[] bytes, bool success) { data = bytes; }
	}

	public sealed class DownloadHandlerAssetBundle : DownloadHandler
	{
		string _url;
		internal uint _version, _crc;

		public DownloadHandlerAssetBundle(string url, uint crc) : this(url, 0, crc) { }

		public DownloadHandlerAssetBundle(string url, uint version, uint crc)
		{
			_url = url;
			_version = version;
			_crc = crc;
		}

		public AssetBundle assetBundle { get; private set; }

		internal override void Receive(byte[] bytes, bool success)
		{
			base.Receive(bytes, success);
			if (!success) return;
			if (_crc != 0 && Crc32(bytes) != _crc)
			{
				Debug.LogError("CRC Mismatch. Provided " + _crc + ", calculated " + Crc32(bytes) + " from data. Will not load AssetBundle '" + _url + "'");
				return;
			}
			if (_version > 0) Caching.Store(_url, _version, bytes);
			assetBundle = new AssetBundle(bytes, _url.Substring(_url.LastIndexOf('/') + 1));
		}

		static uint Crc32(byte[] data)
		{
			uint c = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				c ^= b;
				for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320 & (uint)-(int)(c & 1));
			}
			return ~c;
		}
	}

	public static class UnityWebRequestAssetBundle
	{
		public static UnityWebRequest GetAssetBundle(string uri, uint crc)
		{
			return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAssetBundle(uri, crc) };
		}

		public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
		{
			return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAssetBundle(uri, version, crc) };
		}
	}
}
