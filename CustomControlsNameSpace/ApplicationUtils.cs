namespace CustomControlsNameSpace
{
    public static class ApplicationUtils
    {
        /// <summary>
        /// File names of the three font faces that the programs load from their own folder.
        /// </summary>
        public const string FontFileNameRegular = "OpenSans-Regular.ttf";
        public const string FontFileNameLight = "OpenSans-Light.ttf";
        public const string FontFileNameBold = "OpenSans-Bold.ttf";
    }
}
