/*
 * Loads one party member's stats from a tab-separated database row and drives that member in the
 * overworld. Each frame, Update turns keyboard or gamepad input into movement relative to an
 * orbiting camera, snaps the position out of map structures and clamps it to the map, rolls random
 * encounters, starts NPC scenes and plays scripted moves. Draw then renders a toon-shaded model
 * from the camera_pos and pos that Update left, so Update must run first in a frame. Attack and
 * LevelUp cover battle damage and growth. Save and Load write and read the same fixed line order
 * in a per-name file under Data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
namespace TEA
{
    //! Player is a class in TEA namespace that extends Sprite. It is also used to represent the player's party members.
    /*!
     Player holds the stats, experience, level and equipment of a party member, the overworld movement with the camera orbiting the player,
     the collision against the map's structures, the basic attack used in battle, the level ups that teach new techs and magicks,
     and the saving and loading of the member to the Data folder.
 */
    public class Player : Sprite
    {
        /// <summary>
        /// base_experience is copied from needed_experience once in the constructor and stays fixed
        /// afterwards; LevelUp uses it as the linear part of each new experience target.
        /// </summary>
        public int level, current_experience, base_experience,needed_experience; //user-unique
        //! int encounter_bingo is a integer that holds a number from the random_encounters. This number will summons a enemy encounter depeding on this number.
        public int encounter_bingo;
        /// <summary>
        /// Set to 1 in the constructor; nothing else in this class changes it.
        /// </summary>
        public int defend; //battle
        public string[] statusF; //status
        /// <summary>
        /// In Attack, weapon.stat_bonus is added to the attacker's attack and armor.stat_bonus to a
        /// player target's defense; the constructor builds all four from database columns 18 to 21.
        /// </summary>
        public Equip weapon, armor, ring, necklace; //hardware
        /// <summary>
        /// Save and Load write and read these four entries in index order 0 to 3.
        /// </summary>
        public string[] equipment_name = new string[4];
        public Random random_encounter = new Random();
        /// <summary>
        /// Angle in radians. The arrow keys, shoulder buttons or right stick change it by 0.03 per
        /// frame, and it turns the walk directions, the camera offset and the model's Y rotation.
        /// </summary>
        public float camera_angle; //!< camera_angle is the angle of rotation around the player.
        public Vector3 camera_pos; //!< camera_pos is the position of the camera that orbits the player.
        /// <summary>
        /// Holds the 1 to 4 side code from the last structure hit in Update; it is left unchanged
        /// on frames with no collision.
        /// </summary>
        public int wall;
        /// <summary>
        /// Distance moved per frame in overworld walking; the constructor sets 2 and then replaces
        /// it with database column 10.
        /// </summary>
        public float move_speed; //step
        /// <summary>
        /// Only X and Z are assigned in Update, and they are recomputed for each direction before
        /// use.
        /// </summary>
        public Vector3 velocity;
        /// <summary>
        /// step is the value the walk timer is reset to. The encounter roll compares the timer with
        /// the literal 200, so it matches the reset frame only while step stays 200.
        /// </summary>
        public int move_delay, battle_timer = 200, step = 200;    
        public string attack_sound;
        /// <summary>
        /// LevelUp sets this to true; nothing in this class clears it.
        /// </summary>
        public bool level_up;
        public Texture2D figure_shot;
        public string figure_shot_path;
        public Rectangle action; //shops
        /// <summary>
        /// A box larger than box_collision, with half-extents of 24, 32 and 16, rebuilt around pos
        /// at the end of each Update and used to find NPCs in reach.
        /// </summary>
        public BoundingBox box_event;

        //! Player(string handle, GraphicsDevice device, List<Player> players) is the constructor of the Player class that is a derrivative of Sprite.
        /**
         * \param handle The name of the player to look up in the Database/Player.txt file.
         * \param device The graphics device - shared by the game.
         * \param List of Player members, this is used to add the player to the party, and the postion of this member in the party.
         */
        public Player(string handle, GraphicsDevice device, List<Player> players)
        {
            // Sheet cells are 32 pixels scaled by size, so each cell is 64 pixels. Facing and
            // walking rows sit at y = 0, 64, 128 and 192. The battle poses use double-width
            // 128-pixel cells starting at row 4 (y = 256).
            int size = 2;
            aspect_ratio = (float)device.Viewport.Width / device.Viewport.Height;
            // Face_ and Walk_ entries share the same row per direction. The facing ones pass 0 as
            // the last count argument and do not loop; the walking ones pass 3 and loop.
            animations.Add("Face_South",new Animation("South",false,120,new Vector2(0, 0),new Vector2(32 *size,32 *size),0,device));
            animations.Add("Face_East",new Animation("East",false,120,new Vector2(0,32 * size),new Vector2(32 * size, 32 * size), 0, device));
            animations.Add("Face_North",new Animation("North",false,120, new Vector2(0,32 *size*2), new Vector2(32 * size, 32 * size), 0, device));
            animations.Add("Face_West",new Animation("West",false,120, new Vector2(0, 32 * size*3), new Vector2(32 * size, 32 * size), 0, device));
            animations.Add("Walk_South", new Animation("South",true,120,new Vector2(0,0),new Vector2(32 * size, 32 * size), 3,device));
            animations.Add("Walk_East", new Animation("East",true,120,new Vector2(0,32 * size), new Vector2(32 * size, 32 * size), 3, device));
            animations.Add("Walk_North", new Animation("North",true,120,new Vector2(0,32 * size*2), new Vector2(32 * size, 32 * size), 3, device));
            animations.Add("Walk_West", new Animation("West",true,120,new Vector2(0,32 * size*3), new Vector2(32 * size, 32 * size), 3, device));
            // From here the cells are twice as wide, 128 by 64. Hit and KO start at x = 256
            // instead of 0.
            animations.Add("Ready", new Animation("Ready",true,240,new Vector2(0,32 * size *4), new Vector2(32 * size*2, 32 * size), 1, device));
            animations.Add("Fight", new Animation("Fight",false,60, new Vector2(0,32 * size *5), new Vector2(32 * size*2, 32 * size), 1, device));
            animations.Add("Magick", new Animation("Magick",true,120,new Vector2(0,32 * size *6), new Vector2(32 * size*2, 32 * size), 1, device));
            animations.Add("Tech", new Animation("Tech",true,120,new Vector2(0,32 * size *7), new Vector2(32 * size*2, 32 * size), 1, device));
            animations.Add("Hit", new Animation("Hit",true,60,new Vector2(32 * size*4,0), new Vector2(32 * size*2, 32 * size), 1, device));
            // Helped reads the same row and cell size as Ready, but with a separate Animation
            // object.
            animations.Add("Helped", new Animation("Helped",true,240,new Vector2(0, 32 * size *4), new Vector2(32 * size * 2, 32 * size), 1, device));
            animations.Add("KO", new Animation("KO", false, 30, new Vector2(32 * size * 4, 32 * size), new Vector2(32 * size * 2, 32 * size), 1, device));
            move_speed = 2f;
            // The slot equals the party size before this member joins, so the third member created
            // gets slot 2. The constructor does not add itself to players.
            party_slot = players.Count;
            animation_handle = "Face_South";
            last_direction = "Face_South";
            defend = 1;
            camera_angle = 0;
            // Rows are read from the top, and the first row counts as data. The loop stops at the
            // first row whose first tab field equals handle exactly and case-sensitively, so
            // handle must appear in the file.
            StreamReader sr = new StreamReader("Database/Player.txt");
            string[] arr = sr.ReadLine().Split('\t');
            while (arr[0] != handle)
            {
                arr = sr.ReadLine().Split('\t');
            }
            // Column layout: 0 name, 1 to 4 hp/max_hp/mp/max_mp, 5 to 8 attack, defense and the
            // two s_ stats, 9 resistance. Invariant culture means the numbers must use the plain
            // digit format whatever the machine's locale.
            name = arr[0]; hp = int.Parse(arr[1], CultureInfo.InvariantCulture); max_hp = int.Parse(arr[2], CultureInfo.InvariantCulture); mp = int.Parse(arr[3], CultureInfo.InvariantCulture); max_mp = int.Parse(arr[4], CultureInfo.InvariantCulture); base_attack = int.Parse(arr[5], CultureInfo.InvariantCulture); base_defense = int.Parse(arr[6], CultureInfo.InvariantCulture); s_attack = int.Parse(arr[7], CultureInfo.InvariantCulture); s_defense = int.Parse(arr[8], CultureInfo.InvariantCulture);
            // Column 10 feeds both speeds: "2.5" gives move_speed 2.5 for walking and a truncated
            // movement_speed of 2 for scripted moves. Columns 11 to 13 are level and experience,
            // then paths (15 is skipped), equipment and the attack sound.
            resistance = int.Parse(arr[9], CultureInfo.InvariantCulture); move_speed = float.Parse(arr[10], CultureInfo.InvariantCulture); movement_speed = (int)float.Parse(arr[10], CultureInfo.InvariantCulture); level = int.Parse(arr[11], CultureInfo.InvariantCulture); current_experience = int.Parse(arr[12], CultureInfo.InvariantCulture); needed_experience = int.Parse(arr[13], CultureInfo.InvariantCulture); base_experience = needed_experience; animation_path_walk = arr[14]; figure_shot_path = arr[16]; model_path = arr[17]; weapon = new Equip(arr[18]); armor = new Equip(arr[19]); ring = new Equip(arr[20]); necklace = new Equip(arr[21]); attack_sound = arr[22];
            // A fixed tilt about X, applied first in Draw's world matrix before the camera-angle
            // turn.
            rot.X = -0.2f;
            sr.Close();
        }
        //! Update(GameTime gametime, PlayerIndex pIndex, Map map, Camera camera, ref Scene scene, GraphicsDevice device) overrides Sprite.cs Update, adding more effective query and movement.
        /**
         * \param gametime The game time, used to count down the step timer of the overworld player.
         * \param pIndex This is the player index of the XBox360 controller. It is passed by the main static game object.
         * \param map The current map of the game state. 
         * \param Camera The camera which controls certain factors that contribute to movements in Player.cs.
         * \param scene This scene will be check to bet true to lockout player controller when a scene has been played
         * \param device The graphics device directly passed down from the main GraphicsDeviceManager class object - Microsoft.Xna.Framework.Graphics.
         */
        public void Update(GameTime gametime,PlayerIndex pIndex,Map map, Camera camera, ref Scene scene, GraphicsDevice device)
        {
            //Movement
            timer -= gametime.ElapsedGameTime.Milliseconds;
            // Milliseconds is only the millisecond component of the elapsed time, which equals the
            // whole frame time for frames under a second. The clamp keeps the timer at 0 so
            // walking can reload it.
            if (timer < 0) { timer = 0; }
            KeyboardState kb = Keyboard.GetState();
            GamePadState pad = GamePad.GetState(pIndex);
            // Player input, collision and NPC queries run only while no scene is playing; scripted
            // moves are handled below instead.
            if (!scene.on)
            {
                // Each direction builds a probe box at pos shifted one step ahead, using a taller
                // box (24 below, 16 above) than the one rebuilt at the end. Later branches
                // overwrite earlier ones, so with several keys held only the last matching probe
                // (S, then D, A, W) is tested.
                if (kb.IsKeyDown(Keys.W) || pad.ThumbSticks.Left.Y > 0.5f)
                {
                    box_collision = new BoundingBox(pos - new Vector3(12f, 24f, 4f), pos + new Vector3(12f, 16f, 4f));
                    // Forward is -(sin, cos) times move_speed. At angle 0, W moves 2 units toward
                    // -Z, which is straight away from the camera placed at +Z below.
                    box_collision.Max.X -= move_speed * (float)Math.Sin(camera_angle);
                    box_collision.Min.X -= move_speed * (float)Math.Sin(camera_angle);
                    box_collision.Max.Z -= move_speed * (float)Math.Cos(camera_angle);
                    box_collision.Min.Z -= move_speed * (float)Math.Cos(camera_angle);
                }
                if (kb.IsKeyDown(Keys.A) || pad.ThumbSticks.Left.X < -0.5f)
                {
                    box_collision = new BoundingBox(pos - new Vector3(12f, 24f, 4f), pos + new Vector3(12f, 16f, 4f));
                    // Left is (-cos, +sin), at a right angle to forward; at angle 0, A moves the
                    // probe 2 units toward -X.
                    box_collision.Max.X -= move_speed * (float)Math.Cos(camera_angle);
                    box_collision.Min.X -= move_speed * (float)Math.Cos(camera_angle);
                    box_collision.Max.Z += move_speed * (float)Math.Sin(camera_angle);
                    box_collision.Min.Z += move_speed * (float)Math.Sin(camera_angle);
 
                }
                if (kb.IsKeyDown(Keys.D) || pad.ThumbSticks.Left.X > 0.5f)
                {
                    box_collision = new BoundingBox(pos - new Vector3(12f, 24f, 4f), pos + new Vector3(12f, 16f, 4f));
                    box_collision.Max.X += move_speed * (float)Math.Cos(camera_angle);
                    box_collision.Min.X += move_speed * (float)Math.Cos(camera_angle);
                    box_collision.Max.Z -= move_speed * (float)Math.Sin(camera_angle);
                    box_collision.Min.Z -= move_speed * (float)Math.Sin(camera_angle);
 
                }
 
                if (kb.IsKeyDown(Keys.S) || pad.ThumbSticks.Left.Y < -0.5f)
                {
                    box_collision = new BoundingBox(pos - new Vector3(12f, 24f, 4f), pos + new Vector3(12f, 16f, 4f));
                    box_collision.Max.X += move_speed * (float)Math.Sin(camera_angle);
                    box_collision.Min.X += move_speed * (float)Math.Sin(camera_angle);
                    box_collision.Max.Z += move_speed * (float)Math.Cos(camera_angle);
                    box_collision.Min.Z += move_speed * (float)Math.Cos(camera_angle);
                }
                // Right turns the angle down by 0.03 rad, about 1.7 degrees per frame. Pressing
                // both directions cancels out.
                if (kb.IsKeyDown(Keys.Right) || pad.Buttons.RightShoulder == ButtonState.Pressed || pad.ThumbSticks.Right.X > 0.5f)
                {
                    camera_angle -= 0.03f;
                }
                if (kb.IsKeyDown(Keys.Left) || pad.Buttons.LeftShoulder == ButtonState.Pressed || pad.ThumbSticks.Right.X < -0.5f)
                {
                    camera_angle += 0.03f;
                }
                // The order of the tests picks which side the player is pushed to. If a structure
                // spans Z 100 to 200 and the probe's Max.Z is 205, pos.Z becomes 206. Every
                // intersecting structure applies its own snap, so a later one can override an
                // earlier one.
                collide = false;
                foreach (Structure str in map.structures)
                {
                    if (box_collision.Intersects(str.box))
                    {
                        {
                            collide = true;
                            // 1 = left collision, 2 = right collision, 3 = bottom collision, 4 = top collision
                            if (box_collision.Max.Z >= str.box.Max.Z) { wall = 1; pos.Z = str.box.Max.Z + 6f; }
                            else if (box_collision.Min.X <= str.box.Min.X) { wall = 4; pos.X = str.box.Min.X - 12f; }
                            else if (box_collision.Min.Z <= str.box.Min.Z) { wall = 3; pos.Z = str.box.Min.Z - 6f; }
                            else if (box_collision.Max.X >= str.box.Max.X) { wall = 2; pos.X = str.box.Max.X + 12f; }
                        }
                    }
                }
                // Keeps pos at least 12 units inside the map. With map.size.X 1000, X stays in 12
                // to 988. This runs before this frame's step, so the bound is enforced again next
                // frame.
                if (pos.X < 12) { pos.X = 12; }
                if (pos.Z < 12) { pos.Z = 12; }
                if (pos.X > map.size.X - 12) { pos.X = map.size.X - 12; }
                if (pos.Z > map.size.Z - 12) { pos.Z = map.size.Z - 12; }
                // This holds whatever collide is, so the step is taken every frame. Blocking comes
                // only from the position snaps above.
                if (!collide || collide)
                {
                    if (kb.IsKeyDown(Keys.W) || pad.ThumbSticks.Left.Y > 0.5f)
                    {
                        // Same forward vector as the W probe; subtracting it moves away from the
                        // camera.
                        velocity.X = move_speed * (float)Math.Sin(camera_angle);
                        velocity.Z = move_speed * (float)Math.Cos(camera_angle);
                        pos -= velocity;
                        animation_handle = "Walk_North";
                        last_direction = "Face_North";
                        // The walk timer is reloaded only once it has run out, so while walking it
                        // cycles every step milliseconds; standing still lets it fall to 0 and
                        // stay there.
                        if (timer == 0)
                        {
                            timer = step;
                        }
                    }
                    if (kb.IsKeyDown(Keys.A) || pad.ThumbSticks.Left.X < -0.5f)
                    {
                        velocity.X = move_speed * (float)Math.Cos(camera_angle);
                        velocity.Z = move_speed * (float)Math.Sin(camera_angle);
                        // X decreases and Z increases, matching the A probe above.
                        pos.X -= velocity.X;
                        pos.Z += velocity.Z;
                        animation_handle = "Walk_West";
                        last_direction = "Face_West";
                        if (timer == 0)
                        {
                            timer = step;
                        }
                    }
                    if (kb.IsKeyDown(Keys.D) || pad.ThumbSticks.Left.X > 0.5f)
                    {
                        velocity.X = move_speed * (float)Math.Cos(camera_angle);
                        velocity.Z = move_speed*(float)Math.Sin(camera_angle);
                        // The exact opposite of the A step: +cos on X and -sin on Z.
                        pos.X += velocity.X;
                        pos.Z -= velocity.Z;
                        animation_handle = "Walk_East";
                        last_direction = "Face_East";                        
                        if (timer == 0)
                        {
                            timer = step;
                        }
                    }
                    if (kb.IsKeyDown(Keys.S) || pad.ThumbSticks.Left.Y < -0.5f)
                    {
                        velocity.X = move_speed * (float)Math.Sin(camera_angle);
                        velocity.Z = move_speed * (float)Math.Cos(camera_angle);
                        // Adds the forward vector, moving toward the camera.
                        pos.X += velocity.X;
                        pos.Z += velocity.Z;
                        animation_handle = "Walk_South";
                        last_direction = "Face_South";                       
                        if (timer == 0)
                        {
                            timer = step;
                        }
                    }
                    if (map.contains_enemies == true)
                    {
                        // The timer equals 200 only on the frame it was just reloaded (the
                        // decrement happens at the start of the next Update), so this rolls once
                        // per step cycle, giving 0 to 29.
                        if (timer == 200)
                        {
                            encounter_bingo = random_encounter.Next(30);
                        }
                    }
                }
                 //Query
                if (scene.on == false && scene.timer == 0)
                {
                    foreach (Npc npc in map.npcs)
                    {
                        if (npc.is_hidden == false && box_event.Intersects(npc.box_collision) == true)
                        {
                            // NPCs flagged activate_on_intersect start their event on contact
                            // alone; the rest need Enter or the A button while in reach.
                            if ((kb.IsKeyDown(Keys.Enter) == true || pad.Buttons.A == ButtonState.Pressed || npc.activate_on_intersect == true))
                            {
                                // The scene is passed by ref, so the caller receives the new
                                // object. If several NPCs qualify in one frame, the last in
                                // map.npcs order wins. The event chosen is the NPC's current
                                // event_group entry.
                                scene = new Scene(npc.event_array[npc.event_group]);
                                scene.timer = 300;
                            }
                        }
                    }
                }
            }
            if (scene.on)
            {
                // A MovePlayer phase applies only to the member whose name equals text_1. text_2
                // is a string of N, W, E or S letters, and each letter moves 32 world units along
                // a fixed axis regardless of camera angle.
                if (scene.header[scene.phase] == "MovePlayer" && scene.text_1[scene.phase] == name)
                {
                    if (movement_interval < 32)
                    {
                        // With movement_speed 2, each letter takes 16 frames, so "NNE" moves 64
                        // units toward -Z and then 32 toward +X. Letters other than these four add
                        // nothing to movement_interval, and a movement_speed of 0 never finishes a
                        // letter.
                        if (scene.text_2[scene.phase][movement_slot] == 'N')
                        {
                            pos.Z -= movement_speed;
                            movement_interval += movement_speed;
                            // Only the chosen animation depends on the camera angle; the position
                            // change itself uses world axes.
                            animation_handle = GetProperAnimation("Walk_North", camera_angle);
                            last_direction = GetProperAnimation("Face_North", camera_angle);
                        }
                        if (scene.text_2[scene.phase][movement_slot] == 'W')
                        {
                            pos.X -= movement_speed;
                            movement_interval += movement_speed;
                            animation_handle = GetProperAnimation("Walk_West", camera_angle);
                            last_direction = GetProperAnimation("Face_West", camera_angle);
                        }
                        if (scene.text_2[scene.phase][movement_slot] == 'E')
                        {
                            pos.X += movement_speed;
                            movement_interval += movement_speed;
                            animation_handle = GetProperAnimation("Walk_East", camera_angle);
                            last_direction = GetProperAnimation("Face_East", camera_angle);
                        }
                        if (scene.text_2[scene.phase][movement_slot] == 'S')
                        {
                            pos.Z += movement_speed;
                            movement_interval += movement_speed;
                            animation_handle = GetProperAnimation("Walk_South", camera_angle);
                            last_direction = GetProperAnimation("Face_South", camera_angle);
                        }
                    }
                    // A speed that does not divide 32 overshoots. With speed 3, a letter ends
                    // after 11 frames and 33 units.
                    if (movement_interval >= 32)
                    {
                        movement_interval += movement_speed;
                        movement_interval = 0;
                        // After the last letter, the slot goes back to 0 for the next script and
                        // done_moving signals the scene that the member has finished.
                        movement_slot++;
                        if (movement_slot > scene.text_2[scene.phase].Length - 1)
                        {
                            movement_slot = 0;
                            scene.done_moving = true;
                        }
                    }
                }
            }
            // The texture is reassigned only when the frame's texture changes, so Draw's own
            // texture check mostly finds it unchanged.
            animation_frame = animations[animation_handle].Update(gametime);
            if (current_tex != animations[animation_handle].textures[animation_frame])
            {
                current_tex = animations[animation_handle].textures[animation_frame];
            }
            // Because && binds tighter than ||, this holds when all four arrow keys are up or when
            // no D-pad direction is pressed. It then shows the facing pose at frame 0, and this
            // runs after this frame's animation update.
            if (kb.IsKeyUp(Keys.Up) && kb.IsKeyUp(Keys.Down) && kb.IsKeyUp(Keys.Left) && kb.IsKeyUp(Keys.Right) || pad.DPad.Up != ButtonState.Pressed && pad.DPad.Right != ButtonState.Pressed && pad.DPad.Left != ButtonState.Pressed && pad.DPad.Down != ButtonState.Pressed)
            {
                animation_handle = last_direction; animation_frame = 0;
            }
            // XNA's Y rotation maps (0, 80, 160) to (160 sin a, 80, 160 cos a). The camera
            // therefore sits 80 up and 160 behind, exactly opposite the forward walk direction,
            // and it orbits as camera_angle changes.
            Vector3 dir = Vector3.Transform(new Vector3(0f, 80f, 160f), Matrix.CreateRotationY(camera_angle));
            camera_pos = dir + pos;
            // Rebuilt from the final position with 16 above and below, so the next frame's probes
            // and NPC checks start from where the player ended.
            box_collision = new BoundingBox(pos - new Vector3(12f, 16f, 4f), pos + new Vector3(12f, 16f, 4f));
            box_event = new BoundingBox(pos - new Vector3(24f, 32f, 16f), pos + new Vector3(24f, 32f, 16f));
            if (map.height_info.IsOnHeightmap(pos))
            {
                // The height sample ignores pos.Y by passing 0. Outside the heightmap, the
                // previous Y is kept.
                pos.Y = map.terrainBumpiness + map.height_info.GetHeight(new Vector3(pos.X, 0.0f, pos.Z));
            }
        }
        //! Draw(SpriteBatch batch, GraphicsDeviceManager graphics, GraphicsDevice device, string effect_handle)
        /**
         * \param batch The sprite batch which sprites are added. Microsoft.Xna.Framework.Graphics.Spritebatch class object passed in reference from base engine (class).
         * \param device The gqraphics device. Microsoft.Xna.Framework.Graphics.GraphicsDevice class object passed in reference from base engine (class).
         * \param effect_handle The command that we will pass to designate the name of the file.
         */
        public void Draw(SpriteBatch batch, GraphicsDeviceManager graphics, GraphicsDevice device, string effect_handle)
        {
            // model must already be loaded; the constructor only stores model_path.
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect ef in mesh.Effects)
                {
                    // Every effect on the model must provide a Toon technique and LightDirection,
                    // World, View, Projection and Texture parameters.
                    ef.CurrentTechnique = ef.Techniques["Toon"];
                    ef.Parameters["LightDirection"].SetValue(Vector3.Up);
                    // Bone transform first, then the fixed X tilt, then the camera-angle Y turn,
                    // then translation to pos. The model turns with the camera, so the camera
                    // always sees it from the same side.
                    ef.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * Matrix.CreateRotationX(rot.X) * Matrix.CreateRotationY(camera_angle) * Matrix.CreateTranslation(pos));
                    // camera_pos comes from the last Update; before the first Update it is the
                    // zero vector.
                    ef.Parameters["View"].SetValue(Matrix.CreateLookAt(camera_pos, pos, Vector3.Up));
                    // 45-degree field of view with the aspect ratio computed in the constructor;
                    // geometry nearer than 1 or farther than 2000 units is clipped.
                    ef.Parameters["Projection"].SetValue(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspect_ratio, 1.0f, 2000.0f));
                    if (current_tex != ef.Parameters["Texture"].GetValueTexture2D()) { ef.Parameters["Texture"].SetValue(current_tex); }
                }
                // Effect parameters are still updated for a hidden member; only the draw call is
                // skipped.
                if (this.is_hidden == false)
                {
                    mesh.Draw();
                }
            }
        }
        //! public void Set(Vector3 vector) sets the vector and then the vectors of the collision boundaries
        /**
         * \param vector The vector of the new object.
         */
        public void Set(Vector3 vector)
        {
            pos = vector;
            // The box has zero size at the new position. box_event keeps its old placement until
            // the next Update rebuilds both.
            box_collision = new BoundingBox(pos, pos);
        }
        //! float CollisionCorrection(string xy, float player_pos, float velocity, BoundingBox player_box, Map map) handles the correction of the collisions of the boundaries
        /**
         * \param xy The string of "x" or "z" to designate which line the collision system is running on.
         * \param player_pos The input and output location where the player will land on either the x or z axis.
         * \param velocity The factor by which to extend or diminish the source vector in either the x or z axis.
         * \param player_box The collision boundary of the player, this is what will be colliding with all the objects in the Structure list of the map.
         * \param map The current map.
         */
        public float CollisionCorrection(string xy, float player_pos, float velocity, BoundingBox player_box, Map map)
        {
            // Resets the shared collide field. The collide == false test below means only the
            // first intersecting structure in map order is handled.
            collide = false;
            foreach (Structure str in map.structures)
            {
                if (collide == false && player_box.Intersects(str.box))
                {
                    collide = true;
                    // The value is pushed away from the structure's centre: with str.pos.X 100,
                    // player_pos 95 and velocity 2 the result is 93. At exactly the centre, or for
                    // an xy other than "x" or "z", it comes back unchanged.
                    if (xy == "x" && player_pos < str.pos.X) { player_pos -= velocity; } 
                    if (xy == "x" && player_pos > str.pos.X) { player_pos += velocity; }
                    if (xy == "z" && player_pos < str.pos.Z) { player_pos -= velocity; }
                    if (xy == "z" && player_pos > str.pos.Z) { player_pos += velocity; }
                }
            }
            return player_pos;
        }
        //! Attack(int source, float side, float target, ref List<Enemy> enemies, ref List<Player> players) is the basic attack of the player.
        /**
         * \param source The index of the source of the attack
         * \param side Determines if it is attacking a player or enemy. 1 = Player, 0 = Enemy.
         * \param target Determines the target of the attack and is the index of the target.
         * \param enemies The current enemies in play, the function will determine who it is attacking. 
         * \param players Same as the enemy party, except for it uses the Player List.
         */
        public int Attack(int source, float side, float target, ref  List<Enemy> enemies, ref List<Player> players)
        {
            // source always indexes players, whichever member calls this. target is a float cast
            // to int, so 1.9 selects index 1. A side other than exactly 0 or 1 changes nothing and
            // returns 0.
            int damage = 0;
            // side == 1 targets players[target] and side == 0 targets enemies[target]; source
            // always indexes players. Attack = base + weapon + bonus + base*portion, truncated.
            // Example: 20 + 5 + 0 + (int)(20 * 0.1) = 27 against 10 + 3 + 0 + (int)(10 * 0.2) = 15
            // gives 12. Damage never goes below 0.
            if (side == 1) { damage = (players[source].base_attack + players[source].weapon.stat_bonus + players[source].bonusAttack + (int)(players[source].base_attack * players[source].portionAttack)) - (players[(int)target].base_defense + players[(int)target].armor.stat_bonus + players[(int)target].bonusDefense + (int)(players[(int)target].base_defense * players[(int)target].portionDefense)); if (damage < 0) { damage = 0; } players[(int)target].hp -= damage; if (players[(int)target].hp <= 0) { players[(int)target].hp = 0; players[(int)target].bad_status = "KO"; } }
            // Enemy defense has no armor term. The returned value is the full damage even when the
            // target had less HP; a target at 5 HP hit for 12 ends at 0, is marked KO, and 12 is
            // returned.
            if (side == 0) { damage = (players[source].base_attack + players[source].weapon.stat_bonus + players[source].bonusAttack + (int)(players[source].base_attack * players[source].portionAttack)) - (enemies[(int)target].base_defense + enemies[(int)target].bonusDefense + (int)(enemies[(int)target].base_defense * enemies[(int)target].portionDefense)); if (damage < 0) { damage = 0; } enemies[(int)target].hp -= damage; if (enemies[(int)target].hp <= 0) { enemies[(int)target].hp = 0; enemies[(int)target].bad_status = "KO"; } }
            return damage;
        }
        //! LevelUp(List<Magick> magicks, List<Tech> techs, GraphicsDevice device) level ups the player, adding new attacks based on level, stat bonuses, and levels player up.
        /**
         * \param magicks The list of magicks that you want to add to. The player in question, if applicable, will learn the magick's shot off of this.
         * \param techs The list of techs that you want to add to. The player in question, if applicable, will learn this tech off of this.
         * \param device The graphics device that will be used to compute the magicks and techs, if applicable.
         */
        public void LevelUp(List<Magick> magicks, List<Tech> techs, GraphicsDevice device)
        {
            // Level 99 is the cap; at 99 this call changes nothing. Each call raises the level by
            // one at most, so each exact-level check below can fire only once per level passed.
            if (level < 99)
            {
                #region Riel
                // Branches match the database name exactly. A member whose name matches none keeps
                // its level and stats, but still gets a new needed_experience below.
                if (name == "Riel Gevant")
                {
                    // Every branch refills hp and mp to the new maxima, so levelling up also fully
                    // heals.
                    level++; max_hp += 10; hp = max_hp; max_mp += 5; mp = max_mp; base_attack += 6; base_defense += 3; s_attack += 6; s_defense += 3; level_up = true;

                    #region Techs
                    // Techs are learned only on reaching these exact levels; a member loaded
                    // already above a threshold does not get earlier ones here.
                    if (level == 3)
                    {
                        techs.Add(new Tech("Flame Slash",device));
                    }
                    if (level == 4)
                    {
                        techs.Add(new Tech("Aqua Slash",device));
                    }
                    if (level == 6)
                    {
                        techs.Add(new Tech("Recovery",device));
                    }
                    if (level == 8)
                    {
                        techs.Add(new Tech("Wind Slash",device));
                    }
                    if (level == 10)
                    {
                        techs.Add(new Tech("Earth Slash",device));
                    }
                    if (level == 12)
                    {
                        techs.Add(new Tech("Burst Cut",device));
                    }
                    if (level == 14)
                    {
                        techs.Add(new Tech("Inferno Cut",device));
                    }
                    if (level == 16)
                    {
                        techs.Add(new Tech("Typhoon Cut",device));
                    }
                    if (level == 18)
                    {
                        techs.Add(new Tech("Twister Cut",device));
                    }
                    if (level == 20)
                    {
                        techs.Add(new Tech("Miracle Gift",device));
                    }
                    if (level == 22)
                    {
                        techs.Add(new Tech("Sunder Cut",device));
                    }
                    if (level == 24)
                    {
                        techs.Add(new Tech("Chakra Blade",device));
                    }
                    if (level == 26)
                    {
                        techs.Add(new Tech("Hell Blade",device));
                    }
                    if (level == 27)
                    {
                        techs.Add(new Tech("Tsunami Blade",device));
                    }
                    if (level == 29)
                    {
                        techs.Add(new Tech("Storm Blade",device));
                    }
                    if (level == 30)
                    {
                        techs.Add(new Tech("Seismic Blade",device));
                    }
                    #endregion

                }
                #endregion

                #region Angel
                if (name == "Angel")
                {
                    // This growth trades some HP and attack for more MP and special stats than the
                    // branch above: +8 HP, +6 MP and +7 special attack per level against +10, +5
                    // and +6.
                    level++; max_hp += 8; hp = max_hp; max_mp += 6; mp = max_mp; base_attack += 5; base_defense += 3; s_attack += 7; s_defense += 5; level_up = true;

                    #region Techs
                    if (level == 3)
                    {
                        techs.Add(new Tech("Aura Boost",device));
                    }
                    if (level == 7)
                    {
                        techs.Add(new Tech("Speed Boost",device));
                    }
                    if (level == 11)
                    {
                        techs.Add(new Tech("Healing Boost",device));
                    }
                    if (level == 14)
                    {
                        techs.Add(new Tech("Power Boost",device));
                    }
                    if (level == 16)
                    {
                        techs.Add(new Tech("Spark Boost",device));
                    }
                    if (level == 18)
                    {
                        techs.Add(new Tech("Relaxing Boost",device));
                    }
                    if (level == 20)
                    {
                        techs.Add(new Tech("Armor Gain",device));
                    }
                    if (level == 21)
                    {
                        techs.Add(new Tech("Aura Gain",device));
                    }
                    if (level == 23)
                    {
                        techs.Add(new Tech("Speed Gain",device));
                    }
                    if (level == 25)
                    {
                        techs.Add(new Tech("Healing Gain",device));
                    }
                    if (level == 27)
                    {
                        techs.Add(new Tech("Power Gain",device));
                    }
                    if (level == 29)
                    {
                        techs.Add(new Tech("Spark Gain",device));
                    }
                    if (level == 30)
                    {
                        techs.Add(new Tech("Relaxing Gain",device));
                    }
                    #endregion

                    #region Magicks
                    // Magicks are added to the list passed in, built with the same device as the
                    // techs.
                    if (level == 5)
                    {
                        magicks.Add(new Magick("Wind Scythe",device));
                    }
                    if (level == 10)
                    {
                        magicks.Add(new Magick("Healing Wind",device));
                    }
                    if (level == 15)
                    {
                        magicks.Add(new Magick("Twister Scythe",device));
                    }
                    if (level == 19)
                    {
                        magicks.Add(new Magick("Healing Current",device));
                    }
                    if (level == 24)
                    {
                        magicks.Add(new Magick("Storm Scythe",device));
                    }
                    #endregion

                }
                #endregion

                #region Rinch
                if (name == "Rinch Valfor")
                {
                    // The highest MP and special-attack growth of the four branches; over ten
                    // levels this adds 80 max MP and 80 s_attack.
                    level++; max_hp += 6; hp = max_hp; max_mp += 8; mp = max_mp; base_attack += 4; base_defense += 2; s_attack += 8; s_defense += 4; level_up = true;

                    #region Techs
                    if (level == 3)
                    {
                        techs.Add(new Tech("Poison Stab",device));
                    }
                    if (level == 7)
                    {
                        techs.Add(new Tech("Weaken Bat",device));
                    }
                    if (level == 11)
                    {
                        techs.Add(new Tech("Grav Spike",device));
                    }
                    if (level == 15)
                    {
                        techs.Add(new Tech("Drain Bat",device));
                    }
                    if (level == 19)
                    {
                        techs.Add(new Tech("Freeze Spike",device));
                    }
                    if (level == 23)
                    {
                        techs.Add(new Tech("Staff Bang",device));
                    }
                    if (level == 27)
                    {
                        techs.Add(new Tech("Poison Stab+",device));
                    }
                    if (level == 31)
                    {
                        techs.Add(new Tech("Weaken Bat+",device));
                    }
                    if (level == 35)
                    {
                        techs.Add(new Tech("Drain Bat+",device));
                    }
                    if (level == 39)
                    {
                        techs.Add(new Tech("Staff Flash",device));
                    }
                    #endregion

                    #region Magicks
                    // The first magick comes at level 2, so a single level-up from 1 already adds
                    // one.
                    if (level == 2)
                    {
                        magicks.Add(new Magick("Poison Mist",device));
                    }
                    if (level == 5)
                    {
                        magicks.Add(new Magick("Earth Quake",device));
                    }
                    if (level == 8)
                    {
                        magicks.Add(new Magick("Paralyze Gas",device));
                    }
                    if (level == 11)
                    {
                        magicks.Add(new Magick("Weaken Gas",device));
                    }
                    if (level == 13)
                    {
                        magicks.Add(new Magick("Inferno Blast",device));
                    }
                    if (level == 16)
                    {
                        magicks.Add(new Magick("Slow Fog",device));
                    }
                    if (level == 19)
                    {
                        magicks.Add(new Magick("Sunder Quake",device));
                    }
                    if (level == 22)
                    {
                        magicks.Add(new Magick("Drain Mist",device));
                    }
                    if (level == 25)
                    {
                        magicks.Add(new Magick("Freeze Mist",device));
                    }
                    if (level == 28)
                    {
                        magicks.Add(new Magick("Hell Blast",device));
                    }
                    if (level == 31)
                    {
                        magicks.Add(new Magick("Poison Mist+",device));
                    }
                    if (level == 34)
                    {
                        magicks.Add(new Magick("Seismic Quake",device));
                    }
                    if (level == 37)
                    {
                        magicks.Add(new Magick("Weaken Gas+",device));
                    }
                    if (level == 40)
                    {
                        magicks.Add(new Magick("Drain Mist+",device));
                    }
                    #endregion

                }
                #endregion

                #region Sarah
                if (name == "Sarah Triston")
                {
                    // Over ten levels this adds 90 max HP and 50 base attack.
                    level++; max_hp += 9; hp = max_hp; max_mp += 4; mp = max_mp; base_attack += 5; base_defense += 3; s_attack += 6; s_defense += 3; level_up = true;

                    #region Techs
                    if (level == 3)
                    {
                        techs.Add(new Tech("Wing Tamer",device));
                    }
                    if (level == 5)
                    {
                        techs.Add(new Tech("Fin Tamer",device));
                    }
                    if (level == 7)
                    {
                        techs.Add(new Tech("Fang Tamer",device));
                    }
                    if (level == 9)
                    {
                        techs.Add(new Tech("Scale Tamer",device));
                    }
                    if (level == 11)
                    {
                        techs.Add(new Tech("Thorax Tamer",device));
                    }
                    if (level == 13)
                    {
                        techs.Add(new Tech("Leaf Tamer",device));
                    }
                    if (level == 15)
                    {
                        techs.Add(new Tech("Vital Shot",device));
                    }
                    if (level == 16)
                    {
                        techs.Add(new Tech("Wing Ripper",device));
                    }
                    if (level == 18)
                    {
                        techs.Add(new Tech("Fin Ripper",device));
                    }
                    if (level == 20)
                    {
                        techs.Add(new Tech("Fang Ripper",device));
                    }
                    if (level == 22)
                    {
                        techs.Add(new Tech("Scale Ripper",device));
                    }
                    if (level == 24)
                    {
                        techs.Add(new Tech("Thorax Ripper",device));
                    }
                    if (level == 26)
                    {
                        techs.Add(new Tech("Leaf Ripper",device));
                    }
                    if (level == 28)
                    {
                        techs.Add(new Tech("Mortal Shot",device));
                    }
                    if (level == 29)
                    {
                        techs.Add(new Tech("Wing Blitz",device));
                    }
                    if (level == 31)
                    {
                        techs.Add(new Tech("Fin Blitz",device));
                    }
                    if (level == 33)
                    {
                        techs.Add(new Tech("Fang Blitz",device));
                    }
                    if (level == 35)
                    {
                        techs.Add(new Tech("Scale Blitz",device));
                    }
                    if (level == 37)
                    {
                        techs.Add(new Tech("Thorax Blitz",device));
                    }
                    if (level == 39)
                    {
                        techs.Add(new Tech("Leaf Blitz",device));
                    }
                    if (level == 40)
                    {
                        techs.Add(new Tech("Head Shot",device));
                    }
                    #endregion

                    #region Magicks
                    if (level == 2)
                    {
                        magicks.Add(new Magick("Cure Poison",device));
                    }
                    if (level == 5)
                    {
                        magicks.Add(new Magick("Cure Paralyze",device));
                    }
                    if (level == 8)
                    {
                        magicks.Add(new Magick("Cure Freeze",device));
                    }
                    if (level == 11)
                    {
                        magicks.Add(new Magick("Water Blast",device));
                    }
                    if (level == 15)
                    {
                        magicks.Add(new Magick("Cure Slow",device));
                    }
                    if (level == 18)
                    {
                        magicks.Add(new Magick("Cure Weaken",device));
                    }
                    if (level == 21)
                    {
                        magicks.Add(new Magick("Cure Drain",device));
                    }
                    if (level == 24)
                    {
                        magicks.Add(new Magick("Typhoon Blast",device));
                    }
                    if (level == 28)
                    {
                        magicks.Add(new Magick("Cure Poison+",device));
                    }
                    if (level == 31)
                    {
                        magicks.Add(new Magick("Cure Weaken+",device));
                    }
                    if (level == 34)
                    {
                        magicks.Add(new Magick("Cure Drain+",device));
                    }
                    if (level == 38)
                    {
                        magicks.Add(new Magick("Tsunami Blast",device));
                    }
                    #endregion
                }
                #endregion            
                // The integer part is computed first. With base_experience 100, a new level 3 and
                // needed_experience 150: 100 * 3 / 2 = 150, plus 150 * 1.13 = 169.5, truncated to
                // 319. current_experience is not changed here.
                needed_experience = (int)(base_experience * level/2 + needed_experience * 1.13f);
            }
        }
        //! void Save() saves the class object to External Memory.
        public void Save()
        {
            // CreateDirectory does nothing when Data already exists.
            Directory.CreateDirectory("Data/"); //creates the path if it does not exist.
            // The file name comes from the member's name, so each member has its own file and
            // saving again replaces it.
            FileInfo file = new FileInfo("Data/Player_"+name+".tea");
            StreamWriter sw = file.CreateText();
            // Sixteen lines in a fixed order that Load reads back identically: name, four HP/MP
            // values, level, two experience values, bad_status, four equipment names, party_slot,
            // move_speed, move_delay and figure_shot_path.
            sw.WriteLine(name);
            sw.WriteLine(hp);
            sw.WriteLine(max_hp);
            sw.WriteLine(mp);
            sw.WriteLine(max_mp);
            sw.WriteLine(level);
            sw.WriteLine(current_experience);
            sw.WriteLine(needed_experience);
            sw.WriteLine(bad_status);
            for (int i = 0; i <= 3; i++)
            {
                sw.WriteLine(equipment_name[i]);
            }
            sw.WriteLine(party_slot);
            // Written with the current culture, and Load parses it the same way, unlike the
            // constructor's invariant parsing.
            sw.WriteLine(move_speed);
            sw.WriteLine(move_delay);
            sw.WriteLine(figure_shot_path);
            // Closing flushes the buffered lines to disk.
            sw.Close();
        }
        //! void Load() loads the class object for later usage.
        public void Load()
        {
            // The path uses the name already held, so the member must have a name (set by the
            // constructor) before Load. The name is then overwritten from the file's first line.
            StreamReader sr = File.OpenText("Data/Player_" + name + ".tea");
            name = sr.ReadLine();
            // The file must keep Save's line order; a line out of place or missing makes one of
            // these parses throw.
            hp = int.Parse(sr.ReadLine());
            max_hp = int.Parse(sr.ReadLine());
            mp = int.Parse(sr.ReadLine());
            max_mp = int.Parse(sr.ReadLine());
            level = int.Parse(sr.ReadLine());
            current_experience = int.Parse(sr.ReadLine());
            needed_experience = int.Parse(sr.ReadLine());
            bad_status = sr.ReadLine();
            for (int i = 0; i <= 3; i++)
            {
                // Only the names are restored; the weapon, armor, ring and necklace objects are
                // left as they were.
                equipment_name[i] = sr.ReadLine();
            }
            party_slot = int.Parse(sr.ReadLine());
            move_speed = float.Parse(sr.ReadLine());
            move_delay = int.Parse(sr.ReadLine());
            // Only the path is restored; the figure_shot texture is not loaded here.
            figure_shot_path = sr.ReadLine();
            sr.Close();
        }

    }
//EOC
}
