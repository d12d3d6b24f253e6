/*
 * Drives a sequence of scenes. A shared millisecond timer counts down to zero each frame, and the
 * scene whose index is phase gets the update.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TEA
{
    public class Scene_Handler
    {
        public List<Scene> scenes = new List<Scene>();
        public bool on, end;
        public int instant;
        public int event_handle_switch;
        public string handle;
        public int timer, phase;

        public void Unload()
        {
            scenes.Clear();
            phase = 0;
            timer = 0;
        }

        public void Update(GameTime gametime, PlayerIndex pIndex, int[] event_handles)
        {
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer < 0)
                timer = 0;

            // phase must be a valid index into scenes, so scenes must not be empty here, for
            // example right after Unload.
            scenes[phase].Update(gametime, pIndex, event_handles);
        }
    }
}
