/*
 * Keeps a texture path and a texture, and draws the texture stretched over a given rectangle,
 * tinted white with alpha 75 so it shows through.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace TEA
{
    public class Cursor : Sprite
    {
        public String tex_path;
        public Texture2D tex;
        public void Draw(SpriteBatch batch, int width, int height, Vector2 pos) {
            batch.Draw(tex, new Rectangle((int) pos.X, (int) pos.Y, width, height), new Color(255,255,255,75));
        }

        public Cursor(String path) {
            tex_path = path;
        }
    }
}
