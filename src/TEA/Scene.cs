/*
 * Plays scripted scenes made of phases. Each phase is a position, a header and three text lines
 * held at the same index of parallel lists loaded from a scene file. Update advances phase on
 * Enter or the A button for message phases, or once done_moving is set for MoveNpc, MovePlayer,
 * MoveCamera and RotateCamera phases, and sets end after the last phase. Draw shows the current
 * message box with an optional face portrait. Scene_Message is a single-message variant with its
 * own fields, Update and Draw.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;
using System;
using Microsoft.Xna.Framework.Audio;
using System.Globalization;

namespace TEA
{
    public class Scene
    {
        // state variables
        public bool on;
        /// <summary>
        /// Set true once the scene finishes; Update never clears it.
        /// </summary>
        public bool end;
        /// <summary>
        /// When instant is 1, the first Update that sees on ends the scene without playing a phase.
        /// When it is 0, the phases play in order.
        /// </summary>
        public int instant;
        /// <summary>
        /// Index into the event_handles array passed to Update. When that entry is 1, the scene
        /// ends at once.
        /// </summary>
        public int event_handle_switch;
        public string handle;
        /// <summary>
        /// Scene only clears this flag. A movement phase waits until it is set true.
        /// </summary>
        public bool done_moving;
        // components of this event
        public List<Vector2> pos = new List<Vector2>();
        public List<string> header = new List<string>();
        public List<string> text_1 = new List<string>();
        public List<string> text_2 = new List<string>();
        public List<string> text_3 = new List<string>();
        /// <summary>
        /// Indexes all five lists, so it must stay below header.Count. Update resets it to 0 when
        /// the scene ends.
        /// </summary>
        public int phase;
        // the timer for the event itself
        public int timer;

        // updates the scene
        public void Update(GameTime gametime, PlayerIndex pIndex, int[] event_handles)
        {
            // timer doubles as a debounce. Each advance sets it to 300 ms, so holding Enter steps
            // one phase per 300 ms rather than one per frame.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer < 0)
            {
                timer = 0;
            }

            KeyboardState state = Keyboard.GetState();
            GamePadState pad = GamePad.GetState(pIndex);

            // if the event is on, change its state
            if (on == true)
            {
                if (instant == 0)
                {
                    if (header[phase] != "MoveNpc" && header[phase] != "MovePlayer" && header[phase] != "MoveCamera" && header[phase] != "RotateCamera")
                    {
                        // go to next message or finish event if there are no more messages
                        if ((timer == 0 && state.IsKeyDown(Keys.Enter)) || (timer == 0 && pad.Buttons.A == ButtonState.Pressed))
                        {
                            timer = 300;
                            // Example: with three phases, pressing Enter on phase 2 makes phase 3,
                            // which equals header.Count. The scene then resets to phase 0 and
                            // ends.
                            phase += 1;
                            // end the event
                            if (phase == header.Count)
                            {
                                phase = 0;
                                on = false;
                                end = true;
                            }
                        }
                    }
                    else
                    {
                        // Movement phases ignore input and the timer. They advance on the first
                        // Update after done_moving is set, and the flag is then cleared for the
                        // next movement phase.
                        if (done_moving == true)
                        {
                            timer = 300;
                            phase += 1;
                             // end the event
                             if (phase == header.Count)
                             {
                                phase = 0;
                                on = false;
                                end = true;
                             }
                             done_moving = false;
                         }
                    }
                }
                // This check runs after the phase logic even when instant is 0, so a handle of 1
                // cuts a scene short at any phase. event_handle_switch must be a valid index into
                // event_handles.
                if (instant == 1 || event_handles[event_handle_switch] == 1)
                {
                    phase = 0;
                    on = false;
                    end = true;
                }
            }
        }

        // draws the scene
        public void Draw(SpriteBatch batch, Font font, Window window)
        {
            // Movement phases draw nothing. Draw indexes every list by phase, so a scene needs at
            // least one entry before it is drawn.
            if (header[phase] != "MoveNpc" && header[phase] != "MovePlayer" && header[phase] != "MoveCamera" && header[phase] != "RotateCamera")
            {
                batch.Draw(window.wide_tex, new Rectangle((int)pos[phase].X, (int)pos[phase].Y, 576, 128), new Color(255, 255, 255, 215));
                // A header that is a key in face_source gets a 122 pixel portrait, and the text
                // shifts right to make room. Other headers indent the text less.
                if (window.face_source.ContainsKey(header[phase]))
                {
                    batch.Draw(window.face_tex, new Rectangle((int)pos[phase].X + 16, (int)pos[phase].Y, 122, 122), window.face_source[header[phase]], Color.White);
                    font.Draw(batch, font.medium, header[phase] ?? "", new Vector2(pos[phase].X + 128, pos[phase].Y + 8));
                    font.Draw(batch, font.medium, text_1[phase] ?? "", new Vector2(pos[phase].X + 160, pos[phase].Y + 32));
                    font.Draw(batch, font.medium, text_2[phase] ?? "", new Vector2(pos[phase].X + 160, pos[phase].Y + 64));
                    font.Draw(batch, font.medium, text_3[phase] ?? "", new Vector2(pos[phase].X + 160, pos[phase].Y + 96));
                }
                else
                {
                    font.Draw(batch, font.medium, header[phase] ?? "", new Vector2(pos[phase].X + 64, pos[phase].Y + 8));
                    font.Draw(batch, font.medium, text_1[phase] ?? "", new Vector2(pos[phase].X + 96, pos[phase].Y + 32));
                    font.Draw(batch, font.medium, text_2[phase] ?? "", new Vector2(pos[phase].X + 96, pos[phase].Y + 64));
                    font.Draw(batch, font.medium, text_3[phase] ?? "", new Vector2(pos[phase].X + 96, pos[phase].Y + 96));
                }
            }
        }

        // constructor
        public Scene()
        {
        }

        public Scene(string filename)
        {
            if (filename != null)
            {
                handle = filename;
                // if the file exists, read it
                if (File.Exists("Data/Scenes/" + filename + ".tea") == true)
                {
                    // This path is relative to the working directory, not the storage container.
                    StreamReader reader = File.OpenText("Data/Scenes/" + filename + ".tea");
                    // read the top two lines first
                    instant = int.Parse(reader.ReadLine());
                    event_handle_switch = int.Parse(reader.ReadLine());
                    while (reader.EndOfStream == false)
                    {
                        // apppend the new events as it reads the file
                        pos.Add(new Vector2(int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture), int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture)));
                        header.Add(reader.ReadLine());
                        text_1.Add(reader.ReadLine());
                        text_2.Add(reader.ReadLine());
                        text_3.Add(reader.ReadLine());
                    }
                    reader.Close();
                }
                // otherwise default values
                else
                {
                    // A missing file gives one empty phase with instant 1, so the scene ends on
                    // its first Update.
                    instant = 1;
                    event_handle_switch = 0;
                    pos.Add(new Vector2(0, 0));
                    header.Add("");
                    text_1.Add("");
                    text_2.Add("");
                    text_3.Add("");
                }
                on = true;
                end = false;
                // on starts true, and the 300 ms timer keeps a key already held from skipping the
                // first phase.
                timer = 300;
            }
            else
            {
                // just some default states
                pos.Add(new Vector2(32, 32));
                header.Add("");
                text_1.Add("");
                text_2.Add("");
                text_3.Add("");
                instant = 1;
                on = true;
                end = false;
                timer = 300;
            }
        }

        // destructor
        ~Scene()
        {
        }
    }

    public class Scene_Message : Scene
    {
        /// <summary>
        /// These fields hide Scene's lists of the same names, so the base lists stay empty. Scene's
        /// own Draw, reached through a Scene reference, would index those empty lists.
        /// </summary>
        public Vector2 pos;
        public string header;
        public string text_1;
        public string text_2;
        public string text_3;

        /// <summary>
        /// The parameterless base constructor runs first, so on stays false. text_3 is left null,
        /// and the 300 ms timer delays the first Enter.
        /// </summary>
        public Scene_Message(Vector2 position, string title, string t1, string t2)
        {
            pos = position;
            header = title;
            text_1 = t1;
            text_2 = t2;
            text_3 = null;
            timer = 300;
        }

        /// <summary>
        /// Reads only the keyboard and ignores on and event_handles. Enter sets end once timer has
        /// run out, and end is never cleared here.
        /// </summary>
        public void Update(GameTime gametime, int[] event_handles)
        {
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer < 0)
            {
                timer = 0;
            }

            KeyboardState state = Keyboard.GetState();

            // wait for the player to push enter, then exit the message
            if (end == false)
            {
                if (timer == 0 && state.IsKeyDown(Keys.Enter))
                {
                    end = true;
                }
            }
        }

        public void Draw(SpriteBatch batch, Font font, Window window)
        {
            // message
            batch.Draw(window.wide_tex, new Rectangle((int)pos.X, (int)pos.Y, 576, 128), Color.White);
            // Unlike Scene.Draw, the portrait is 96 pixels and inset by 16, and the text is drawn
            // directly with DrawString and font.color. The text does not move when there is no
            // portrait.
            if (window.face_source.ContainsKey(header))
            {
                batch.Draw(window.face_tex, new Rectangle((int)pos.X + 16, (int)pos.Y + 16, 96, 96), window.face_source[header], Color.White);
            }
            batch.DrawString(font.medium, header ?? "", new Vector2(pos.X + 128, pos.Y + 8), font.color);
            batch.DrawString(font.medium, text_1 ?? "", new Vector2(pos.X + 160, pos.Y + 32), font.color);
            batch.DrawString(font.medium, text_2 ?? "", new Vector2(pos.X + 160, pos.Y + 64), font.color);
            batch.DrawString(font.medium, text_3 ?? "", new Vector2(pos.X + 160, pos.Y + 96), font.color);
        }
    }
}
