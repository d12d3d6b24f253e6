/*
 * Draws text with a drop shadow through a SpriteBatch. Every method writes the string twice, first
 * in a dark shade offset one pixel right and down, then at the requested position, so the shadow
 * sits behind the text. Plain variants use the color given to the constructor and gray variants a
 * fixed blue-gray. Variants taking a length shorten long strings before drawing. Callers pass the
 * SpriteFont on each call and must draw between the batch's Begin and End.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Dynamic;
#region Scripting
using System.CodeDom.Compiler;
using TEA;
#endregion

namespace TEA
{
    public class Font
    {
        #region Variables

        public SpriteFont small, medium, large, xLarge;
        public string font_path;
        public Color color; // Main color of the font

        #endregion

        #region Drawing

        /// <summary>
        /// Only this overload and its length twin draw the shadow in opaque black; the others use
        /// black at alpha 150 of 255, a lighter shadow.
        /// </summary>
        public void Draw(SpriteBatch batch, SpriteFont spritefont, int x, int y, string text, Color not_color) // X, Y in pixels
        {
            batch.DrawString(spritefont, text, new Vector2(x + 1, y + 1), Color.Black);
            batch.DrawString(spritefont, text, new Vector2(x, y), color);
        }
        public void Draw(SpriteBatch batch, SpriteFont spritefont, int x, int y, string text, Color not_color, int length) // X, Y in pixels
        {
            // A string longer than length is cut to length - 2 characters plus two dots, so the
            // result is exactly length long: with length 10, "Legendary Sword" becomes
            // "Legendar..". A string of exactly length characters is left whole.
            if (text.Length > length)
            {
                text = text.Substring(0, length - 2);
                text = text + "..";
            }
            batch.DrawString(spritefont, text, new Vector2(x + 1, y + 1), Color.Black);
            batch.DrawString(spritefont, text, new Vector2(x, y), color);
        }
        public void Draw(SpriteBatch batch, SpriteFont spritefont, string text, Vector2 pos) // X, Y in pixels
        {
            batch.DrawString(spritefont, text, new Vector2(pos.X + 1, pos.Y + 1), new Color(0, 0, 0, 150));
            batch.DrawString(spritefont, text, pos, this.color);
        }
        public void Draw(SpriteBatch batch, SpriteFont spritefont, string text, Vector2 pos, Color nullColor) // X, Y in pixels
        {
            batch.DrawString(spritefont, text, new Vector2(pos.X + 1, pos.Y + 1), new Color(0, 0, 0, 150));
            batch.DrawString(spritefont, text, pos, this.color);
        }
        public void Draw(SpriteBatch batch, SpriteFont spritefont, string text, Vector2 pos, Color nullColor, int length) // X, Y in pixels
        {
            if (text.Length > length)
            {
                text = text.Substring(0, length - 2);
                text = text + "..";
            }
            batch.DrawString(spritefont, text, new Vector2(pos.X + 1, pos.Y + 1), new Color(0, 0, 0, 150));
            batch.DrawString(spritefont, text, pos, this.color);
        }
        /// <summary>
        /// Gray variants draw the text in RGB 100, 100, 120 instead of the font's main color, over
        /// the same half-transparent shadow.
        /// </summary>
        public void DrawGray(SpriteBatch batch, SpriteFont spritefont, string text, Vector2 pos) // X, Y in pixels
        {
            batch.DrawString(spritefont, text, new Vector2(pos.X + 1, pos.Y + 1), new Color(0, 0, 0, 150));
            batch.DrawString(spritefont, text, pos, new Color(100, 100, 120));
        }
        public void DrawGray(SpriteBatch batch, SpriteFont spritefont, string text, Vector2 pos, Color nullColor) // X, Y in pixels
        {
            batch.DrawString(spritefont, text, new Vector2(pos.X + 1, pos.Y + 1), new Color(0, 0, 0, 150));
            batch.DrawString(spritefont, text, pos, new Color(100, 100, 120));
        }
        public void Draw(SpriteBatch batch, SpriteFont spritefont, string text, Vector2 pos, int length) // X, Y in pixels
        {
            if (text.Length > length)
            {
                text = text.Substring(0, length - 2);
                text = text + "..";
            }
            batch.DrawString(spritefont, text, new Vector2(pos.X + 1, pos.Y + 1), new Color(0, 0, 0, 150));
            batch.DrawString(spritefont, text, pos, this.color);
        }
        public void DrawGray(SpriteBatch batch, SpriteFont spritefont, string text, Vector2 pos, Color nullColor, int length) // X, Y in pixels
        {
            if (text.Length > length)
            {
                text = text.Substring(0, length - 2);
                text = text + "..";
            }
            batch.DrawString(spritefont, text, new Vector2(pos.X + 1, pos.Y + 1), new Color(0, 0, 0, 150));
            batch.DrawString(spritefont, text, pos, new Color(100, 100, 120));
        }
        public void DrawGray(SpriteBatch batch, SpriteFont spritefont, string text, Vector2 pos, int length) // X, Y in pixels
        {
            if (text.Length > length)
            {
                text = text.Substring(0, length - 2);
                text = text + "..";
            }
            batch.DrawString(spritefont, text, new Vector2(pos.X + 1, pos.Y + 1), new Color(0, 0, 0, 150));
            batch.DrawString(spritefont, text, pos, new Color(100, 100, 120));
        }

        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// Only the main color is set here; the SpriteFont fields and font_path stay null until a
        /// caller assigns them.
        /// </summary>
        public Font(Color main_color)
        {
            this.color = main_color;
        }

        #endregion
    }
}
