/*
 * Holds one PlatformJson value, exposed through the versions property, which reads and writes the
 * private field directly.
 */
namespace CustomControlsNameSpace
{
    public class VersionJSON
    {
        private PlatformJson versionsJson;

        public VersionJSON()
        {
        }

        public PlatformJson versions
        {
            get
            {
                return versionsJson;
            }
            set
            {
                versionsJson = value;
            }
        }


    }

}
