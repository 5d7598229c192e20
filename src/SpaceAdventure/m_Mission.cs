using System.Globalization;
using System.IO;

namespace SpaceAdventure
{
    /// <summary>
    /// A mission of the space simulator: the distance to fly, and whether it has been cleared.
    /// </summary>
    public class m_Mission
    {
        public string name;
        public int length;
        public int reward;
        public bool isVr;

        public m_Mission(string handle)
        {
            StreamReader reader = new StreamReader("Database/Mission.txt");
            string[] line = reader.ReadLine().Split('\t');
            while (line[0] != handle)
            {
                line = reader.ReadLine().Split('\t');
            }
            reader.Close();

            name = line[0];
            length = int.Parse(line[1], CultureInfo.InvariantCulture);
            reward = int.Parse(line[2], CultureInfo.InvariantCulture);
        }
    }
}
