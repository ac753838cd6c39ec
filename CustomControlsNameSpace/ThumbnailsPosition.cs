/*
 * Four string constants name the sides top, right, bottom and left as text values.
 */
namespace CustomControlsNameSpace
{
    public class ThumbnailsPosition
    {
        public const string TOP = "TOP";
        public const string RIGHT = "RIGHT";
        public const string BOTTOM = "BOTTOM";
        public const string LEFT = "LEFT";
    }
}
