/*
 * Gives one polling interface over two Unity requests: DownloadProgress reports a
 * UnityWebRequest's download progress and done flag, and LoadFileProgress reports an
 * AssetBundleCreateRequest's progress and done flag. Each wrapper keeps only the request it was
 * given and reads it again on every property access.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace LORDAVIO.AssetBundles
{
    /// <summary>
    /// Progress of a bundle request, for polling while it runs.
    /// </summary>
    public abstract class Progress
    {
        public abstract float progress { get; }
        public abstract bool isDone { get; }
    }

    public class DownloadProgress : Progress
    {
        UnityWebRequest _request;

        public DownloadProgress(UnityWebRequest request)
        {
            _request = request;
        }

        public override float progress { get { return _request.downloadProgress; } }
        public override bool isDone { get { return _request.isDone; } }
    }

    public class LoadFileProgress : Progress
    {
        AssetBundleCreateRequest _request;

        public LoadFileProgress(AssetBundleCreateRequest request)
        {
            _request = request;
        }

        public override float progress { get { return _request.progress; } }
        public override bool isDone { get { return _request.isDone; } }
    }
}
