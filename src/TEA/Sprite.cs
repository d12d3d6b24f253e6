/*
 * Holds the data shared by map and battle characters, maps a facing direction through the camera's
 * rotation, and switches status effects on and off. StarShip builds on that data to make a
 * top-down shooter player: Update reads input, moves and clamps pos, fires bullets on a cooldown
 * and copies pos into the playerShip Structure. Draw then renders bullets and the model from that
 * Structure, so Update has to run before Draw each frame for the model to sit where the ship is.
 * Powerup reuses the StarShip fields for a pickup that drifts along +Z. When its box_collision
 * meets the player's box_collision, the pickup hands over its weapon and sets isDone.
 */
using System;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using System.Collections.Generic;
using System.Xml.Serialization;
using StarCross;

namespace TEA
{
    /// <summary>
    /// Mostly a public field bag; only the three methods below act on the fields, and StarShip and
    /// Powerup rely on pos, rot, hp, max_hp, movement_speed, timer and box_collision from here.
    /// </summary>
    public class Sprite
    {
        //movement
        public string movements;
        public int max_movement_cycle;
        public int movement_speed, bonusMove;
        public float portionMove;
        public float movement_speedF;
        public int movement_interval, movement_slot;

        public Vector3 pos, rot;

        public float aspect_ratio;

        public Vector3 battle_pos;

        public int[] frames = new int[4];

       

        //animation
        public string
            animation_path_walk;

        public string animation_handle, last_direction;
        
        /// <summary>
        /// XmlSerializer skips both lookup tables, so an instance built by deserialization gets the
        /// empty dictionaries from the field initializers.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, Animation> animations = new Dictionary<string, Animation>();
        [XmlIgnore]
        public Dictionary<string, List <Texture2D>> textures = new Dictionary<string, List<Texture2D>>();
        public Texture2D animation_tex_walk;
        public Texture2D temp_tex_walk;

        //model

        public Model model;
        public string model_path;

        public Model battle_model;
        public string battle_model_path;

        //textures

        public Texture2D 
            sprite_sheet,
            battle_sheet,
            current_tex;

        public Rectangle source;


        //stats

        public int party_slot;

        public string name;
        
        public int hp, max_hp, bonusHp;
        public float portionHp;
        public int mp, max_mp, bonusMp;
        public float portionMp;
        public int base_attack, bonusAttack;
        public float portionAttack;
		public int base_defense, bonusDefense;
		public float portionDefense;
		public int s_attack, bonusSattack;
		public float portionSattack;
		public int s_defense, bonusSdefense;
        public float portionSdefense;

        public int animation_row, animation_frame;
        public int timer, attack_timer, combo_timer;
        
        public string bad_status;
        
        public int resistance;

        public string status;

        public Rectangle collision;

        public bool collide;

        public int collide_delay;

        /// <summary>
        /// StarShip and Powerup rebuild this box from pos every Update, and Powerup.Update tests
        /// the two boxes against each other.
        /// </summary>
        public BoundingBox box_collision;

        public Matrix matrix;

        public bool is_hidden;
        
        /// <summary>
        /// Static, so it is shared by every sprite and holds the normalized rotation from whichever
        /// call to GetProperAnimation ran last.
        /// </summary>
        public static float gameRot;
        public List<StatusEffect> statuses = new List<StatusEffect>();
        public List<string> statusFx = new List<string>();

        /// <summary>
        /// Turns a suggested Walk_ or Face_ direction by the quarter-turn sector that the rotation
        /// falls in, so the sprite faces the right way relative to the camera; any other name is
        /// returned unchanged.
        /// </summary>
        public string GetProperAnimation(string suggested_animation, float rotation)
        {
            // Angle of ranges for each direction. The unit of angle is radian.
            float[] startingAngle = new float[4];
            float[] endingAngle = new float[4];
            // Four sectors, each 1.575 wide, centred on 0, 1.575, 3.15 and 4.725; bounds are
            // exclusive at the start and inclusive at the end, so a value never falls in two
            // sectors.
            startingAngle[0] = -0.7875f;
            endingAngle[0] = 0.7875f;
            startingAngle[1] = 0.7875f;
            endingAngle[1] = 2.3625f;
            startingAngle[2] = 2.3625f;
            endingAngle[2] = 3.9375f;
            startingAngle[3] = 3.9375f;
            endingAngle[3] = 5.5125f;
            //

            // When the angle exceeds 360,
            if (rotation >= 0)
            {
                // Strips whole multiples of 6.3, so 7.0 becomes 0.7, which lands in sector 0 and
                // keeps the suggested direction.
                rotation -= (int)(rotation / 6.3f) * 6.3f;
            }
            // Negative.
            else
            {
                // A cast toward zero leaves a negative remainder, e.g. -1.0 stays -1.0 and the
                // next line makes it 5.3, sector 3; -7.0 becomes -0.7 and then 5.6.
                rotation -= (int)(rotation / 6.3f) * 6.3f;
                rotation = 6.3f + rotation;
            }
            // Values between 5.5125 and 6.3, such as the 5.6 above, match no sector, and the
            // suggested name is returned as is.
            Sprite.gameRot = rotation;
            // Only one of the blocks below can match, because suggested_animation itself is never
            // changed; later sector tests only overwrite curr_anim.
            string curr_anim = suggested_animation;
            // Each sector index turns the direction one step further along North, East, South,
            // West: sector 1 turns Walk_North into Walk_East, and sector 3 turns it into
            // Walk_West.
            if (suggested_animation == "Walk_North")
            {
                if (rotation > startingAngle[0] && rotation <= endingAngle[0])
                {
                    curr_anim = "Walk_North";
                }
                if (rotation > startingAngle[1] && rotation <= endingAngle[1])
                {
                    curr_anim = "Walk_East";
                }
                if (rotation > startingAngle[2] && rotation <= endingAngle[2])
                {
                    curr_anim = "Walk_South";
                }
                if (rotation > startingAngle[3] && rotation <= endingAngle[3])
                {
                    curr_anim = "Walk_West";
                }
            }

            // Same stepping from West: sector 1 gives North, sector 2 gives East, sector 3 gives
            // South.
            if (suggested_animation == "Walk_West")
            {
                if (rotation > startingAngle[0] && rotation <= endingAngle[0])
                {
                    curr_anim = "Walk_West";
                }
                if (rotation > startingAngle[1] && rotation <= endingAngle[1])
                {
                    curr_anim = "Walk_North";
                }
                if (rotation > startingAngle[2] && rotation <= endingAngle[2])
                {
                    curr_anim = "Walk_East";
                }
                if (rotation > startingAngle[3] && rotation <= endingAngle[3])
                {
                    curr_anim = "Walk_South";
                }
            }

            if (suggested_animation == "Walk_East")
            {
                if (rotation > startingAngle[0] && rotation <= endingAngle[0])
                {
                    curr_anim = "Walk_East";
                }
                if (rotation > startingAngle[1] && rotation <= endingAngle[1])
                {
                    curr_anim = "Walk_South";
                }
                if (rotation > startingAngle[2] && rotation <= endingAngle[2])
                {
                    curr_anim = "Walk_West";
                }
                if (rotation > startingAngle[3] && rotation <= endingAngle[3])
                {
                    curr_anim = "Walk_North";
                }
            }

            // From South, sector 1 gives West, sector 2 gives North, sector 3 gives East.
            if (suggested_animation == "Walk_South")
            {
                if (rotation > startingAngle[0] && rotation <= endingAngle[0])
                {
                    curr_anim = "Walk_South";
                }
                if (rotation > startingAngle[1] && rotation <= endingAngle[1])
                {
                    curr_anim = "Walk_West";
                }
                if (rotation > startingAngle[2] && rotation <= endingAngle[2])
                {
                    curr_anim = "Walk_North";
                }
                if (rotation > startingAngle[3] && rotation <= endingAngle[3])
                {
                    curr_anim = "Walk_East";
                }
            }

            // Same thi for facing direction.
            if (suggested_animation == "Face_North")
            {
                if (rotation > startingAngle[0] && rotation <= endingAngle[0])
                {
                    curr_anim = "Face_North";
                }
                if (rotation > startingAngle[1] && rotation <= endingAngle[1])
                {
                    curr_anim = "Face_East";
                }
                if (rotation > startingAngle[2] && rotation <= endingAngle[2])
                {
                    curr_anim = "Face_South";
                }
                if (rotation > startingAngle[3] && rotation <= endingAngle[3])
                {
                    curr_anim = "Face_West";
                }
            }

            // Face_ names follow exactly the same sector table as the Walk_ names, so a sprite
            // standing still turns the same way as one walking.
            if (suggested_animation == "Face_West")
            {
                if (rotation > startingAngle[0] && rotation <= endingAngle[0])
                {
                    curr_anim = "Face_West";
                }
                if (rotation > startingAngle[1] && rotation <= endingAngle[1])
                {
                    curr_anim = "Face_North";
                }
                if (rotation > startingAngle[2] && rotation <= endingAngle[2])
                {
                    curr_anim = "Face_East";
                }
                if (rotation > startingAngle[3] && rotation <= endingAngle[3])
                {
                    curr_anim = "Face_South";
                }
            }

            if (suggested_animation == "Face_East")
            {
                if (rotation > startingAngle[0] && rotation <= endingAngle[0])
                {
                    curr_anim = "Face_East";
                }
                if (rotation > startingAngle[1] && rotation <= endingAngle[1])
                {
                    curr_anim = "Face_South";
                }
                if (rotation > startingAngle[2] && rotation <= endingAngle[2])
                {
                    curr_anim = "Face_West";
                }
                if (rotation > startingAngle[3] && rotation <= endingAngle[3])
                {
                    curr_anim = "Face_North";
                }
            }

            if (suggested_animation == "Face_South")
            {
                if (rotation > startingAngle[0] && rotation <= endingAngle[0])
                {
                    curr_anim = "Face_South";
                }
                if (rotation > startingAngle[1] && rotation <= endingAngle[1])
                {
                    curr_anim = "Face_West";
                }
                if (rotation > startingAngle[2] && rotation <= endingAngle[2])
                {
                    curr_anim = "Face_North";
                }
                if (rotation > startingAngle[3] && rotation <= endingAngle[3])
                {
                    curr_anim = "Face_East";
                }
            }

            return curr_anim;

        }

        //this is for enemies
        public void InflictStatus(int res, string status, 
            List<StatusEffect> statusEffects, ref List<string> targetStatuses)
        {
            foreach (StatusEffect sE in statusEffects)
            {
                if (sE.name == status)
                {
                    Random r = new Random();
                    int attack = r.Next(sE.strength);
                }
            }
        }
        /// <summary>
        /// Switches on every inactive entry whose name matches status. A negative effect must pass
        /// a random roll against the resistance res, while a positive one always takes hold; an
        /// effect already in use is left alone, including its remaining turns.
        /// </summary>
        public void InflictStatus(int res, string status, ref List<StatusEffect> targetStatuses)
        {
            foreach (StatusEffect sE in targetStatuses)
            {
                if (sE.name == status)
                {
                    if (!sE.isPositive)
                    {
                        if (!sE.isInUse)
                        {
                            Random r = new Random();
                            // Random.Next(n) returns 0 to n-1, so with strength 10 and res 6 only
                            // rolls 7, 8 and 9 succeed, a 3 in 10 chance; when strength is res + 1
                            // or less the effect can never land.
                            int attack = r.Next(sE.strength);
                            if (attack > res)
                            {
                                sE.isInUse = true;
                                // A newly landed effect starts with its full duration from
                                // maxTurns.
                                sE.numTurns = sE.maxTurns;
                            }
                        }
                    }
                    else
                    {
                        // Beneficial effects skip the roll entirely, so res has no bearing on
                        // them.
                        if (!sE.isInUse)
                        {
                            sE.isInUse = true;
                            sE.numTurns = sE.maxTurns;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clears isInUse on every entry with a matching name, and leaves numTurns as it was; an
        /// unknown name changes nothing.
        /// </summary>
        public void CureStatus(string status, ref List<StatusEffect> targetStatuses)
        {
            for (int i = 0; i < targetStatuses.Count; i++)
            {

                if (targetStatuses[i].name == status)
                {
                    targetStatuses[i].isInUse = false;
                }


            }
        }
    }


    /// <summary>
    /// The player's ship in the shooter: input-driven movement within fixed bounds, a
    /// weapon-dependent bullet pattern, and drawing from the playerShip Structure rather than from
    /// the inherited Sprite model fields.
    /// </summary>
    public class StarShip : Sprite
    {
        /// <summary>
        /// Shared with Powerup.Draw through its player argument, so every pickup is viewed from the
        /// same camera as the ship.
        /// </summary>
        public Vector3 cameraPos;
        public float cameraAngle;
        
        /// <summary>
        /// Only set by Powerup here; it marks the object as finished, and removing it is left to
        /// the caller.
        /// </summary>
        public bool isDone;
        public Structure playerShip;
        public List<Bullet> bullets;
        public Structure shipBullet;

        public enum Weapon
        {
            Standard,
            Duo,
            Tri,
            Homing,
            Beam,
        }
        public Weapon weapon = Weapon.Standard;
        /// <summary>
        /// gameType 0, 1 and 2 differ only in ship model, texture and starting rotation; every
        /// other value leaves playerShip and bullets unset, so Update and Draw need one of these
        /// three.
        /// </summary>
        public StarShip(int gameType, GraphicsDevice device)
        {
            if (gameType == 0)
            {
                playerShip = new Structure("Models/MiniShip", "Textures/StarShip", device, Vector3.Zero, Vector3.Zero,
                    new Vector3(16, 16, 16));
                shipBullet = new Structure("Models/bullet", "Textures/BlueLaser",
                    device, Vector3.Zero, Vector3.Zero, new Vector3(4, 4, 4));
                hp = 10;
                max_hp = 10;
                bullets = new List<Bullet>();

                movement_speed = 2;

                // The camera sits high above and slightly behind the origin, and Draw aims it at
                // the origin.
                cameraPos = new Vector3(0, 480, 48);
            }
            if (gameType == 1)
            {
                playerShip = new Structure("Models/Falcon-1Small", "Textures/RedStarShip", device, Vector3.Zero, 
                    new Vector3(0, 3.15f, 0),
                    new Vector3(16, 16, 16));
                shipBullet = new Structure("Models/bullet","Textures/BlueLaser",
                    device, Vector3.Zero,Vector3.Zero, new Vector3(4, 4, 4));
                hp = 10;
                max_hp = 10;
                bullets = new List<Bullet>();

                movement_speed = 2;

                cameraPos = new Vector3(0, 480, 48);
            }
            if (gameType == 2)
            {
                playerShip = new Structure("Models/Falcon-1Small", "Textures/GreenStarShip", device, Vector3.Zero,
                    new Vector3(0, 3.15f, 0),
                    new Vector3(16, 16, 16));
                shipBullet = new Structure("Models/bullet", "Textures/BlueLaser",
                    device, Vector3.Zero, Vector3.Zero, new Vector3(4, 4, 4));
                hp = 10;
                max_hp = 10;
                bullets = new List<Bullet>();

                movement_speed = 2;

                cameraPos = new Vector3(0, 480, 48);
            }
        }

        /// <summary>
        /// Used implicitly by the Powerup constructor, which fills in bullets and playerShip
        /// itself.
        /// </summary>
        public StarShip()
        {
        }


        /// <summary>
        /// One frame of ship logic: cooldown, movement, firing, pruning of bullets, and a fresh
        /// collision box, in that order.
        /// </summary>
        public void Update(GameTime gametime, PlayerIndex pIndex, Sound sound)
        {
            // ElapsedGameTime.Milliseconds is the millisecond part of the frame time; the clamp to
            // 0 matters because firing checks timer == 0 exactly.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
            {
                timer = 0;
            }
            KeyboardState kState = Keyboard.GetState();
            GamePadState pState = GamePad.GetState(pIndex);

            // Existing bullets advance before new ones are added, so a shot fired this frame first
            // moves on the next Update.
            foreach (Bullet b in bullets)
            {
                b.Update();
            }
            // Keyboard arrows and the left stick past half deflection do the same thing; Up moves
            // toward negative Z, and Z is clamped to -200..200 and X to -190..190.
            if (kState.IsKeyDown(Keys.Up) || pState.ThumbSticks.Left.Y > 0.5f)
            {
                pos.Z -= movement_speed;
                if (pos.Z < -200)
                {
                    pos.Z = -200;
                }
            }

            if (kState.IsKeyDown(Keys.Down) || pState.ThumbSticks.Left.Y < -0.5f)
            {
                pos.Z += movement_speed;
                if (pos.Z > 200)
                {
                    pos.Z = 200;
                }
            }
            if (kState.IsKeyDown(Keys.Right) || pState.ThumbSticks.Left.X > 0.5f)
            {
                pos.X += movement_speed;
                if (pos.X > 190)
                {
                    pos.X = 190;
                }
            }
            if (kState.IsKeyDown(Keys.Left) || pState.ThumbSticks.Left.X < -0.5f)
            {
                pos.X -= movement_speed;
                if (pos.X < -190)
                {
                    pos.X = -190;
                }
            }
            if (kState.IsKeyDown(Keys.Space) || pState.Buttons.A == ButtonState.Pressed)
            {
                // Space or A fires at most once per 150 ms, because each shot resets timer;
                // holding the button repeats at that rate.
                if (timer == 0)
                {
                    if (weapon == Weapon.Standard)
                    {
                        bullets.Add(new Bullet(pos, new Vector3(0, 0, -6)));
                    }
                    if (weapon == Weapon.Duo)
                    {
                        // Duo puts two parallel shots 6 units either side of the ship.
                        bullets.Add(new Bullet(pos + new Vector3(6, 0, 0), new Vector3(0, 0, -6)));
                        bullets.Add(new Bullet(pos + new Vector3(-6, 0, 0), new Vector3(0, 0, -6)));
                    }
                    if (weapon == Weapon.Tri)
                    {
                        // Tri fires three shots from the ship's position, with the outer two given
                        // an X component of -1.5 and 1.5 so they fan out.
                        bullets.Add(new Bullet(pos, new Vector3(-1.5f, 0, -6)));
                        bullets.Add(new Bullet(pos, new Vector3(0, 0, -6)));
                        bullets.Add(new Bullet(pos, new Vector3(1.5f, 0, -6)));
                    }
                    
                    sound.PlaySfx("Laser");
                    timer = 150;
                }
            }
            // Draw renders from playerShip.pos, so this copy is what moves the visible model.
            playerShip.pos = pos;
            for (int i = 0; i < bullets.Count; i++)
            {
                if(bullets[i].pos.Z < -200)
                {
                    // The post-decrement removes the current bullet and then steps i back, so the
                    // bullet that slides into this index is still checked.
                    bullets.Remove(bullets[i--]);
                }
            }
            // bounding_box_size serves as a half-extent, so a size of (8, 8, 8) gives a 16-unit
            // cube centred on pos.
            box_collision = new BoundingBox(pos - playerShip.bounding_box_size, pos + playerShip.bounding_box_size);
            
        }
        

        /// <summary>
        /// Bullets are drawn first with the shared shipBullet Structure; then every mesh of the
        /// ship model is drawn with its world, view and projection set.
        /// </summary>
        public void Draw(GraphicsDeviceManager graphics, GraphicsDevice device)
        {
            foreach (Bullet b in bullets)
            {
                b.Draw(shipBullet, this, graphics, device);
            }
            //the ship folks
            Matrix[] transforms = new Matrix[playerShip.model.Bones.Count];
            // Absolute bone transforms place each mesh correctly within the model before the
            // ship's own rotation and translation are applied.
            playerShip.model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in playerShip.model.Meshes)
            {

                foreach (Effect effect in mesh.Effects)
                {

                    // The Toon technique and the texture are set only while the flags below are
                    // still false, so the first Draw configures the model's effects and later
                    // calls reuse them.
                    if (!playerShip.has_effect)
                    {
                        effect.CurrentTechnique = effect.Techniques["Toon"];
                    }
                    // Rotations apply in X, Y, Z order around the model origin, and the
                    // translation comes last so the ship turns in place rather than around the
                    // world origin.
                    effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index]
                   * Matrix.CreateRotationX(playerShip.rot.X)
                   * Matrix.CreateRotationY(playerShip.rot.Y)
                   * Matrix.CreateRotationZ(playerShip.rot.Z)
                   * Matrix.CreateTranslation(playerShip.pos));
                    effect.Parameters["View"].SetValue(Matrix.CreateLookAt(cameraPos, Vector3.Zero, Vector3.Up));

                    // 45-degree field of view with near and far planes at 1 and 2000, using the
                    // aspect ratio stored on the Structure.
                    effect.Parameters["Projection"].SetValue(Matrix.CreatePerspectiveFieldOfView(
                    MathHelper.ToRadians(45.0f), playerShip.aspect_ratio, 1f, 2000.0f));
                    if (!playerShip.has_texture)
                    {
                        effect.Parameters["Texture"].SetValue(playerShip.tex);
                    }
                }
                mesh.Draw();
            }
            // Set after drawing so that the setup above runs only once for this Structure.
            playerShip.has_effect = true;
            playerShip.has_texture = true;
            // A zero size skips the box update and leaves playerShip.box as it was.
            if (playerShip.bounding_box_size != Vector3.Zero)
            {
                playerShip.box = new BoundingBox(playerShip.pos - playerShip.bounding_box_size,
                 playerShip.pos + playerShip.bounding_box_size);
            }


        }
        
    }

    /// <summary>
    /// A pickup that travels toward positive Z and, on contact with the player's ship, replaces
    /// that ship's weapon; it reuses the playerShip field to hold its own Structure.
    /// </summary>
    public class Powerup : StarShip
    {
        /// <summary>
        /// The box is built here so that the first Update can test collision before any movement.
        /// </summary>
        public Powerup(Structure powerup, Vector3 start, int speed, Weapon weap)
        {
            bullets = new List<Bullet>();
            playerShip = powerup;
            pos = start;
            movement_speed = speed;
            weapon = weap;
            box_collision = new BoundingBox(pos - playerShip.bounding_box_size, pos + playerShip.bounding_box_size);
        }
        public void Update(GameTime gametime,ref StarShip ship)
        {

            // The test uses the box from the end of the previous Update, before this frame's move,
            // so a hit is judged on last frame's position.
            if(box_collision.Intersects(ship.box_collision))
            {
                isDone = true;
                ship.weapon = weapon;
            }
            // The pickup is finished once it passes Z 220, just beyond the ship's limit of 200,
            // yet it still moves this frame.
            if(pos.Z > 220)
            {
                isDone = true;
            }
            // Each Update adds movement_speed to Z, so a speed of 2 covers 200 units in 100 calls.
            pos.Z += movement_speed;
            box_collision = new BoundingBox(pos - playerShip.bounding_box_size, pos + playerShip.bounding_box_size);
        }
        /// <summary>
        /// Draws the same way as StarShip.Draw but translates the model to this pickup's own pos
        /// and uses the player's camera.
        /// </summary>
        public void Draw(GraphicsDeviceManager graphics, GraphicsDevice device, StarShip player)
        {
            //the ship folks
            Matrix[] transforms = new Matrix[playerShip.model.Bones.Count];
            playerShip.model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in playerShip.model.Meshes)
            {

                foreach (Effect effect in mesh.Effects)
                {

                    if (!playerShip.has_effect)
                    {
                        effect.CurrentTechnique = effect.Techniques["Toon"];
                    }
                    effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index]
                   * Matrix.CreateRotationX(playerShip.rot.X)
                   * Matrix.CreateRotationY(playerShip.rot.Y)
                   * Matrix.CreateRotationZ(playerShip.rot.Z)
                   * Matrix.CreateTranslation(pos));
                    // The view comes from the player's cameraPos, so a pickup lines up with the
                    // scene even though its own cameraPos is never set.
                    effect.Parameters["View"].SetValue(Matrix.CreateLookAt(player.cameraPos, Vector3.Zero, Vector3.Up));

                    effect.Parameters["Projection"].SetValue(Matrix.CreatePerspectiveFieldOfView(
                    MathHelper.ToRadians(45.0f), playerShip.aspect_ratio, 1f, 2000.0f));
                    if (!playerShip.has_texture)
                    {
                        effect.Parameters["Texture"].SetValue(playerShip.tex);
                    }
                }
                mesh.Draw();
            }
            // The flags live on the Structure, so pickups sharing one Structure instance configure
            // its effects only on the first Draw among them.
            playerShip.has_effect = true;
            playerShip.has_texture = true;
            if (playerShip.bounding_box_size != Vector3.Zero)
            {
                playerShip.box = new BoundingBox(playerShip.pos - playerShip.bounding_box_size,
                 playerShip.pos + playerShip.bounding_box_size);
            }
            
        }
    }
}
