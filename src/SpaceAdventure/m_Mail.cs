/*
 * Reads Database/Mail.txt up to the row whose first tab-separated column is the handle and keeps
 * that row's first two columns, so subject equals the handle; an absent handle throws at the end
 * of the file.
 */
using System.IO;

namespace SpaceAdventure
{
    /// <summary>
    /// A mail that the space simulator's pilots receive.
    /// </summary>
    public class m_Mail
    {
        public string subject;
        public string text;

        public m_Mail(string handle)
        {
            StreamReader reader = new StreamReader("Database/Mail.txt");
            string[] line = reader.ReadLine().Split('\t');
            while (line[0] != handle)
            {
                line = reader.ReadLine().Split('\t');
            }
            reader.Close();

            subject = line[0];
            text = line[1];
        }
    }
}
