/*
 * Shows one full-screen 640×480 image and counts timer down in milliseconds, stopping at zero.
 * Only the path is kept here, so screenTex must be assigned before Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace StarCross
{
    public class LoadScreen
    {
        public Texture2D screenTex;
        public string screenPath;
        public bool isVisible;
        public int timer;

        public LoadScreen(string path)
        {
            screenPath = path;
            isVisible = false;
        }

        // Update
        public void Update(GameTime gametime)
        {
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0) { timer = 0; }
        }

        public void Draw(SpriteBatch batch)
        {
            batch.Draw(screenTex, new Rectangle(0, 0, 640, 480), Color.White);
        }   
    }
}
