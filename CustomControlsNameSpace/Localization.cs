namespace CustomControlsNameSpace
{
    /// <summary>
    /// Texts shown by the controls; created by Utils and by the installer's LocalizationProvider.
    /// </summary>
    public class Localization
    {
    }
}
