/*
 * Defines a combat technique that deals damage, heals or applies a status, plays a sound, spends
 * the user's SP and gains XP as it is used. Each instance is built from the row in a tab-separated
 * database file whose first column matches the requested name. Use resolves one activation and
 * returns the amount dealt or healed. Draw renders the technique's 3D model with its current
 * texture, using state inherited from Sprite.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;
using System.Globalization;

namespace TEA
{
    /// <summary>
    /// Besides its own fields, the class relies on Sprite members (model, rot, current_tex,
    /// aspect_ratio, animations, model_path, animation_handle, status) that the constructor and
    /// Draw read or fill.
    /// </summary>
    public class Tech : Sprite
    {
        //Some stats or whatever
        public String name;
        public String player;
        public String description;
        /// <summary>
        /// In Use, 0 means damage and 1 means healing; any other value leaves hp untouched.
        /// </summary>
        public int usage;
        public int sp_consumption;
        public int attack_bonus;
        public int[] button_combination;
	    public int scene_time;
        public bool for_menu;
        public bool for_battle;
        public int current_xp;
        public int needed_xp;
        public int xp_per_use;
        public int level;
        public int power_increase;
        public String element;
        /// <summary>
        /// Use tests these element flags in the order fire, water, wind, earth, so only the first
        /// true one takes effect. The element string is not read there.
        /// </summary>
        public bool fire;
        public bool water;
        public bool wind;
        public bool earth;
        /// <summary>
        /// The species flags give a fixed 1.5 multiplier when any one of them matches the same flag
        /// on the target enemy, but only when no element flag is set.
        /// </summary>
        public bool flying;
        public bool aquatic;
        public bool beast;
        public bool reptilian;
        public bool insect;
        public bool plant;
        public bool humanoid;
        public Animation animation;
        public Texture2D animation_tex;
        public String attack_sound;
        public bool is_in_use;

        /// <summary>
        /// source_slot always indexes players, and target_slot indexes players when side_choice is
        /// 1 or enemies when it is 0. The returned value is the damage dealt after clamping, or the
        /// raw heal amount. It is 0 for status-only techniques and for any other side_choice.
        /// </summary>
        public int Use(int side_choice, int source_slot, int target_slot, ref List<Player> players, ref List<Enemy> enemies, Sound sound)
        {
            int damage = 0;

            if (side_choice == 1)
            {
                if (attack_bonus != 0)
                {
                    if (usage == 0)
                    {
                        // Example: bonus 10, base attack 20, weapon 5, bonusAttack 0 and
                        // portionAttack 0.1 give 10+20+5+0+2 = 37. Against base defense 10, armor
                        // 4, bonusDefense 0 and portionDefense 0.2 (2), that leaves 37-10-4-0-2 =
                        // 21.
                        damage = attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack + (int)(players[source_slot].base_attack * players[source_slot].portionAttack) - players[target_slot].base_defense - players[target_slot].armor.stat_bonus - players[target_slot].bonusDefense - (int)(players[target_slot].base_defense * players[target_slot].portionDefense);

                        // Without this clamp a defense higher than the attack would raise the
                        // target's hp.
                        if (damage < 0)
                        {
                            damage = 0;
                        }
                        players[target_slot].hp -= damage;
                    }
                    // Healing ignores defense. damage holds the unclamped amount, so it can exceed
                    // what was actually restored.
                    if (usage == 1)
                    {
                        players[target_slot].hp += attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack + (int)(players[source_slot].base_attack * players[source_slot].portionAttack);
                        damage = attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack + (int)(players[source_slot].base_attack * players[source_slot].portionAttack);
                    }
                    // These clamps also run when usage is neither 0 nor 1. In that case hp is
                    // unchanged and damage stays 0.
                    if (players[target_slot].hp > players[target_slot].max_hp)
                    {
                        players[target_slot].hp = players[target_slot].max_hp;
                    }
                    // A knocked-out target gets no further status. Only a surviving target goes
                    // through InflictStatus.
                    if (players[target_slot].hp <= 0)
                    {
                        players[target_slot].hp = 0;
                        players[target_slot].bad_status = "KO";
                    }
                    else
                    {
                        InflictStatus(players[target_slot].resistance, status, ref players[target_slot].statuses);
                    }
                }
                else
                {
                    InflictStatus(players[target_slot].resistance, status, ref players[target_slot].statuses);
                }
            }
            if (side_choice == 0)
            {
                if (attack_bonus != 0)
                {
                    if (usage == 0)
                    {
                        if (fire)
                        {
                            // The element multiplier scales only the attack sum, before defense is
                            // subtracted. Example: an attack sum of 37 times fire 1.5 truncates to
                            // 55, and 55 minus defense 10+0+2 gives 43.
                            damage = (int)((attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack + (int)(players[source_slot].base_attack * players[source_slot].portionAttack)) * enemies[target_slot].fire) - enemies[target_slot].base_defense - enemies[target_slot].bonusDefense - (int)(enemies[target_slot].base_defense * enemies[target_slot].portionDefense);
                        }
                        else if (water)
                        {
                            damage = (int)((attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack + (int)(players[source_slot].base_attack * players[source_slot].portionAttack)) * enemies[target_slot].water) - enemies[target_slot].base_defense - enemies[target_slot].bonusDefense - (int)(enemies[target_slot].base_defense * enemies[target_slot].portionDefense);
                        }
                        else if (wind)
                        {
                            damage = (int)((attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack + (int)(players[source_slot].base_attack * players[source_slot].portionAttack)) * enemies[target_slot].wind) - enemies[target_slot].base_defense - enemies[target_slot].bonusDefense - (int)(enemies[target_slot].base_defense * enemies[target_slot].portionDefense);
                        }
                        else if (earth)
                        {
                            damage = (int)((attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack + (int)(players[source_slot].base_attack * players[source_slot].portionAttack)) * enemies[target_slot].earth) - enemies[target_slot].base_defense - enemies[target_slot].bonusDefense - (int)(enemies[target_slot].base_defense * enemies[target_slot].portionDefense);
                        }
                        else if ((flying && enemies[target_slot].flying) || (aquatic && enemies[target_slot].aquatic) || (beast && enemies[target_slot].beast) || (reptilian && enemies[target_slot].reptilian) || (insect && enemies[target_slot].insect) || (plant && enemies[target_slot].plant) || (humanoid && enemies[target_slot].humanoid))
                        {
                            damage = (int)((attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack + (int)(players[source_slot].base_attack * players[source_slot].portionAttack)) * 1.5f) - enemies[target_slot].base_defense - enemies[target_slot].bonusDefense - (int)(enemies[target_slot].base_defense * enemies[target_slot].portionDefense);
                        }
                        else
                        {
                            // Unlike the player-target formula, enemy defense has no armor term.
                            damage = attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack + (int)(players[source_slot].base_attack * players[source_slot].portionAttack) - enemies[target_slot].base_defense - enemies[target_slot].bonusDefense - (int)(enemies[target_slot].base_defense * enemies[target_slot].portionDefense);
                        }

                        if (damage < 0)
                            damage = 0;

                        enemies[target_slot].hp -= damage;
                    }
                    // Healing an enemy uses the same attack sum with no element or species
                    // scaling.
                    if (usage == 1)
                    {
                        enemies[target_slot].hp += attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack + (int)(players[source_slot].base_attack * players[source_slot].portionAttack);
                        damage = attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack + (int)(players[source_slot].base_attack * players[source_slot].portionAttack);
                    }
                    if (enemies[target_slot].hp > enemies[target_slot].max_hp)
                    {
                        enemies[target_slot].hp = enemies[target_slot].max_hp;
                    }
                    if (enemies[target_slot].hp <= 0)
                    {
                        enemies[target_slot].hp = 0;
                        enemies[target_slot].bad_status = "KO";
                    }
                    else
                    {
                        InflictStatus(enemies[target_slot].resistance, status, ref enemies[target_slot].statuses);
                    }
                }
                else
                {
                    InflictStatus(enemies[target_slot].resistance, status, ref enemies[target_slot].statuses);
                }
            }

            // The sound, SP cost and XP gain happen after every call, whatever side_choice or
            // usage is.
            sound.PlaySfx(attack_sound);

            players[source_slot].mp -= sp_consumption;

            current_xp += xp_per_use;
            // At most one level is gained per use, and current_xp is not reset. Example: needed
            // 100 and 10 per use gives a level on the 10th use. needed then becomes 200 and
            // current stays at 100, so the next level comes 10 uses later. If needed_xp is 0,
            // every use levels up.
            if (current_xp >= needed_xp)
            {
                level += 1;
                needed_xp *= 2;
                // Leveling can give a status-only technique a nonzero attack_bonus, which moves it
                // into the damage or heal branches.
                attack_bonus += power_increase;
            }

            return damage;
        }

        public void Draw(Vector3 position, Vector3 lookat_pos, Vector3 camera_pos)
        {
          
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // Order matters: the bone's own transform is applied first, then a rotation
                    // about X by rot.X, then the move to position.
                    effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * Matrix.CreateRotationX(rot.X) * Matrix.CreateTranslation(position));
                    effect.Parameters["View"].SetValue(Matrix.CreateLookAt(camera_pos, lookat_pos, Vector3.Up));
                    // The field of view is 45 degrees, with near and far planes at 1 and 2000.
                    effect.Parameters["Projection"].SetValue(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspect_ratio, 1, 2000));
                    effect.Parameters["Texture"].SetValue(current_tex);
                }
                mesh.Draw();
            }
            
        }

        /// <summary>
        /// Loads stats from the first row of Database/Tech.txt, relative to the working directory,
        /// whose first tab-separated column equals name. The file is read on every construction.
        /// </summary>
        public Tech(String name, GraphicsDevice graphics)
        {
            aspect_ratio = (float)graphics.Viewport.Width / graphics.Viewport.Height;
            animations.Add("Main", new Animation(true, 60, new Vector2(0, 0), new Vector2(64, 64), 3, graphics));
            scene_time = 1000;

            StreamReader sr = new StreamReader("Database/Tech.txt");
            String[] split = sr.ReadLine().Split('\t');
            // If no row matches, ReadLine eventually returns null and the Split call throws.
            while (split[0] != name)
                split = sr.ReadLine().Split('\t');

            // The row needs at least 27 columns. Columns 7, 8 and 14–24 must parse as bool (True
            // or False in any case), and the numeric columns as invariant-culture ints, or
            // construction throws.
            this.name = split[0];
            model_path = split[1];
            usage = int.Parse(split[2], CultureInfo.InvariantCulture);
            player = split[3];
            description = split[4];
            attack_bonus = int.Parse(split[5], CultureInfo.InvariantCulture);
            sp_consumption = int.Parse(split[6], CultureInfo.InvariantCulture);
            for_battle = bool.Parse(split[7]);
            for_menu = bool.Parse(split[8]);
            animation_handle = split[9];
            needed_xp = int.Parse(split[10], CultureInfo.InvariantCulture);
            xp_per_use = int.Parse(split[11], CultureInfo.InvariantCulture);
            power_increase = int.Parse(split[12], CultureInfo.InvariantCulture);
            element = split[13];
            fire = bool.Parse(split[14]);
            water = bool.Parse(split[15]);
            wind = bool.Parse(split[16]);
            earth = bool.Parse(split[17]);
            flying = bool.Parse(split[18]);
            aquatic = bool.Parse(split[19]);
            beast = bool.Parse(split[20]);
            reptilian = bool.Parse(split[21]);
            insect = bool.Parse(split[22]);
            plant = bool.Parse(split[23]);
            humanoid = bool.Parse(split[24]);
            status = split[25];
            attack_sound = split[26];

            // The reader is closed only after every column has parsed.
            sr.Close();
        }
    }
}
