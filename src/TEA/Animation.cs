/*
 * Steps a frame counter through a horizontal strip of equal-sized frames on a sprite sheet. Update
 * and Animate share one countdown: when timer reaches zero, frame advances and the timer reloads
 * with the delay. At the end the frame either wraps to 0 or holds on the last one. Animate also
 * computes the source rectangle for the current frame; Reset rewinds to the first frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace TEA
{
    /// <summary>
    /// Frames run from 0 to maxframes inclusive, so maxframes 3 gives four frames: 0,1,2,3 and then
    /// 0 again when repeat is set, or 3 held when it is not.
    /// </summary>
    public class Animation
    {
        public int frame;
        public int maxframes;
        public int timer;

        protected bool repeat;
        /// <summary>
        /// Milliseconds each frame stays on screen; timer reloads to this value after every step.
        /// </summary>
        protected int timer_delay;

        public Rectangle source;

        protected int max_animations;

        public Texture2D tex;
        public string tex_path;
        public string texture_source;
        public int sizex;
        public int sizey;
        public int startx;
        public int starty;

        public Vector2 start;
        public Vector2 size;

        public Color[] sprite_data;

        public List<Texture2D> textures = new List<Texture2D>();

        /// <summary>
        /// This constructor sets startx but not start or size, which Animate uses for its
        /// rectangle.
        /// </summary>
        public Animation(string source, bool rep, int delay, int frames, int startx)
        {
            frame = 0;
            texture_source = source;
            maxframes = frames;
            this.startx = startx;
            repeat = rep;
            timer_delay = delay;
        }

        public Animation(string tex_source, bool rep, int delay, Vector2 start_pos, Vector2 frame_size, int frames, GraphicsDevice device)
        {
            texture_source = tex_source;
            frame = 0;
            maxframes = frames;
            start = start_pos;
            size = frame_size;
            repeat = rep;
            timer_delay = delay;
        }
        public Animation(bool rep, int delay, Vector2 start_pos, Vector2 frame_size, int frames, GraphicsDevice device)
        {
            frame = 0;
            maxframes = frames;
            start = start_pos;
            size = frame_size;
            repeat = rep;
            timer_delay = delay;
        }

        ~Animation() { }

        public Texture2D Animate(GameTime gametime, Texture2D player_tex, GraphicsDevice device)
        {

            // timer begins at 0, so the first call advances straight to frame 1.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
            {
                frame++;
                if (frame > maxframes)
                {
                    if (repeat)
                        frame = 0;
                    else
                        frame = maxframes;
                }
                timer = timer_delay;
            }
            // Frames lie side by side from start: with start (0,64), size 32x32 and frame 2, the
            // rectangle is (64,64,32,32).
            source = new Rectangle((int)start.X + (frame * (int)size.X), (int)start.Y, (int)(size.X), (int)(size.Y));
            // The blank texture of the frame size is made on the first call; the source rectangle
            // above is the part meant for the sheet.
            if (tex == null)
                tex = new Texture2D(device, (int)size.X, (int)size.Y, 1, TextureUsage.AutoGenerateMipMap, SurfaceFormat.Color);
            return tex;
        }
        /// <summary>
        /// Advances the same way as Animate without touching source or the texture, and returns the
        /// current frame index.
        /// </summary>
        public int Update(GameTime gametime)
        {

            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
            {
                frame++;
                if (frame > maxframes)
                {
                    if (repeat)
                        frame = 0;
                    else
                        frame = maxframes;
                }
                timer = timer_delay;
            }
            return frame;
        }

        /// <summary>
        /// Only the frame is rewound; timer keeps its value, so the next step still waits on
        /// whatever delay remained.
        /// </summary>
        public void Reset()
        {
            frame = 0;
        }
    }
}
