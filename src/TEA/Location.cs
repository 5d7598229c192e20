/*
 * Builds a world-map place from its row in Database/Location.txt, whose columns are separated by
 * tabs.
 */
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;

namespace TEA
{
    /// <summary>
    /// A place on the world map, and where travelling there puts the party.
    /// </summary>
    public class Location
    {
        public string world_name;
        public int worldID;
        public Vector2 world_pos;
        public string start_map;
        public Vector3 start_pos;
        public string start_music;

        public Location(string handle)
        {
            StreamReader reader = new StreamReader("Database/Location.txt");
            string[] line = reader.ReadLine().Split('\t');
            // Rows are read in order until the first column equals the handle; the first row read
            // is compared too.
            while (line[0] != handle)
            {
                line = reader.ReadLine().Split('\t');
            }
            reader.Close();

            this.world_name = line[0];
            // Columns are 0 name, 1 world number, 2-3 map position, 4 starting map, 5-7 starting
            // position and 8 music. Numbers are parsed with the invariant culture, so a dot is the
            // decimal mark whatever the system locale.
            this.worldID = int.Parse(line[1], CultureInfo.InvariantCulture);
            this.world_pos = new Vector2(
                float.Parse(line[2], CultureInfo.InvariantCulture),
                float.Parse(line[3], CultureInfo.InvariantCulture));
            this.start_map = line[4];
            this.start_pos = new Vector3(
                float.Parse(line[5], CultureInfo.InvariantCulture),
                float.Parse(line[6], CultureInfo.InvariantCulture),
                float.Parse(line[7], CultureInfo.InvariantCulture));
            this.start_music = line[8];
        }
    }
}
