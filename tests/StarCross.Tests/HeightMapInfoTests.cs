/*
 * Checks HeightMapInfo, the ground grid a map model carries as its Tag, by writing a small content
 * file and loading it through a real ContentManager. The assembly attribute turns off parallel
 * runs for every test here, so tests that set process-wide values such as CurrentCulture never
 * overlap.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using TEA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StarCross.Tests
{
    public class HeightMapInfoTests
    {
        // Writes a map model's file as the content pipeline leaves it (the tag's reader, then its data)
        // and loads it, so HeightMapInfoReader builds the grid.
        static HeightMapInfo Load(float max_height, float[,] heights)
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(root, "Map.xnb"))))
            {
                writer.Write(typeof(HeightMapInfoReader).FullName);
                writer.Write(max_height);
                writer.Write(heights.GetLength(0));
                writer.Write(heights.GetLength(1));
                // Heights go out x-major: every y value of row 0, then of row 1, and so on.
                for (int x = 0; x < heights.GetLength(0); x++)
                    for (int y = 0; y < heights.GetLength(1); y++)
                        writer.Write(heights[x, y]);
            }
            ContentManager content = new ContentManager(null, root);
            HeightMapInfo info = content.Load<Model>("Map").Tag as HeightMapInfo;
            info.Set(Vector3.Zero);
            return info;
        }

        [Fact]
        public void GridGivesTheGroundBetweenItsPointsAndNothingOffIt()
        {
            // Three rows of two columns cover x from 0 to 2 and z from 0 to 1.
            HeightMapInfo info = Load(10, new float[,] { { 0, 0.5f }, { 1, 1 }, { 0, 0 } });

            Assert.True(info.IsOnHeightmap(new Vector3(1.5f, 0, 0.5f)));
            // x 2.5 is past the last row at x 2, and z -0.5 on the next line is below column 0.
            Assert.False(info.IsOnHeightmap(new Vector3(2.5f, 0, 0.5f)));
            Assert.False(info.IsOnHeightmap(new Vector3(0.5f, 0, -0.5f)));
            // x = 0.5 lies halfway between rows x = 0 and x = 1, z = 0.5 halfway between their columns.
            Assert.Equal(6.25f, info.GetHeight(new Vector3(0.5f, 0, 0.5f)), 3);
            // The point x 1, z 0 holds 1, which scales to 10.
            Assert.Equal(10f, info.GetHeight(new Vector3(1, 0, 0)), 3);
        }

        [Fact]
        public void EmptyGridHasNoPositionOnIt()
        {
            // With no rows or columns, not even the origin counts as on the grid.
            HeightMapInfo info = Load(10, new float[0, 0]);

            Assert.False(info.IsOnHeightmap(Vector3.Zero));
        }
    }
}
