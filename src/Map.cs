/*
 * Holds a map's image source, name and numeric ID as settable properties over private fields, with
 * no validation or null checks.
 */
namespace HealthMonitor
{
    public class Map
    {
        private string mapImageSource;
        private string mapName;
        private int mapID;
        public Map(string ImageSource, string MapName, int MapID)
        {
            // Assigning through the properties means any logic later added to the setters also
            // runs during construction.
            this.MapImageSource = ImageSource;
            this.MapName = MapName;
            this.MapID = MapID;

        }

        public string MapImageSource { get => mapImageSource; set => mapImageSource = value; }
        public string MapName { get => mapName; set => mapName = value; }
        public int MapID { get => mapID; set => mapID = value; }
    }
}
