/*
 * Runs one enemy ship in a 3D shooter. Update is called each frame: it fires on a cooldown, moves
 * the ship, scores hits against the target ship and drops spent bullets. Draw renders the bullets
 * and the model. Regular enemies spawn at a random X and fly toward positive Z, while a boss
 * starts centred and sweeps sideways. The model Structure passed in as ship is shared, and Draw
 * writes shader flags and a box back into it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TEA
{
    public class EnemyShip : StarShip
    {
        /// <summary>
        /// Added to a roll of 0 to 3 each time the fire cooldown expires, and a shot happens when
        /// the sum is at least 4. So 1 fires one time in four, 2 half the time, and 4 or more every
        /// time.
        /// </summary>
        public int violence;
        public bool isDone;
        public bool isBoss;

        /// <summary>
        /// Set from xp; this class only stores it.
        /// </summary>
        public int reward;

        public EnemyShip(GraphicsDevice device, Structure ship, Structure bullet, int xp, string shipPath, string bulletPath, int armor, int anger, bool boss)
        {
            // playerShip receives this enemy's own model. Its bounding_box_size later sizes the
            // enemy's collision box, and Draw updates its flags.
            playerShip = ship;
            shipBullet = bullet;
            hp = armor;
            weapon = Weapon.Standard;
            violence = anger;
            isBoss = boss;

            bullets = new List<Bullet>();

            Random r = new Random();

            if (isBoss == false)
            {
                // r.Next(380) yields 0 to 379, so X falls between -190 and 189. The ship starts at
                // Z = -230 and advances toward positive Z at speed 1.
                pos = new Vector3(r.Next(380) - 190, 0, -230);
                movement_speed = 1;
            }
            else
            {
                // A boss never moves in Z, so speed 3 here is its sideways speed.
                pos = new Vector3(0, 0, -160);
                movement_speed = 3;
            }
            
            isDone = false;

            reward = xp;
        }

        public void Update(GameTime gametime, StarShip player, int levelType)
        {
            // timer counts down in elapsed milliseconds and is clamped to 0. A value of 0 lets the
            // ship try to fire this frame.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
            {
                timer = 0;
            }

            foreach (Bullet b in bullets)
            {
                b.Update();
            }

            if (is_hidden == false)
            {
                if (timer == 0)
                {
                    if (isBoss == false)
                    {
                        Random rand = new Random();
                        int chance = violence + rand.Next(4);
                        if (chance >= 4)
                        {
                            // Every pattern sends bullets toward +Z at 3 units per update. Duo
                            // offsets two shots 6 units to each side, and Tri fans three out with
                            // X velocities of 1.5, 0 and -1.5.
                            if (weapon == Weapon.Standard)
                            {
                                bullets.Add(new Bullet(pos, new Vector3(0, 0, 3)));
                            }
                            if (weapon == Weapon.Duo)
                            {
                                bullets.Add(new Bullet(pos + new Vector3(6, 0, 0), new Vector3(0, 0, 3)));
                                bullets.Add(new Bullet(pos + new Vector3(-6, 0, 0), new Vector3(0, 0, 3)));
                            }
                            if (weapon == Weapon.Tri)
                            {
                                bullets.Add(new Bullet(pos, new Vector3(1.5f, 0, 3)));
                                bullets.Add(new Bullet(pos, new Vector3(0, 0, 3)));
                                bullets.Add(new Bullet(pos, new Vector3(-1.5f, 0, 3)));
                            }
                        }
                        // The 550 ms cooldown is reset whether or not the roll fired.
                        timer = 550;
                    }

                    
                    if (isBoss == true)
                    {
                        if (levelType == 0)
                        {
                            Random rand = new Random();
                            int chance = violence + rand.Next(4);
                            if (chance >= 4)
                            {
                                bullets.Add(new Bullet(pos, new Vector3(-1.5f, 0, 3)));
                                bullets.Add(new Bullet(pos, new Vector3(0, 0, 3)));
                                bullets.Add(new Bullet(pos, new Vector3(1.5f, 0, 3)));
                                // For levelType 0 the 350 ms cooldown is set only when the boss
                                // fires. A failed roll leaves timer at 0, so the boss rolls again
                                // on the next frame.
                                timer = 350;
                            }
                        }
                        if (levelType == 1)
                        {
                            Random rand = new Random();
                            int chance = violence + rand.Next(4);
                            if (chance >= 4)
                            {
                                // Next(-1, 1) excludes its upper bound, so offset is -1 or 0. The
                                // pair of shots, 16 units apart, is therefore centred either 80
                                // units left of the boss or on it.
                                int offset = rand.Next(-1, 1);
                                bullets.Add(new Bullet(pos + new Vector3((80 * offset) + 8, 0, 0), new Vector3(0, 0, 3)));
                                bullets.Add(new Bullet(pos + new Vector3((80 * offset) - 8, 0, 0), new Vector3(0, 0, 3)));
                            }
                            // Here the 250 ms cooldown applies whether or not the roll fired.
                            // Level 2 repeats this pattern exactly, and any other levelType fires
                            // nothing.
                            timer = 250;
                        }
                        if (levelType == 2)
                        {
                            Random rand = new Random();
                            int chance = violence + rand.Next(4);
                            if (chance >= 4)
                            {
                                int offset = rand.Next(-1, 1);
                                bullets.Add(new Bullet(pos + new Vector3((80 * offset) + 8, 0, 0), new Vector3(0, 0, 3)));
                                bullets.Add(new Bullet(pos + new Vector3((80 * offset) - 8, 0, 0), new Vector3(0, 0, 3)));
                            }
                            timer = 250;
                        }
                    }
                }
            }

            if (isBoss == false)
            {
                pos.Z += movement_speed;
            }
            else
            {
                // Example: at X = 189 with speed 3 the boss moves to 192, which exceeds 190 and
                // flips speed to -3. It can overshoot the limit by up to one step before turning
                // back.
                pos.X += movement_speed;

                if (pos.X > 190)
                {
                    movement_speed *= -1;
                }
                if (pos.X < -190)
                {
                    movement_speed *= -1;
                }
            }

            // player is the ship being shot at; this.playerShip below is this ship's own model.
            foreach (Bullet b in bullets)
            {
                // Each bullet touching the target's box costs one hp and is marked done. The
                // target is flagged done once its hp reaches 0 or below, and several bullets can
                // land in one frame.
                if (player.box_collision.Intersects(b.box))
                {
                    b.isDone = true;
                    player.hp -= 1;
                    if (player.hp <= 0)
                    {
                        player.isDone = true;
                    }
                }
            }

            for (int i = 0; i < bullets.Count; i++)
            {
                // Bullets that hit or passed Z = 190 are dropped. The post-decrement in
                // bullets[i--] steps the index back, so the element that shifts into slot i is
                // checked too.
                if (bullets[i].isDone == true || bullets[i].pos.Z > 190)
                {
                    bullets.Remove(bullets[i--]);
                }
            }

            if (is_hidden == false)
            {
                // The box spans pos plus and minus bounding_box_size, so that size acts as
                // half-extents.
                box_collision = new BoundingBox(pos - this.playerShip.bounding_box_size, pos + this.playerShip.bounding_box_size);
            }
            if (is_hidden == true)
            {
                // A hidden ship gets a zero-size box at (500, 500, 500) instead of one around pos.
                box_collision = new BoundingBox(new Vector3(500, 500, 500), new Vector3(500, 500, 500));
            }
        }

        public void Draw(GraphicsDeviceManager graphics, GraphicsDevice device, StarShip player)
        {
            foreach (Bullet b in bullets)
            {
                b.Draw(shipBullet, player, graphics, device);
            }

            Matrix[] transforms = new Matrix[playerShip.model.Bones.Count];
            playerShip.model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in playerShip.model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // has_effect and has_texture live on the shared structure. The technique and
                    // texture are set on each effect at the first draw only, for every ship that
                    // uses it.
                    if (playerShip.has_effect == false)
                    {
                        effect.CurrentTechnique = effect.Techniques["Toon"];
                    }

                    // The World matrix is the bone transform, then the structure's X, Y and Z
                    // rotations, then a translation to this ship's pos. Ships sharing a structure
                    // therefore share its rotation but not its position.
                    effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * Matrix.CreateRotationX(playerShip.rot.X) * Matrix.CreateRotationY(playerShip.rot.Y) * Matrix.CreateRotationZ(playerShip.rot.Z) * Matrix.CreateTranslation(pos));
                    // The camera looks from the target ship's cameraPos toward the origin. The
                    // projection uses a 45 degree field of view with planes at 1 and 2000.
                    effect.Parameters["View"].SetValue(Matrix.CreateLookAt(player.cameraPos, Vector3.Zero, Vector3.Up));
                    effect.Parameters["Projection"].SetValue(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), playerShip.aspect_ratio, 1f, 2000.0f));

                    if (playerShip.has_texture == false)
                    {
                        effect.Parameters["Texture"].SetValue(playerShip.tex);
                    }
                }

                // Effect parameters are still set while the ship is hidden; only the mesh draw is
                // skipped.
                if (is_hidden == false)
                {
                    mesh.Draw();
                }
            }
            playerShip.has_effect = true;
            playerShip.has_texture = true;

            if (is_hidden == false)
            {
                // This box is built around the structure's own pos, not this ship's, and is
                // skipped when bounding_box_size is zero.
                if (playerShip.bounding_box_size != Vector3.Zero)
                {
                    playerShip.box = new BoundingBox(playerShip.pos - playerShip.bounding_box_size, playerShip.pos + playerShip.bounding_box_size);
                }
            }
            if (is_hidden == true)
            {
                playerShip.box = new BoundingBox(Vector3.Zero, Vector3.Zero);
            }
        }
    }
}
