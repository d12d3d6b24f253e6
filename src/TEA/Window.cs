/*
 * Holds textures for dialogue windows and a table from speaker name to the 96x96 cell of that
 * speaker's face on a face sheet, looked up by exact name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TEA
{
    public class Window {
        public Texture2D wide_tex;
        public Texture2D face_tex;
        public Dictionary<String, Rectangle> face_source = new Dictionary<String, Rectangle>();
        /// <summary>
        /// Cells sit at column*96, row*96. Row 0 has one entry, row 1 has four, and row 2 has five
        /// keys over four cells because two names share its second cell.
        /// </summary>
        public Window() {
            face_source.Add("Notice!", new Rectangle(0, 0, 96, 96));
            face_source.Add("Riel Gevant", new Rectangle(0, 96, 96, 96));
            face_source.Add("Angel", new Rectangle(96, 96, 96, 96));
            face_source.Add("Priar of The Way", new Rectangle(192, 96, 96, 96));
            face_source.Add("Sarah Triston", new Rectangle(288, 96, 96, 96));
            face_source.Add("Rinch Valfor", new Rectangle(0, 192, 96, 96));
            face_source.Add("Kriss", new Rectangle(96, 192, 96, 96));
            face_source.Add("Kriss?", new Rectangle(96, 192, 96, 96));
            face_source.Add("Lord Tipaz", new Rectangle(192, 192, 96, 96));
            face_source.Add("Barte", new Rectangle(288, 192, 96, 96));
        }
    }
}
