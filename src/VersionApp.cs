/// <summary>
/// The app's version, sent with the session start.
/// </summary>
public class VersionApp
{
    public static readonly VersionApp Instance = new VersionApp();

    public int major = 1;
    public int minor = 0;
    public int build = 0;

    public override string ToString()
    {
        return major + "." + minor + "." + build;
    }
}

/// <summary>
/// Version of the downloaded asset bundles; 0 while none has been downloaded.
/// </summary>
public class VersionAssetBundle
{
    public static readonly VersionAssetBundle Instance = new VersionAssetBundle();

    public int version = 0;

    public override string ToString()
    {
        return version.ToString();
    }
}
