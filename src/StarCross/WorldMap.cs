/*
 * Runs a world-select screen where the player steps through a list of locations and then confirms
 * or backs out. Update reads keyboard and gamepad input each frame and moves pos.Y, which is used
 * as the index into locations. A shared millisecond timer spaces out moves so a held input steps
 * one entry at a time. Draw renders the background, the selected world's name and a cursor at that
 * location's point; tex has to be assigned before Draw runs.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TEA;

namespace StarCross
{
    /// <summary>
    /// Holds the list selection in pos.Y, with only the Y component used, and reports its outcome
    /// through done and worldSelected.
    /// </summary>
    public class WorldMap
    {
        public string[] places;
        public string texPath;
        public Texture2D tex;
        public List<TEA.Location> locations;
        public Vector2 pos;
        public int timer;
        public bool done;
        public bool worldSelected;

        /// <summary>
        /// Input is ignored for the first 300 ms because the timer starts there.
        /// </summary>
        public WorldMap(string ImagePath, List<TEA.Location> insertLocations)
        {
            done = false;
            timer = 300;
            locations = insertLocations;
            texPath = ImagePath;
        }

        public void Update(GameTime gametime, PlayerIndex pIndex)
        {

            KeyboardState state = Keyboard.GetState();
            GamePadState gamepad_state = GamePad.GetState(pIndex);

            // The timer counts down by frame time and is clamped at zero, so zero means input is
            // accepted again.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
                timer = 0;

            if (timer == 0)
            {
                // Up and Left both move the index back by one, clamped at 0; each accepted move
                // rearms a 250 ms delay.
                if (state.IsKeyDown(Keys.Up) || gamepad_state.DPad.Up == ButtonState.Pressed || gamepad_state.ThumbSticks.Left.Y > 0.5f)
                {
                    pos.Y -= 1;

                    if (pos.Y < 0)
                        pos.Y = 0;

                    timer = 250;
                }

                // Down and Right both move the index forward, clamped to locations.Count - 1; with
                // 4 locations, pos.Y stops at 3.
                if (state.IsKeyDown(Keys.Down) || gamepad_state.DPad.Down == ButtonState.Pressed || gamepad_state.ThumbSticks.Left.Y < -0.5f)
                {
                    pos.Y += 1;
                    if (pos.Y > (locations.Count - 1))
                        pos.Y = locations.Count - 1;

                    timer = 250;
                }
                if (state.IsKeyDown(Keys.Right) || gamepad_state.DPad.Right == ButtonState.Pressed || gamepad_state.ThumbSticks.Left.X > 0.5f)
                {
                    pos.Y += 1;
                    if (pos.Y > (locations.Count - 1))
                        pos.Y = locations.Count - 1;

                    timer = 250;
                }
                if (state.IsKeyDown(Keys.Left) || gamepad_state.DPad.Left == ButtonState.Pressed || gamepad_state.ThumbSticks.Left.X < -0.5f)
                {
                    pos.Y -= 1;

                    if (pos.Y < 0)
                        pos.Y = 0;

                    timer = 250;
                }

                // Confirm sets both flags, while Back below sets only done, so callers tell the
                // two outcomes apart by worldSelected.
                if (state.IsKeyDown(Keys.Enter) || gamepad_state.Buttons.A == ButtonState.Pressed)
                {
                    done = true;
                    worldSelected = true;
                    timer = 350;
                }
                if (state.IsKeyDown(Keys.Back) || gamepad_state.Buttons.B == ButtonState.Pressed)
                {
                    done = true;
                    timer = 350;
                }
            }
        }

        public void Draw(SpriteBatch batch, Font font, Window window, Cursor cursor)
        {
            batch.Draw(tex, new Rectangle(0, 0, 640, 480), Color.White);

            batch.Draw(window.wide_tex, new Rectangle(32, 32, 128, 48), new Color(255, 255, 255, 175));
            // The name sits in a half-transparent window (alpha 175), and a null world_name draws
            // as empty text.
            font.Draw(batch, font.medium, locations[(int)pos.Y].world_name ?? "", new Vector2(48, 48));

            cursor.Draw(batch, 32, 32, locations[(int)pos.Y].world_pos);

        }
    }
}
