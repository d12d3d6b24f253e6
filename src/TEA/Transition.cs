/*
 * Fills the screen with one color for a set time. Update counts timer down by elapsed milliseconds
 * and raises is_done at zero. Draw clears the device to color.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TEA
{
    public class Transition : GameScreen
    {
        public bool is_done;
        public int timer;
        public Color color;
        public string music;
        public string old_music;

        public Transition(int delay, Color screen_color, string sound)
        {
            is_done = false;
            timer = delay;
            color = screen_color;
            music = sound;
        }

        public void Update(GameTime gametime)
        {
            timer -= gametime.ElapsedGameTime.Milliseconds;
            // A delay of zero or less finishes on the first Update.
            if (timer <= 0) { timer = 0; is_done = true; }
        }

        public void Draw(GraphicsDevice device)
        {
            device.Clear(color);
        }
    }
}
