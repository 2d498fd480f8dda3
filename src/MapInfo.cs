/*
 * Pairs a map image's location, kept as file URI text or a plain path, with the display name shown
 * for it.
 */
namespace HealthMonitor
{
    class MapInfo
    {
        private string imagePath;
        private string imageFilename;

        public MapInfo(string path, string filename)
        {
            this.ImageFilename = filename;
            this.ImagePath= path;
        }

        public string ImagePath
        {
            get => this.imagePath;
            set => this.imagePath = value;
        }

        public string ImageFilename
        {
            get => this.imageFilename;
            set => this.imageFilename = value;
        }
    }
}
