using Microsoft.Xna.Framework;

namespace TEA
{
    /// <summary>
    /// The terrain grid a map's model carries: heights[x, z] are one world unit apart, each a portion
    /// of max_height. Set places the grid's first corner in the world.
    /// </summary>
    public class HeightMapInfo
    {
        float[,] heights;
        float max_height;
        Vector3 position;

        public HeightMapInfo(float[,] heights, float max_height)
        {
            this.heights = heights;
            this.max_height = max_height;
        }

        public void Set(Vector3 position)
        {
            this.position = position;
        }

        // A grid of width or height 0 (or 1) has no cell, so no position is on it.
        public bool IsOnHeightmap(Vector3 pos)
        {
            float x = pos.X - position.X;
            float z = pos.Z - position.Z;
            return x >= 0 && z >= 0 && x < heights.GetLength(0) - 1 && z < heights.GetLength(1) - 1;
        }

        // The ground between the four grid points around pos, weighed by how near each one is.
        public float GetHeight(Vector3 pos)
        {
            float x = pos.X - position.X;
            float z = pos.Z - position.Z;
            int left = (int)x, top = (int)z;
            float fx = x - left, fz = z - top;
            float near = heights[left, top] * (1 - fx) + heights[left + 1, top] * fx;
            float far = heights[left, top + 1] * (1 - fx) + heights[left + 1, top + 1] * fx;
            return position.Y + (near * (1 - fz) + far * fz) * max_height;
        }
    }
}
