/*
 * Drives a map npc that walks either a letter route from its database row or a path given by a
 * cutscene phase, and renders it as a textured model. Update moves it in 32-unit steps, picks the
 * walk or facing animation, advances the frame, rebuilds the collision box and sets the height
 * from the terrain. Draw then uses the texture that Update chose. Scene progress is shared through
 * the scene's phase arrays and its done_moving flag.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace TEA {
    public class Npc : Sprite {
        #region Variables (23)
        /// <summary>
        /// For example, a route "NNEX" becomes "N", "N", "E", "X".
        /// </summary>
        public string[] movement; // sequence of movement info split into an array
        public int index; // npc number when pulled from dictionary
        public Vector2 screen_pos; // position on screen
        public Vector2 size; // width and height
        public Vector3 collision; // dimensions for determining the x,y,z collision boundaries
        public bool is_moving; // checks to see if npc is actively moving from a scene
        public bool done_moving; // checks to see if an npc is done moving from a scene
        public string event_handler; // mode handle telling the engine what to do when the npc intersects
        public string[] event_array; // holds arguments from the above event handler
        public int event_group; // used in conjuntion with the event_array if multiple calls need to be made
        public bool activate_on_intersect; // should the npc's event trip when its bounding box intersects the player's
        /// <summary>
        /// When true, Draw keeps each effect's current technique instead of forcing the toon
        /// technique.
        /// </summary>
        public bool has_effect;
        #endregion

        #region Methods (3)

        // Public Methods (3) 

        /// <summary>
        /// process npc actions
        /// </summary>
        public void Update(Player player, GameTime gametime, Scene scene, Map map, GraphicsDevice device)
        {
            // Outside a scene the npc walks its own route: each letter is one 32-unit step covered
            // at movement_speed units per update, so speed 4 takes 8 updates. While collide is set
            // no progress is made, and an "X" slot is never left here, so the route halts on its
            // first X.
            if (!scene.on)
            {
                if (movement_interval < 32 && !collide && movement[movement_slot] != "X")
                {
                    // N and S move along Z (minus and plus), W and E along X, and last_direction
                    // keeps the matching facing for when walking stops.
                    if (movement[movement_slot] == "N")
                    {
                        pos.Z -= movement_speed;
                        movement_interval += movement_speed;
                        animation_handle = GetProperAnimation("Walk_North", player.camera_angle);
                        last_direction = GetProperAnimation("Face_North", player.camera_angle);
                    }
                    if (movement[movement_slot] == "W")
                    {
                        pos.X -= movement_speed;
                        movement_interval += movement_speed;
                        animation_handle = GetProperAnimation("Walk_West", player.camera_angle);
                        last_direction = GetProperAnimation("Face_West", player.camera_angle);
                    }
                    if (movement[movement_slot] == "E")
                    {
                        pos.X += movement_speed;
                        movement_interval += movement_speed;
                        animation_handle = GetProperAnimation("Walk_East", player.camera_angle);
                        last_direction = GetProperAnimation("Face_East", player.camera_angle);
                    }
                    if (movement[movement_slot] == "S")
                    {
                        pos.Z += movement_speed;
                        movement_interval += movement_speed;
                        animation_handle = GetProperAnimation("Walk_South", player.camera_angle);
                        last_direction = GetProperAnimation("Face_South", player.camera_angle);
                    }

                    // A null slot is passed over: the step count resets and the slot moves on,
                    // wrapping to the start.
                    if (movement[movement_slot] == null)
                    {
                        movement_interval = 0;
                        movement_slot++;
                        if (movement_slot > movement.Length - 1)
                        {
                            movement_slot = 0;
                        }
                    }
                }

                // After a full step the count resets and the next letter is taken, wrapping so the
                // route loops. With "NS" and speed 4 the npc goes north for 8 updates, then south
                // for 8, then repeats.
                if (movement_interval >= 32)
                {
                    movement_interval += movement_speed;
                    movement_interval = 0;
                    movement_slot++;
                    if (movement_slot > movement.Length - 1)
                    {
                        movement_slot = 0;
                    }
                }
            }
            if (scene.on)
            {
                // Only a MoveNpc phase that names this npc in text_1 moves it; text_2 for that
                // phase holds the path, read one character per slot.
                if (scene.header[scene.phase] == "MoveNpc" && scene.text_1[scene.phase] == name)
                {
                    // The path is walked from its first letter, whatever slot the npc's own route
                    // was on.
                    if (!is_moving)
                        movement_slot = 0;
                    is_moving = true;
                    if (movement_interval < 32)
                    {
                        if (collide || !collide) // for testing
                        {
                            // Uses the same direction mapping as the free route; any other
                            // character adds nothing to movement_interval, so the npc stays on it
                            // for the rest of the phase.
                            if (scene.text_2[scene.phase][movement_slot] == 'N')
                            {
                                pos.Z -= movement_speed;
                                movement_interval += movement_speed;
                                animation_handle = GetProperAnimation("Walk_North", player.camera_angle);
                                last_direction = GetProperAnimation("Face_North", player.camera_angle);
                            }
                            if (scene.text_2[scene.phase][movement_slot] == 'W')
                            {
                                pos.X -= movement_speed;
                                movement_interval += movement_speed;
                                animation_handle = GetProperAnimation("Walk_West", player.camera_angle);
                                last_direction = GetProperAnimation("Face_West", player.camera_angle);
                            }
                            if (scene.text_2[scene.phase][movement_slot] == 'E')
                            {
                                pos.X += movement_speed;
                                movement_interval += movement_speed;
                                animation_handle = GetProperAnimation("Walk_East", player.camera_angle);
                                last_direction = GetProperAnimation("Face_East", player.camera_angle);
                            }
                            if (scene.text_2[scene.phase][movement_slot] == 'S')
                            {
                                pos.Z += movement_speed;
                                movement_interval += movement_speed;
                                animation_handle = GetProperAnimation("Walk_South", player.camera_angle);
                                last_direction = GetProperAnimation("Face_South", player.camera_angle);
                            }
                        }
                    }
                    if (movement_interval >= 32)
                    {
                        movement_interval += movement_speed;
                        movement_interval = 0;
                        movement_slot++;
                        // After the last character the slot returns to 0 and both the scene's and
                        // the npc's done_moving flags are set; neither flag is cleared in this
                        // method.
                        if (movement_slot > scene.text_2[scene.phase].Length - 1)
                        {
                            movement_slot = 0;
                            scene.done_moving = true;
                            done_moving = true;
                        }
                    }
                }
            }
            if (scene.on)
            {
                // Any other phase header clears is_moving, so the next MoveNpc phase for this npc
                // starts its path from the first character again.
                if (scene.header[scene.phase] != "MoveNpc")
                {
                    is_moving = false;
                }
            }

            #region Movement
            // The current animation advances by game time, and the texture is swapped only when
            // the frame's texture differs.
            animation_frame = animations[animation_handle].Update(gametime);

            if (current_tex != animations[animation_handle].textures[animation_frame])
            {
                current_tex = animations[animation_handle].textures[animation_frame];
            }

            // The branches are checked in order, so is_moving takes precedence. The handle set
            // here is the one the next update's animation step uses, and it replaces any walk
            // handle chosen above.
            if (is_moving)
            {
                animation_handle = GetProperAnimation(last_direction, player.camera_angle);
                animation_handle = last_direction;
                animation_frame = 0;
            }
            else if (scene.on && scene.done_moving)
            {
                animation_handle = last_direction;
            }
            else if (scene.on && movement[movement_slot] != "X")
            {
                animation_handle = last_direction;
            }
            else if (scene.on && !done_moving && movement[movement_slot] == "X")
            {
                animation_handle = GetProperAnimation(last_direction, player.camera_angle);
            }
            else if (!scene.on)
            {
                // Outside a scene the facing is passed through GetProperAnimation with the current
                // camera angle.
                animation_handle = GetProperAnimation(last_direction, player.camera_angle);
            }
            else
            {
                animation_handle = last_direction;
            }

            // The box is centred on pos with collision as half-extents, so collision (16,16,16) at
            // (100,0,50) spans (84,-16,34) to (116,16,66).
            box_collision = new BoundingBox(pos - collision, pos + collision);

            // Height is taken from the map, plus terrainBumpiness, only while the npc is over the
            // heightmap; elsewhere Y keeps its last value.
            if (map.height_info.IsOnHeightmap(pos))
            {
                pos.Y = map.terrainBumpiness + map.height_info.GetHeight(new Vector3(pos.X, 0, pos.Z));
            }
            #endregion
        }

        /// <summary>
        /// draw the sprites
        /// </summary>
        public void Draw(GraphicsDeviceManager graphics, Player player, string effect_handle)
        {
            // Each mesh is placed by its parent bone, tilted by rot.X, turned about Y by the
            // player's camera angle and moved to pos, and the view looks from the player's camera
            // position to the player.
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect currenteffect in mesh.Effects)
                {
                    if (!has_effect)
                    {
                        currenteffect.CurrentTechnique = currenteffect.Techniques["Toon"];
                    }

                    currenteffect.Parameters["LightDirection"].SetValue(Vector3.Up);
                    currenteffect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * Matrix.CreateRotationX(rot.X) * Matrix.CreateRotationY(player.camera_angle) * Matrix.CreateTranslation(pos));
                    currenteffect.Parameters["View"].SetValue(Matrix.CreateLookAt(player.camera_pos, player.pos, Vector3.Up));
                    currenteffect.Parameters["Projection"].SetValue(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspect_ratio, 1.0f, 2000));

                    // The texture parameter is set only when it differs from the one Update
                    // picked.
                    if (current_tex != currenteffect.Parameters["Texture"].GetValueTexture2D())
                    {
                        currenteffect.Parameters["Texture"].SetValue(current_tex);
                    }
                }
                // A hidden npc still gets its effect parameters set, but its meshes are not drawn.
                if (!is_hidden)
                {
                    mesh.Draw(); // draws the npcs
                }
            }
        }

        /// <summary>
        /// Initialize npcs
        /// </summary>
        public Npc(string handle, GraphicsDevice device, Vector3 position, Vector3 event_box) {
            aspect_ratio = (float)device.Viewport.Width / device.Viewport.Height;
            pos = position;
            // event_box becomes the half-extents used for the collision box in Update.
            collision = event_box;
            StreamReader r = new StreamReader("Database/Npc.txt");
            string[] line = r.ReadLine().Split('\t');
            // The first row of Database/Npc.txt whose first column equals handle is used; with no
            // match, ReadLine returns null at end of file and Split throws.
            while (line[0] != handle) {
                line = r.ReadLine().Split('\t');
            }
            name = line[0];
            max_movement_cycle = 7;
            movements = line[1];
            movement = new string[movements.Length];
            // Makes one string per character of the route column, so the route length sets how
            // many slots the npc cycles through.
            for (int n = 0; n < movement.Length; n++) {
                movement[n] = movements.Substring(n, 1);
            }
            movement_slot = 0;
            movement_speed = int.Parse (line[2], System.Globalization.CultureInfo.InvariantCulture);
            size = new Vector2(int.Parse (line[3], System.Globalization.CultureInfo.InvariantCulture), int.Parse (line[4], System.Globalization.CultureInfo.InvariantCulture));
            // Columns 5 to 7 are kept as the event arguments, starting at group 0.
            event_array = new string[] { line[5], line[6], line[7] };
            event_group = 0;
            activate_on_intersect = Boolean.Parse(line[8]);
            animation_path_walk = line[9];
            // An empty column 10 makes the npc start facing south. Otherwise the column names the
            // starting animation and facing, which Update then looks up among the keys added
            // below.
            if (line[10] == "" || line[10] == null) {
                animation_handle = "Face_South";
                last_direction = "Face_South";
            }
            else {
                animation_handle = line[10];
                last_direction = line[10];
            }
            r.Close();

            // Frames are 32 pixels scaled by 2, so each cell is 64x64. The sheet rows are south at
            // y 0, east at 64, north at 128 and west at 192, and each direction's Face and Walk
            // entries share a row.
            int animation_scale = 2;

            animations.Add("Face_South", new Animation("South", false, 120, new Vector2(0, 0), new Vector2(32 * animation_scale, 32 * animation_scale), 0, device));
            animations.Add("Face_East", new Animation("East", false, 120, new Vector2(0, 32 * animation_scale), new Vector2(32 * animation_scale, 32 * animation_scale), 0, device));
            animations.Add("Face_North", new Animation("North", false, 120, new Vector2(0, 32 * animation_scale * 2), new Vector2(32 * animation_scale, 32 * animation_scale), 0, device));
            animations.Add("Face_West", new Animation("West", false, 120, new Vector2(0, 32 * animation_scale * 3), new Vector2(32 * animation_scale, 32 * animation_scale), 0, device));
            animations.Add("Walk_South", new Animation("South", true, 120, new Vector2(0, 0), new Vector2(32 * animation_scale, 32 * animation_scale), 3, device));
            animations.Add("Walk_East", new Animation("East", true, 120, new Vector2(0, 32 * animation_scale), new Vector2(32 * animation_scale, 32 * animation_scale), 3, device));
            animations.Add("Walk_North", new Animation("North", true, 120, new Vector2(0, 32 * animation_scale * 2), new Vector2(32 * animation_scale, 32 * animation_scale), 3, device));
            animations.Add("Walk_West", new Animation("West", true, 120, new Vector2(0, 32 * animation_scale * 3), new Vector2(32 * animation_scale, 32 * animation_scale), 3, device));
            rot.X = -.2f;
        }

        /// <summary>
        /// Only logs when the garbage collector reclaims the npc.
        /// </summary>
        ~Npc() {
            System.Console.WriteLine("Npc Destroyed");
        }

        #endregion
    }
}
