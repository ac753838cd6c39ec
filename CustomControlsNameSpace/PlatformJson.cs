namespace CustomControlsNameSpace
{
    /// <summary>
    /// The versions held by VersionJSON.versions.
    /// </summary>
    public class PlatformJson
    {
    }
}
