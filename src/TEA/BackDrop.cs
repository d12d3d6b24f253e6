/*
 * Scrolls a tall background image downward until its top edge reaches the top of the
 * 480-pixel-high screen, then holds it there. tex has to be loaded from texPath before Draw runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TEA;

namespace TEA
{
    public class BackDrop
    {
        public Texture2D tex;
        public Vector2 pos;
        public float movement_speedF;
        public string texPath;
        public int timer;

        public BackDrop(string path,int size, float speed)
        {

            // Starts with the bottom of the image at the screen bottom: a 2048-pixel image begins
            // at Y = -1568.
            pos.Y -= (size-480);
            texPath = path;
            movement_speedF = speed;
        }
        public void Update(GameTime gametime)
        {

            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
                timer = 0;
            // Moves at most once per 50 ms and clamps at 0; at speed 1 that takes 1568 steps,
            // roughly 78 seconds.
            if (timer == 0)
            {
                pos.Y += movement_speedF;
                if (pos.Y > 0)
                {
                    pos.Y = 0;
                }
                timer = 50;
            }
        }
        public void Draw(SpriteBatch batch)
        {
            batch.Draw(tex, pos, Color.White);
        }
    }
}
