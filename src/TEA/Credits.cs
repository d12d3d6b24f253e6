/*
 * Scrolls a list of text lines upward over a full-screen background. The constructor loads the
 * lines, Update moves pos in fixed 40 ms steps, and Draw places every line relative to pos.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.IO;

namespace TEA
{
    public class Credits
    {
        public List<string> lines;

        public Vector2 pos;

        public Texture2D bkg;
        public string bkg_path;

        public string oldMusic;

        public int timer;
        public float scrollSpeed;

        public Credits(string text_path, string background_path, float speed)
        {
            bkg_path = background_path;
            scrollSpeed = speed;

            timer = 0;

            // Every line of the file is kept, blank ones included, so a blank line becomes a
            // 32-pixel gap in Draw.
            StreamReader reader = new StreamReader("Data/Credits/" + text_path + ".tea");
            lines = new List<string>();

            while (!reader.EndOfStream)
            {
                lines.Add(reader.ReadLine());
            }

            reader.Close();
        }

        public void Update(GameTime gametime)
        {
            timer += gametime.ElapsedGameTime.Milliseconds;

            // Milliseconds past 40 are dropped. With 16 ms frames the timer reaches 48 on the
            // third frame, so the text moves once every three frames.
            if (timer >= 40)
            {
                timer = 0;
                pos.Y -= scrollSpeed;
            }
        }
        public void Draw(SpriteBatch batch, SpriteFont font, GraphicsDevice device)
        {
            batch.Draw(bkg, new Rectangle(0, 0, 640, 480), Color.White);

            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i] != null)
                {
                    batch.DrawString(font, lines[i], new Vector2(32 + 1, 480 + 32 * i + (int)pos.Y + 1), new Color(0, 0, 0, 175));
                    batch.DrawString(font, lines[i], new Vector2(32, 480 + 32 * i + (int)pos.Y), Color.White);
                }
            }
        }
    }
}
