using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace StarCrossII
{
    /// <summary>
    /// The heights of a map's floor on a square grid, which the floor model
    /// carries in its Tag: what holds the party, the NPCs and the structures up.
    /// </summary>
    public class HeightMapInfo
    {
        /// <summary>
        /// terrainScale is the world distance between neighbouring grid points.
        /// </summary>
        float terrainScale;
        float[,] heights;
        Vector3 position;

        public HeightMapInfo(float terrainScale, float[,] heights)
        {
            this.terrainScale = terrainScale;
            this.heights = heights;
        }

        /// <summary>
        /// Puts the grid's first point at a place in the world.
        /// </summary>
        public void Set(Vector3 position)
        {
            this.position = position;
        }

        /// <summary>
        /// True inside the grid's X-Z rectangle, edges included. Y is ignored.
        /// </summary>
        public bool IsOnHeightmap(Vector3 pos)
        {
            Vector3 local = pos - position;
            return local.X >= 0 && local.Z >= 0 &&
                local.X <= (heights.GetLength(0) - 1) * terrainScale &&
                local.Z <= (heights.GetLength(1) - 1) * terrainScale;
        }

        /// <summary>
        /// The floor's height under a place, blended from the four grid points around it.
        /// </summary>
        public float GetHeight(Vector3 pos)
        {
            Vector3 local = pos - position;
            // Clamping gives places off the grid the height of the nearest edge.
            float x = MathHelper.Clamp(local.X / terrainScale, 0, heights.GetLength(0) - 1);
            float z = MathHelper.Clamp(local.Z / terrainScale, 0, heights.GetLength(1) - 1);
            // Min keeps left+1 in range on the last point. For width 5 and x=4, left is 3 and
            // across is 1. The grid therefore needs at least two points each way.
            int left = Math.Min((int)x, heights.GetLength(0) - 2);
            int top = Math.Min((int)z, heights.GetLength(1) - 2);
            float across = x - left;
            float down = z - top;

            float front = MathHelper.Lerp(heights[left, top], heights[left + 1, top], across);
            float back = MathHelper.Lerp(heights[left, top + 1], heights[left + 1, top + 1], across);
            // The grid heights are relative to position.Y.
            return position.Y + MathHelper.Lerp(front, back, down);
        }
    }

    /// <summary>
    /// Reads a HeightMapInfo from an .xnb: the grid's spacing, its width and depth
    /// in points, then each height, row by row.
    /// </summary>
    public class HeightMapInfoReader : ContentTypeReader<HeightMapInfo>
    {
        protected override HeightMapInfo Read(ContentReader input, HeightMapInfo existingInstance)
        {
            float terrainScale = input.ReadSingle();
            int width = input.ReadInt32();
            int depth = input.ReadInt32();
            float[,] heights = new float[width, depth];
            // The grid is indexed [x, z], and the file stores x varying fastest.
            for (int z = 0; z < depth; z++)
                for (int x = 0; x < width; x++)
                    heights[x, z] = input.ReadSingle();
            return new HeightMapInfo(terrainScale, heights);
        }
    }
}
