/*
 * Holds a header image and a database version string, set by the constructor and not changeable
 * from outside afterwards.
 */
using System.Windows.Media;

namespace GalroVex.Model
{
    internal class DatabaseInfo
    {
        public ImageSource HeaderImage { get; private set; }
        public string DatabaseVersion { get; private set; }

        public DatabaseInfo(ImageSource headerImage, string databaseVersion)
        {
            HeaderImage = headerImage;
            DatabaseVersion = databaseVersion;
        }
    }
}
