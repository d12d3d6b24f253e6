/*
 * Describes one skill an enemy can use in battle and resolves its effect. The constructor finds
 * the skill's row by name in a tab-separated database file and fills the fields. Use reads those
 * fields and takes the caster from the enemy list. It applies damage or healing to a player or to
 * another enemy, clamps hit points, and either marks a knock-out or passes the skill's status to
 * InflictStatus. It then plays the attack sound and charges the caster's mp. Draw renders the
 * skill's model at a given point from a supplied camera, using fields the constructor sets.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System.Globalization;

namespace TEA
{
    public class EnemySkill : Sprite
    {
        #region Variables

        // Skill information
        public string description; // Description the skill
        /// <summary>
        /// Use changes hp only for 0 and 1; any other value skips both formulas, but the max_hp
        /// cap, KO check and status step still run and 0 is returned.
        /// </summary>
        public int usage; // 0: attacking skill 1: restoring skill
        public string type; // Type of the skill (ex, I. Fire)
        public int sp_consumption; // SP cost of the skill
        /// <summary>
        /// Zero makes Use skip every hp change and only apply the status; any other value is added
        /// to the caster's attack sum for damage or healing.
        /// </summary>
        public int attack_bonus; // Amount of hp consumed/restored
        public int[] button_combination; // Sequence of buttons to press to complete (ex: X, X, B, B, A)
        public int level_required; // Level required to use the skill
        public bool for_menu; // Can be used in the menu
        public bool for_battle; // Can be used in battle

        // Elemental statuses
        public string element;
        /// <summary>
        /// Fire, water, wind and earth are filled from columns 11 to 14 of the database row.
        /// </summary>
        public bool fire;
        public bool water;
        public bool wind;
        public bool earth;

        // Sound
        public string attack_sound;

        // Battle scene variable
        public int scene_time; // Time alloted to the scene
        public Animation animation;
        public Texture2D animation_tex;

        // Battle
        public bool is_in_use;
        /// <summary>
        /// Selects the stat set in Use: false uses base attack against base defense plus armor,
        /// true uses special attack against special defense plus necklace.
        /// </summary>
        public bool is_magick;

        #endregion

        #region Functions

        /// <summary>
        /// side_choice picks the target list (0 players, 1 enemies), while source_slot always
        /// indexes enemies, so the caster is an enemy even when it targets another enemy. Example:
        /// attack_bonus 10, base_attack 20, bonusAttack 5, portionAttack 0.25 gives 10+20+5+5 = 40;
        /// a player with base_defense 12, armor 6, bonusDefense 0, portionDefense 0.5 blocks
        /// 12+6+0+6 = 24, so 16 hp is lost and 16 is returned.
        /// </summary>
        public int Use(int side_choice, int source_slot, int target_slot, ref List<Player> players, ref List<Enemy> enemies, List<StarCross.StatusEffect> statusEffects, Sound sound)
        {
            // Stays 0 when attack_bonus is 0, when usage is neither 0 nor 1, or when side_choice
            // is neither 0 nor 1, so those calls return 0.
            int hp_consumed = 0;

            if (side_choice == 0)
            {
                if (this.attack_bonus != 0)
                {
                    if (is_magick == false)
                    {
                        if (usage == 0)
                        {
                            // Each (int) cast truncates its portion term toward zero before the
                            // sums are taken; only the player side adds an armor bonus to defense.
                            hp_consumed = this.attack_bonus + enemies[source_slot].base_attack + enemies[source_slot].bonusAttack + (int)(enemies[source_slot].base_attack * enemies[source_slot].portionAttack) - (players[target_slot].base_defense + players[target_slot].armor.stat_bonus + players[target_slot].bonusDefense + (int)(players[target_slot].base_defense * players[target_slot].portionDefense));
                            // Defense above attack would give a negative value that heals the
                            // target, so the result is floored at no damage.
                            if (hp_consumed < 0)
                            {
                                hp_consumed = 0;
                            }
                            players[target_slot].hp -= hp_consumed;
                        }
                        if (usage == 1)
                        {
                            // Healing adds the caster's full physical attack sum with no defense
                            // subtracted, and that same amount is returned; the cap to max_hp
                            // follows after both branches.
                            players[target_slot].hp += this.attack_bonus + enemies[source_slot].base_attack + enemies[source_slot].bonusAttack + (int)(enemies[source_slot].base_attack * enemies[source_slot].portionAttack);
                            hp_consumed = this.attack_bonus + enemies[source_slot].base_attack + enemies[source_slot].bonusAttack + (int)(enemies[source_slot].base_attack * enemies[source_slot].portionAttack);
                        }
                    }
                    if (is_magick == true)
                    {
                        if (usage == 0)
                        {
                            // Magic damage sets special attack against special defense, with the
                            // player's necklace bonus in place of armor.
                            hp_consumed = this.attack_bonus + enemies[source_slot].s_attack + enemies[source_slot].bonusSattack + (int)(enemies[source_slot].s_attack * enemies[source_slot].portionSattack) - (players[target_slot].s_defense + players[target_slot].necklace.stat_bonus + players[target_slot].bonusSdefense + (int)(players[target_slot].s_defense * players[target_slot].portionSdefense));
                            if (hp_consumed < 0)
                            {
                                hp_consumed = 0;
                            }
                            players[target_slot].hp -= hp_consumed;
                        }
                        if (usage == 1)
                        {
                            players[target_slot].hp += this.attack_bonus + enemies[source_slot].s_attack + enemies[source_slot].bonusSattack + (int)(enemies[source_slot].s_attack * enemies[source_slot].portionSattack);
                            hp_consumed = this.attack_bonus + enemies[source_slot].s_attack + enemies[source_slot].bonusSattack + (int)(enemies[source_slot].s_attack * enemies[source_slot].portionSattack);
                        }
                    }
                    // Runs after either branch so overhealing is cut back, e.g. 95 hp plus a 20
                    // heal on a 100 max ends at 100.
                    if (players[target_slot].hp > players[target_slot].max_hp)
                    {
                        players[target_slot].hp = players[target_slot].max_hp;
                    }
                    // A target at or below 0 hp is set to exactly 0 and marked KO and receives no
                    // status; only a surviving target goes through InflictStatus.
                    if (players[target_slot].hp <= 0)
                    {
                        players[target_slot].hp = 0;
                        players[target_slot].bad_status = "KO";
                    }
                    else
                    {
                        InflictStatus(players[target_slot].resistance, this.status, ref players[target_slot].statuses);
                    }
                }
                else
                {
                    // Inflict status
                    InflictStatus(players[target_slot].resistance, this.status, ref players[target_slot].statuses);
                }
            }
            if (side_choice == 1)
            {
                if (this.attack_bonus != 0)
                {
                    if (is_magick == false)
                    {
                        if (usage == 0)
                        {
                            // Enemy targets have no armor term, so only base defense, bonus
                            // defense and the truncated portion count against the attack.
                            hp_consumed = this.attack_bonus + enemies[source_slot].base_attack + enemies[source_slot].bonusAttack + (int)(enemies[source_slot].base_attack * enemies[source_slot].portionAttack) - (enemies[target_slot].base_defense + enemies[target_slot].bonusDefense + (int)(enemies[target_slot].base_defense * enemies[target_slot].portionDefense));
                            if (hp_consumed < 0)
                            {
                                hp_consumed = 0;
                            }
                            enemies[target_slot].hp -= hp_consumed;
                        }
                        if (usage == 1)
                        {
                            enemies[target_slot].hp += this.attack_bonus + enemies[source_slot].base_attack + enemies[source_slot].bonusAttack + (int)(enemies[source_slot].base_attack * enemies[source_slot].portionAttack);
                            hp_consumed = this.attack_bonus + enemies[source_slot].base_attack + enemies[source_slot].bonusAttack + (int)(enemies[source_slot].base_attack * enemies[source_slot].portionAttack);
                        }
                    }
                    if (is_magick == true)
                    {
                        if (usage == 0)
                        {
                            // Same magic formula as on the player side, without a necklace bonus.
                            hp_consumed = this.attack_bonus + enemies[source_slot].s_attack + enemies[source_slot].bonusSattack + (int)(enemies[source_slot].s_attack * enemies[source_slot].portionSattack) - (enemies[target_slot].s_defense + enemies[target_slot].bonusSdefense + (int)(enemies[target_slot].s_defense * enemies[target_slot].portionSdefense));
                            if (hp_consumed < 0)
                            {
                                hp_consumed = 0;
                            }
                            enemies[target_slot].hp -= hp_consumed;
                        }
                        if (usage == 1)
                        {
                            enemies[target_slot].hp += this.attack_bonus + enemies[source_slot].s_attack + enemies[source_slot].bonusSattack + (int)(enemies[source_slot].s_attack * enemies[source_slot].portionSattack);
                            hp_consumed = this.attack_bonus + enemies[source_slot].s_attack + enemies[source_slot].bonusSattack + (int)(enemies[source_slot].s_attack * enemies[source_slot].portionSattack);
                        }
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
                        InflictStatus(enemies[target_slot].resistance, this.status, ref enemies[target_slot].statuses);
                    }
                }
                else
                {
                    // Inflict status
                    InflictStatus(enemies[target_slot].resistance, this.status, ref enemies[target_slot].statuses);
                }
            }

            // Play sound
            sound.PlaySfx(attack_sound);

            // Status
            enemies[source_slot].mp -= this.sp_consumption;

            // By this point the caster's mp has dropped by sp_consumption whatever the side or
            // usage, so a check that the caster can afford the skill has to happen before Use is
            // called.
            return hp_consumed;
        }
        /// <summary>
        /// Each mesh is placed by its bone transform, then rotated about X by rot.X, then moved to
        /// position. The view looks from camera_pos toward lookat_pos with +Y up, and the
        /// projection uses a 45-degree field of view with near and far planes at 1 and 2000. Every
        /// effect is expected to expose World, View, Projection and Texture parameters, and
        /// current_tex is bound as the texture.
        /// </summary>
        public void Draw(Vector3 position, Vector3 lookat_pos, Vector3 camera_pos) // Position in 3D
        {
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * Matrix.CreateRotationX(rot.X) * Matrix.CreateTranslation(position));
                    effect.Parameters["View"].SetValue(Matrix.CreateLookAt(camera_pos,lookat_pos,Vector3.Up));
                    effect.Parameters["Projection"].SetValue(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspect_ratio, 1, 2000));
                    effect.Parameters["Texture"].SetValue(current_tex);
                }
                mesh.Draw();
            }
        }

        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// handle must equal the first field of some line in Database/EnemySkill.txt; lines are
        /// scanned in order and the first match wins. If no line matches, ReadLine returns null at
        /// the end of the file and Split then throws. The matched row needs at least 18
        /// tab-separated fields, with integers in invariant culture and booleans written as True or
        /// False.
        /// </summary>
        public EnemySkill(string handle, GraphicsDevice graphics) : base()
        {
            // Width over height of the current viewport, used as the projection aspect in Draw;
            // e.g. 1280x720 gives about 1.78.
            aspect_ratio = (float)graphics.Viewport.Width / graphics.Viewport.Height;

            animations.Add("Main", new Animation(true,  60,new Vector2(0,0),new Vector2(64,64), 3,graphics));

            // Load from enemy skill database
            StreamReader skillRead;
            skillRead = new StreamReader("Database/EnemySkill.txt");
            string[] skillData;
            skillData = skillRead.ReadLine().Split('\t');
            while (skillData[0] != handle) // Identifier by name
            {
                skillData = skillRead.ReadLine().Split('\t');
            }
            name = skillData[0];
            description = skillData[1];
            usage = int.Parse(skillData[2], CultureInfo.InvariantCulture);
            model_path = skillData[3];
            level_required = int.Parse(skillData[4], CultureInfo.InvariantCulture);
            animation_handle = skillData[5];
            attack_bonus = int.Parse(skillData[6], CultureInfo.InvariantCulture);
            sp_consumption = int.Parse(skillData[7], CultureInfo.InvariantCulture);
            // Columns 8 and 9 are taken in reverse of field order: column 9 fills for_battle and
            // column 8 fills for_menu.
            for_battle = Boolean.Parse(skillData[9]);
            for_menu = Boolean.Parse(skillData[8]);
            element = skillData[10];
            fire = Boolean.Parse(skillData[11]);
            water = Boolean.Parse(skillData[12]);
            wind = Boolean.Parse(skillData[13]);
            earth = Boolean.Parse(skillData[14]);
            is_magick = Boolean.Parse(skillData[15]);
            // This status string is the value Use later hands to InflictStatus for a surviving
            // target.
            this.status = skillData[16];
            attack_sound = skillData[17];

            // Close skill reader
            skillRead.Close();

            // Scene time
            this.scene_time = 2000;
        }

        #endregion
    }
}
