/*
 * Tracks a floor selection in pos.Y and draws it as a translucent paged list with a cursor. Update
 * reads the keyboard and gamepad and moves the selection once the millisecond cooldown in timer
 * reaches zero. Draw reads the same pos and floors, so it shows the selection from the last
 * Update. Valid selections run from 0 to floors inclusive, which is floors + 1 entries.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace StarCross
{
    // Elevator
    public class Elevator
    {
        public int floors;
        public Vector2 pos;
        public int timer;
        public string header;
        public string handle;
        public string sound_cursor;

        public Elevator(int maxFloors, string headBar, string preHandle)
        {
            floors = maxFloors;
            header = headBar;
            handle = preHandle;
            // Input is ignored for the first 400 ms.
            timer = 400;
            sound_cursor = "cursor";
        }

        public void Update(GameTime gametime, PlayerIndex pIndex, TEA.Sound sound)
        {
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0) { timer = 0; }

            KeyboardState ks = Keyboard.GetState();
            GamePadState pad = GamePad.GetState(pIndex);

            if (timer == 0)
            {
                // Down and Up are checked separately, so holding both in one frame applies both
                // moves.
                if (ks.IsKeyDown(Keys.Down) || pad.DPad.Down == ButtonState.Pressed || pad.ThumbSticks.Left.Y < -0.5f)
                {
                    sound.PlaySfx(sound_cursor);
                    pos.Y += 1;
                    if (pos.Y > floors)
                    {
                        // Moving down past the last floor wraps to the top. Moving up at 0 stays
                        // at 0.
                        pos.Y = 0;
                    }
                    timer = 150;
                }
                if (ks.IsKeyDown(Keys.Up) || pad.DPad.Up == ButtonState.Pressed || pad.ThumbSticks.Left.Y > 0.5f)
                {
                    sound.PlaySfx(sound_cursor);
                    pos.Y -= 1;
                    if (pos.Y < 0)
                    {
                        pos.Y = 0;
                    }
                    timer = 150;
                }

            }
        }

        public void Draw(SpriteBatch batch, TEA.Menu menu, TEA.Font font, TEA.Cursor cursor)
        {
            batch.Draw(menu.tex, new Rectangle(0, 0, 640, 480), new Color(255, 255, 255, 180));
            int i = 0;

            int page = 0;
            // Pages hold 11 entries, so pos.Y of 13 gives page 1 and deck 11, which lists entries
            // 11 to 21.
            if (pos.Y > 10) { page = 1; }
            if (pos.Y > 21) { page = 2; }
            if (pos.Y > 32) { page = 3; }
            if (pos.Y > 43) { page = 4; }

            int deck = 11 * page;
            font.Draw(batch, font.large, header ?? "", new Vector2(32, 32));

            for (i = deck; i <= (deck + 10); i++ )
            {
                if (i <= floors)
                {
                    // Labels are one-based, so entry 0 shows as handle followed by 1.
                    font.Draw(batch, font.medium, handle + (i + 1), new Vector2(64, 96 + 32 * (i - 11 * page)));
                }
            }

            // 352 is 32 × 11, one page of rows. For pos.Y 13 the cursor sits at 96 + 416 − 352 =
            // 160, the row of entry 13.
            cursor.Draw(batch, 160, 32, new Vector2(56, 96 + 32 * pos.Y - 352 * (int)(pos.Y / 11)));
        }
    }
}
