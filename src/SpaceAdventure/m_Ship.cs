/*
 * Loads a ship by handle from Database/Ship.txt: rows are scanned until the first tab-separated
 * column matches, then the columns give name, speed and price, parsed with the invariant culture
 * so a speed such as 1.5 reads the same under any locale.
 */
using System.Globalization;
using System.IO;

namespace SpaceAdventure
{
    /// <summary>
    /// A ship of the space simulator, and how fast it flies.
    /// </summary>
    public class m_Ship
    {
        public string name;
        public float speed;
        public int price;

        public m_Ship(string handle)
        {
            StreamReader reader = new StreamReader("Database/Ship.txt");
            string[] line = reader.ReadLine().Split('\t');
            while (line[0] != handle)
            {
                line = reader.ReadLine().Split('\t');
            }
            reader.Close();

            name = line[0];
            speed = float.Parse(line[1], CultureInfo.InvariantCulture);
            price = int.Parse(line[2], CultureInfo.InvariantCulture);
        }
    }
}
