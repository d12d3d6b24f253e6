/*
 * Describes a world location and the map, position and music where play starts in it. The values
 * come either from explicit arguments or from the matching tab-separated row of
 * Database/Location.txt.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System.Globalization;

namespace TEA
{
    public class Location
    {
        public Vector2 world_pos;
        public string world_name;
        public string start_map;

        public Vector3 start_pos;

        public string start_music;

        public int worldID;

        public Location(int ID, Vector2 pos, string name, Vector3 mapPos, string mapName, string music)
        {
            worldID = ID;
            world_pos = pos;
            world_name = name;

            start_pos = mapPos;
            start_map = mapName;

            start_music = music;
        }
        public Location(string handle)
        {
            StreamReader reader = new StreamReader("Database/Location.txt");

            string[] split = reader.ReadLine().Split('\t');

            // Rows are scanned top to bottom, and the first row whose first column equals handle
            // is used. If no row matches, ReadLine returns null at the end of the file and Split
            // throws.
            while (split[0] != handle)
            {
                split = reader.ReadLine().Split('\t');
            }

            world_name = split[0];
            world_pos = new Vector2(float.Parse(split[1], CultureInfo.InvariantCulture), float.Parse(split[2], CultureInfo.InvariantCulture));

            start_map = split[3];
            // The columns are name, world X, world Y, start map, start X, start Z, music and ID;
            // the start height is always 0.
            start_pos = new Vector3(float.Parse(split[4], CultureInfo.InvariantCulture), 0f, float.Parse(split[5], CultureInfo.InvariantCulture));

            start_music = split[6];

            worldID = int.Parse(split[7], CultureInfo.InvariantCulture);

            reader.Close();
        }

        public void Draw(SpriteBatch batch)
        {

        }
        public void Update(GameTime gametime)
        {

        }
    }
}
