/*
 * Rebuilds a terrain height grid from a binary content stream, runs the title screen, wraps XACT
 * audio cues and places and draws a textured 3D model on terrain. Title.Update reads keyboard and
 * gamepad input, throttles it with a millisecond timer and fills the shared SaveFile array through
 * LoadSaveFiles, which Title.Draw later reads to show the save slots. Sound keeps one current
 * music cue and one current effect cue, and stops each before replacing it. Structure must have
 * its model and tex assigned before Draw. Set lifts it onto a Map's terrain, and Draw rebuilds its
 * bounding box on every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using StarCross;
using TEA;


namespace TEA
{
    //Loads custom height_info
    public class HeightMapInfoReader : ContentTypeReader<HeightMapInfo>
    {
        /// <summary>
        /// Reads a float maximum height, then two ints for width and height, then width times
        /// height floats. The x loop is outer, so the stream holds the grid column by column: for a
        /// 2 by 3 grid the first three floats fill x=0 at y=0,1,2. existingInstance is ignored and
        /// a new object is always returned.
        /// </summary>
        protected override HeightMapInfo Read(ContentReader input, HeightMapInfo existingInstance)
        {
            //Read height info.
            //Data is in order of:
            //max_terrain_height (float)
            //width_of_texture (int)
            //height_of_texture (int)
            //floats

            float max_height = input.ReadSingle();
            int texWidth = input.ReadInt32();
            int texHeight = input.ReadInt32();

            float[,] loadedHeights = new float[texWidth, texHeight];

            for (int x = 0; x < texWidth; x++)
            {
                for (int y = 0; y < texHeight; y++)
                {
                    loadedHeights[x, y] = input.ReadSingle();

                }
            }
            return new HeightMapInfo(loadedHeights, max_height);
        }
    }

    //Start Menu
    public class Title
    {
        //States of start menu
        public enum TitleState
        {
            /// <summary>
            /// Main has three cursor rows (0 to 2): begin, resume and end.
            /// </summary>
            Main,//Main Menu
            /// <summary>
            /// Load has four cursor rows (0 to 3), one per save slot drawn.
            /// </summary>
            Load,//Load files
        }

        public Texture2D title_tex;
        /// <summary>
        /// Only pos.Y is used, as the index of the highlighted row.
        /// </summary>
        public Vector2 pos;
        //Current state of start menu
        public TitleState titlestate;
        //Cursor press delay
        public int timer;
        public bool isLoading;

        //Instance of "Start Menu"
        public Title()
        {
            // pos and timer start at zero, so the first frame accepts input on the first row.
            titlestate = TitleState.Main;
        }
        //Update tile screen
        public void Update(GameTime gametime, PlayerIndex pIndex, Sound sound, Menu menu, List<Player> players, List<Npc> npcs, List<Equip> equips, List<Item> items, List<Tech> techs, List<Magick> magicks, Map_Handler map_handler, Player_Handler player_handler, Item_Handler item_handler, Equipment_Handler equipment_handler, Tech_Handler tech_handler, Magick_Handler magick_handler, SaveFile[] files, GraphicsDevice device, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            //Keyboard and GamePad input
            KeyboardState keys = Keyboard.GetState();
            // Input is read on every call, but it is acted on only once the delay timer has run
            // out.
            GamePadState pad = GamePad.GetState(pIndex);

            //Cursor Delay
            timer -= gametime.ElapsedGameTime.Milliseconds;
            // Clamping keeps the timer at exactly zero so the check below can fire. For example, a
            // 150 ms delay at 16 ms frames reaches -10 on the tenth frame, is set to 0 and accepts
            // input that same frame.
            if (timer <= 0)
            {
                timer = 0;
            }
            //turn off cursor press delay
            if (timer == 0)
            {
                //Cursor up
                if (keys.IsKeyDown(Keys.Up) || pad.DPad.Up == ButtonState.Pressed || pad.ThumbSticks.Left.Y > 0.5f)
                {
                    //Cursor sfx
                    sound.PlaySfx("cursor");
                    // Moving up lowers the row index, and it never goes below row 0.
                    pos.Y -= 1;
                    //Cursor up limit
                    if (pos.Y < 0)
                        pos.Y = 0;
                    //syn timer
                    timer = 150;
                }//Cursor down
                // The thumbstick counts as pressed only beyond half deflection, so slight drift
                // does not move the cursor.
                if (keys.IsKeyDown(Keys.Down) || pad.DPad.Down == ButtonState.Pressed || pad.ThumbSticks.Left.Y < -0.5f)
                {
                    //Cursor sfx
                    sound.PlaySfx("cursor");

                    pos.Y += 1;
                    //Cursor down limit
                    if (titlestate == TitleState.Main)
                        if (pos.Y > 2)
                            pos.Y = 2;
                    // Row 3 is the last slot, matching the four slots drawn in the Load state.
                    if (titlestate == TitleState.Load)
                        if (pos.Y > 3)
                            pos.Y = 3;
                    // Up and down can both fire in one frame; each sets the same 150 ms delay.
                    timer = 150;
                }
                //Confirm selection
                if (keys.IsKeyDown(Keys.Enter) || pad.Buttons.A == ButtonState.Pressed)
                {
                    //Select Sfx
                    sound.PlaySfx("decision");
                    //Reset cursor
                    if (titlestate == TitleState.Load)
                        pos.Y = 0;
                    //Main options
                    if (titlestate == TitleState.Main)
                    {
                        //Load File
                        if (pos.Y == 1)
                        {
                            // The state switches before loading, so the catch below can switch it
                            // back if loading fails.
                            titlestate = TitleState.Load;
                            pos.Y = 0;
                            try
                            {
                                // Any exception thrown while building the save files returns the
                                // menu to Main. Entries already replaced in files stay replaced.
                                LoadSaveFiles(files, players, device, deviceManager, ref container);
                            }
                            catch
                            {
                                titlestate = TitleState.Main;

                                timer = 250;
                            }
                        }
                    }
                    // Confirm always ends with a 250 ms delay, longer than the movement delay,
                    // whatever the catch set. Rows 0 and 2 of Main and every slot in Load produce
                    // no action here apart from the sound and the cursor reset.
                    timer = 250;
                }
                //Cancel selection
                if (keys.IsKeyDown(Keys.Back) || pad.Buttons.B == ButtonState.Pressed)
                {
                    //Sound
                    if (titlestate == TitleState.Load)
                    {
                        // Cancel has an effect only in the Load state; in Main it is ignored and
                        // no delay is set.
                        sound.PlaySfx("cancel");
                        //Goto main options
                        titlestate = TitleState.Main;
                        pos.Y = 0;
                        timer = 250;
                    }
                }
            }
        }
        //Draw title screen
        public void Draw(SpriteBatch batch, Font font, Cursor cursor, Window window, SaveFile[] files)
        {
            //tile background
            batch.Draw(title_tex, new Vector2(0, 0), Color.White);
            if (titlestate == TitleState.Main)
            {
                // The three options sit 32 pixels apart starting at y=288, matching the cursor
                // formula below.
                font.Draw(batch, font.large, "Begin Story", new Vector2(256, 288), font.color);
                font.Draw(batch, font.large, "Resume Story", new Vector2(256, 288 + 32), font.color);
                font.Draw(batch, font.large, "End Story", new Vector2(256, 288 + 64), font.color);
                // The cursor y is 288 + 32 * row, so row 2 lands at 352, the line of "End Story".
                cursor.Draw(batch, 192, 32, new Vector2(240, 288 + 32 * pos.Y));
            }
            // The loop reads files[0] to files[3], so the array needs at least four entries or
            // drawing throws.
            if (titlestate == TitleState.Load)
            {
                //Get save files on screen
                for (int c = 0; c <= 3; c++)
                {
                    //Empty file
                    if (files[c] == null || files[c].players == null || files[c].players.Count == 0)
                    {
                        // A slot counts as empty when the entry is null, has no player list or has
                        // an empty list.
                        font.Draw(batch, font.large, "--Empty File--", new Vector2(64, 128 + 96 * c));
                        font.Draw(batch, font.large, 22 * 16, 128 + 96 * c, "0:0:0", font.color);
                    }//Save file exist
                    else
                    {
                        //Get Players on save file
                        int i = 0;
                        foreach (Player p in files[c].players)
                        {
                            // Faces are laid out 64 pixels apart in each slot's row, and their
                            // source rectangle is looked up by player name in face_source.
                            batch.Draw(window.face_tex, new Rectangle(64 + 64 * i, 128 + 96 * c, 64, 64), window.face_source[p.name], Color.White);
                            i++;
                        }
                        // Each time field is divided as a millisecond count: hours by 3600000,
                        // minutes by 60000 and seconds by 1000. For example, secondsSaved of 45000
                        // shows as 45.
                        font.Draw(batch, font.large, 22 * 16, 128 + 96 * c, "" + files[c].hoursSaved / 3600000 + ":" + files[c].minutesSaved / 60000 + ":" + files[c].secondsSaved / 1000, font.color);
                    }
                }
                // Slot rows are 96 pixels apart from y=128, and the 400 by 64 cursor frames the
                // whole row.
                cursor.Draw(batch, 400, 64, new Vector2(56, 128 + 96 * pos.Y));
            }
        }
        //Load save files
        public void LoadSaveFiles(SaveFile[] files, List<Player> players, GraphicsDevice device, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            // Every entry is replaced by a new SaveFile built from its index. An exception from
            // any entry stops the loop and reaches the caller.
            for(int i = 0; i < files.Length; i++)
            files[i] = new SaveFile(i, players, device, deviceManager, ref container);
        }
    }

    //Audio
    public class Sound
    {
        public AudioEngine audio_engine;
        public WaveBank bgmusic;
        public WaveBank soundfx;
        public SoundBank sound_bank;
        public Cue bgm;
        public Cue sfx;

        //BGM and SFX
        public Sound()
        {
            audio_engine = new AudioEngine("Content\\Audio\\Music_Archive.xgs");
            sound_bank = new SoundBank(audio_engine, "Content\\Audio\\Sound.xsb");
            // The four-argument WaveBank constructor opens both banks for streaming, with offset 0
            // and packet size 2. The paths are relative to the working directory.
            bgmusic = new WaveBank(audio_engine, "Content\\Audio\\BGM.xwb", 0, 2);
            soundfx = new WaveBank(audio_engine, "Content\\Audio\\SFX.xwb", 0, 2);
        }

        //Load First bgm
        public void Load(string first_song)
        {
            // Unlike PlayMusic, Load does not stop any cue already playing.
            bgm = sound_bank.GetCue(first_song);
            bgm.Play();
        }
        //Start Music
        public void PlayMusic(string song_name)
        {
            // Stopping first keeps at most one music cue tracked at a time.
            StopMusic();
            bgm = sound_bank.GetCue(song_name);
            bgm.Play();
        }
        //Stop Music
        public void StopMusic()
        {
            //trick use to prevent error
            try
            {
                // When bgm is null (before any song, or after a previous stop) this throws, and
                // the empty catch swallows it. Updating the engine lets the immediate stop take
                // effect.
                bgm.Stop(AudioStopOptions.Immediate);
                bgm = null;
                audio_engine.Update();
            }
            catch { }
        }
        //Pause Music
        public void PauseMusic()
        {
            // There is no null guard, so this throws if no music cue is current.
            bgm.Pause();
        }

        //Start sfx
        public void PlaySfx(string song_name)
        {
            // Only one effect cue is tracked, so a new effect cuts off the previous one.
            StopSfx();
            sfx = sound_bank.GetCue(song_name);
            sfx.Play();
        }

        //Stop sfx
        public void StopSfx()
        {
            try
            {
                sfx.Stop(AudioStopOptions.Immediate);
                sfx = null;
                audio_engine.Update();
            }
            catch { }
        }
    }

    //3D structure
    public class Structure
    {
        //Model
        public Texture2D tex;
        public Model model;
        public string model_path;
        public string tex_path;

        public Vector3 pos;//Position
        public Vector3 rot;//Rotation
        public Vector3 bounding_box_size;//Size of bounding box adjustment

        public BoundingBox box;//Box containing model
        public float aspect_ratio;//device ratio
        public float height_offset;//Used to adjust heights of model by a constant offset (Relative to bumpiness of terrain)

        public bool has_texture;//Apply model tex
        public bool has_effect;//Apply cartoon shader
        public bool isHidden;

        //Mesh Effects like Toon shader
        public Effect cartoon_effect;

        //Set 3DStructure
        public Structure(string path, string texture_path, GraphicsDevice device, Vector3 position, Vector3 rotation, Vector3 box_size)
        {
            //Gets aspect ratio of device
            aspect_ratio = (float)device.Viewport.Width / device.Viewport.Height;
            //3D Model
            model_path = path;
            tex_path = texture_path;
            //Get position/rotation
            pos = position;
            // The starting Y is kept as a constant offset that Set adds on top of the terrain
            // height.
            height_offset = pos.Y;
            rot = rotation;

            bounding_box_size = box_size;

            //Bounding Box
            box = new BoundingBox(new Vector3(0, -1, 0), new Vector3(0, -1, 0));
            // The initial box is a single point until Draw computes a real one.
            isHidden = false;
        }

        //Get the absolute height position of 3DStructure on a map
        public void Set(Map map, Vector3 sample_pos)
        {
            // On the heightmap, Y is offset plus bumpiness plus the sampled height: an offset of
            // 2, bumpiness 0.5 and height 10 give 12.5. Off the map, the map's base Y is used in
            // place of the terrain terms.
            if (map.height_info.IsOnHeightmap(sample_pos))
            {
                pos.Y = height_offset + map.terrainBumpiness + map.height_info.GetHeight(sample_pos);
            }
            else
            {
                pos.Y = height_offset + map.pos.Y;
            }
        }

        //Draw 3DStructure
        public void Draw(GraphicsDeviceManager graphics, GraphicsDevice device, Player player, string effect_handle)
        {
            //Set model bones
            Matrix[] trans = new Matrix[model.Bones.Count];
            // Absolute bone transforms place each mesh relative to the model root, including
            // nested bones.
            model.CopyAbsoluteBoneTransformsTo(trans);

            //Set model mesh
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    if (!has_effect)
                    {
                        effect.CurrentTechnique = effect.Techniques["Toon"];
                    }
                    //Set World Matrix
                    effect.Parameters["World"].SetValue(trans[mesh.ParentBone.Index] * Matrix.CreateRotationX(rot.X) * Matrix.CreateRotationY(rot.Y) * Matrix.CreateRotationZ(rot.Z) * Matrix.CreateTranslation(pos));
                    // The camera looks from camera_pos toward the player's position.
                    effect.Parameters["View"].SetValue(Matrix.CreateLookAt(player.camera_pos, player.pos, Vector3.Up));
                    // The projection uses a 45 degree field of view and the device aspect ratio,
                    // with a near plane of 1 and a far plane of 2000.
                    effect.Parameters["Projection"].SetValue(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), aspect_ratio, 1, 2000));
                    //Set Tex
                    effect.Parameters["Texture"].SetValue(tex);
                }
                //Draw model
                if (!isHidden)mesh.Draw();
            }
            has_effect = true;
            //Get bounding box
            if (!isHidden)
            {
                // A zero size keeps the previous box. Otherwise the box extends the size each way
                // around pos: a size of (1,2,1) at (5,0,5) gives (4,-2,4) to (6,2,6).
                if (bounding_box_size != Vector3.Zero)
                    box = new BoundingBox(pos - bounding_box_size, pos + bounding_box_size);
            }
            else
            {
                // A hidden structure's box collapses to a point at the origin.
                box = new BoundingBox(Vector3.Zero, Vector3.Zero);
            }
        }
    }
}
