/*
 * Defines a spell that is loaded by handle from a tab-separated table, applied in battle or menus,
 * and drawn as a 3D model. The constructor reads one table row into the fields. Use reads those
 * fields to damage or heal one target, inflict and cure statuses through InflictStatus and
 * CureStatus, play the spell's sound and charge the caster's mp. Draw renders the model from a
 * camera the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Globalization;
using StarCross;

namespace TEA
{
    public class Magick : Sprite
    {
        public string description;
        /// <summary>
        /// A value of 0 deals damage and 1 heals by the same power; for any other value Use changes
        /// no hp.
        /// </summary>
        public int usage;
        public string type;
        public string status_cure;
        public int sp_consumption;
        public int attack_bonus;
        public int[] button_combination;
        public int level_required;
        public bool for_menu;
        public bool for_battle;
        public string element;
        /// <summary>
        /// The flags are checked in the order fire, water, wind, earth, and only the first true
        /// flag picks the enemy multiplier in Use.
        /// </summary>
        public bool fire;
        public bool water;
        public bool wind;
        public bool earth;
        public string attack_sound;
        public int scene_time;
        public Animation animation;
        public Texture2D animation_tex;
        public bool is_in_use;

        /// <summary>
        /// side_choice 1 targets players[target_slot] and 0 targets enemies[target_slot].
        /// source_slot always indexes players, so the caster is a player either way. Any other
        /// side_choice changes no target but still plays the sound and charges mp. Returns the
        /// damage dealt, or the heal amount for usage 1.
        /// </summary>
        public int Use(int side_choice, int source_slot, int target_slot, ref List<Player> players, ref List<Enemy> enemies, List<StatusEffect> statusEffects, Sound sound)
        {
            // Stays 0 when attack_bonus is 0 or when usage is neither 0 nor 1.
            int damage = 0;

            if (side_choice == 1)
            {
                // A zero attack_bonus makes the spell status-only: hp is untouched and only
                // InflictStatus runs.
                if (attack_bonus != 0)
                {
                    if (usage == 0)
                    {
                        // Power is attack_bonus + s_attack + ring bonus + bonusSattack + truncated
                        // s_attack*portionSattack, minus the target's matching defense, which
                        // includes the necklace. E.g. 10+20+5+0+(int)(20*0.5)=45 against
                        // 15+3+0+(int)(15*0.2)=21 gives 24.
                        damage = attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack) -
                            (players[target_slot].s_defense + players[target_slot].necklace.stat_bonus + players[target_slot].bonusSdefense + (int)(players[target_slot].s_defense * players[target_slot].portionSdefense));

                        // The clamp keeps a defense higher than the power from healing the target.
                        if (damage < 0) damage = 0;

                        players[target_slot].hp -= damage;
                    }
                    if (usage == 1)
                    {
                        // Heals by the full power with no defense subtracted. The returned value
                        // is that power even when the max_hp cap below cuts the actual gain.
                        players[target_slot].hp += attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack);
                        damage = attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack);
                    }

                    // The cap applies after both the damage path and the heal path.
                    if (players[target_slot].hp > players[target_slot].max_hp) players[target_slot].hp = players[target_slot].max_hp;

                    // A knocked-out target is marked KO and skips InflictStatus; a target that
                    // survives receives the spell's status.
                    if (players[target_slot].hp <= 0)
                    {
                        players[target_slot].hp = 0;
                        players[target_slot].bad_status = "KO";
                    }
                    else InflictStatus(players[target_slot].resistance, status, ref players[target_slot].statuses);
                }
                else InflictStatus(players[target_slot].resistance, status, ref players[target_slot].statuses);

                // Curing runs after any infliction, on every side 1 cast.
                CureStatus(status_cure, ref players[target_slot].statuses);
            }

            if (side_choice == 0)
            {
                if (attack_bonus != 0)
                {
                    if (usage == 0)
                    {
                        // Enemy damage scales power by the enemy's multiplier for the spell's
                        // first flagged element and truncates before subtracting defense; enemies
                        // have no necklace term. E.g. power 45 with fire multiplier 1.5 gives
                        // (int)67.5=67, and minus defense 21 that is 46.
                        if (fire) damage = (int)((attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack)) * enemies[target_slot].fire) -
                            (enemies[target_slot].s_defense + enemies[target_slot].bonusSdefense + (int)(enemies[target_slot].s_defense * enemies[target_slot].portionSdefense));
                        else if (water) damage = (int)((attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack)) * enemies[target_slot].water) -
                            (enemies[target_slot].s_defense + enemies[target_slot].bonusSdefense + (int)(enemies[target_slot].s_defense * enemies[target_slot].portionSdefense));
                        else if (wind) damage = (int)((attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack)) * enemies[target_slot].wind) -
                            (enemies[target_slot].s_defense + enemies[target_slot].bonusSdefense + (int)(enemies[target_slot].s_defense * enemies[target_slot].portionSdefense));
                        else if (earth) damage = (int)((attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack)) * enemies[target_slot].earth) -
                            (enemies[target_slot].s_defense + enemies[target_slot].bonusSdefense + (int)(enemies[target_slot].s_defense * enemies[target_slot].portionSdefense));
                        else damage = attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack) -
                            (enemies[target_slot].s_defense + enemies[target_slot].bonusSdefense + (int)(enemies[target_slot].s_defense * enemies[target_slot].portionSdefense));

                        if (damage < 0) damage = 0;

                        enemies[target_slot].hp -= damage;
                    }
                    if (usage == 1)
                    {
                        // This heal path mirrors the player one: no defense is subtracted, and the
                        // full power is returned.
                        enemies[target_slot].hp += attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack);
                        damage = attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack);
                    }

                    if (enemies[target_slot].hp > enemies[target_slot].max_hp) enemies[target_slot].hp = enemies[target_slot].max_hp;

                    // The same KO rule applies to enemies as to players.
                    if (enemies[target_slot].hp <= 0)
                    {
                        enemies[target_slot].hp = 0;
                        enemies[target_slot].bad_status = "KO";
                    }
                    else InflictStatus(enemies[target_slot].resistance, status, ref enemies[target_slot].statuses);
                }
                else InflictStatus(enemies[target_slot].resistance, status, ref enemies[target_slot].statuses);

                CureStatus(status_cure, ref enemies[target_slot].statuses);
            }

            // Plays for every cast, whatever the target side.
            sound.PlaySfx(attack_sound);

            // This method charges mp without any check, so a caller must confirm the caster can
            // afford the spell.
            players[source_slot].mp -= sp_consumption;

            return damage;
        }

        /// <summary>
        /// Applies only the X rotation and takes the camera and look-at points from the caller. It
        /// sets no technique and binds current_tex as the texture.
        /// </summary>
        public void Draw(Vector3 position, Vector3 lookat_pos, Vector3 camera_pos)
        {
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // Set its parameters
                    effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * Matrix.CreateRotationX(rot.X) * Matrix.CreateTranslation(position));
                    effect.Parameters["View"].SetValue(Matrix.CreateLookAt(camera_pos, lookat_pos, Vector3.Up));
                    effect.Parameters["Projection"].SetValue(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45f), aspect_ratio, 1f, 2000f));
                    effect.Parameters["Texture"].SetValue(current_tex);
                }

                mesh.Draw();
            }
        }

        /// <summary>
        /// Needs Database/Magick.txt relative to the working directory, and the matched row must
        /// have at least 18 tab-separated columns.
        /// </summary>
        public Magick(string handle, GraphicsDevice graphics)
        {
            // Width over height, e.g. 1280/720 ≈ 1.78, so the projection in Draw matches the
            // screen's shape.
            aspect_ratio = (float)graphics.Viewport.Width / graphics.Viewport.Height;

            animations.Add("Main", new Animation(true, 60, new Vector2(0, 0), new Vector2(64, 64), 3, graphics));

            StreamReader reader = new StreamReader("Database/Magick.txt");

            // Reads rows until the first column equals handle, and the first match wins. If no row
            // matches, ReadLine returns null at end of file and the Split call throws.
            string[] split = reader.ReadLine().Split('\t');

            while (split[0] != handle) split = reader.ReadLine().Split('\t');

            name = split[0];
            description = split[1];
            // Numbers parse with the invariant culture, so every locale reads the table alike.
            usage = int.Parse(split[2], CultureInfo.InvariantCulture);
            model_path = split[3];
            level_required = int.Parse(split[4], CultureInfo.InvariantCulture);
            animation_handle = split[5];
            attack_bonus = int.Parse(split[6], CultureInfo.InvariantCulture);
            sp_consumption = int.Parse(split[7], CultureInfo.InvariantCulture);
            // Column 9 fills for_battle and column 8 fills for_menu, so the table's column order
            // differs from the order of assignment. bool.Parse accepts True or False in any letter
            // case.
            for_battle = bool.Parse(split[9]);
            for_menu = bool.Parse(split[8]);
            element = split[10];
            fire = bool.Parse(split[11]);
            water = bool.Parse(split[12]);
            wind = bool.Parse(split[13]);
            earth = bool.Parse(split[14]);
            // Column 15 is the status that Use passes to InflictStatus, and column 16 is the
            // status it cures.
            status = split[15];
            status_cure = split[16];
            attack_sound = split[17];

            reader.Close();

            // Set after loading rather than read from the table, so every spell gets the same
            // value.
            scene_time = 2000;
        }
    }
}
