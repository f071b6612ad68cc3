namespace LORDAVIO.AssetBundles
{
    /// <summary>
    /// A remote bundle as its manifest describes it.
    /// </summary>
    public class RemoteBundleInfo
    {
        public uint crc;
        public string url;
    }
}
