/*
 * Holds one achievement's definition and progress, loaded by handle from the tab-separated
 * Database/Achievement.txt. A freshly loaded achievement starts locked with its progress counter
 * at zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ArcLancer;
using System.IO;
using TEA;

namespace StarCrossII
{
    public class Achievement
    {
        public string handle;
        public string description;
        public Texture2D tex;
        public string texPath;
        public Texture2D mysteryTex;
        public string mysteryTexPath;
        public int variable;
        public int variableGoal;
        public bool isUnlocked;
        public int score;

        public Achievement()
        {

        }

        public Achievement(string filename)
        {
            StreamReader reader = new StreamReader("Database/Achievement.txt");
            string[] splitLine = reader.ReadLine().Split('\t');
            // This loop scans rows until the first column matches. The handle must exist, because
            // at end of file ReadLine returns null and Split throws.
            while (splitLine[0] != filename)
            {
                splitLine = reader.ReadLine().Split('\t');
            }
            handle = splitLine[0];
            description = splitLine[1];
            // The columns in order are handle, description, goal, score, texture path and mystery
            // texture path. int.Parse uses the current culture here.
            variableGoal = int.Parse(splitLine[2]);
            score = int.Parse(splitLine[3]);
            texPath = splitLine[4];
            mysteryTexPath = splitLine[5];
            isUnlocked = false;
            variable = 0;
            reader.Close();
        }
    }
}
