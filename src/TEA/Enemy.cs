/*
 * Defines a battle enemy. One constructor fills it from a tab-separated database row, builds its
 * skills and animations and places it by party slot. Attack applies its damage to a player or to
 * another enemy, and Draw renders its model with a toon technique from the battle camera. The
 * constructor reads the current enemy list only to count it, so an enemy is built before it is
 * added to that list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace TEA
{
    public class Enemy : Sprite
    {
        public int move_speed;
        public int move_delay; // the speed between movements in enemy heavy scenes 
        // or diagonal traversal
        public Vector2 screen_pos;
        public int aggression;
        public int minimum_range;
        public int maximum_range;
        public int bravery;    // amount of health before enemy attempts to escape
        public int max_bravery;
        public int reward_xp;
        public int reward_gold;
        public string reward_item;
        public string attack_sound;
        public List<EnemySkill> skills;
        public String[] moves;
        public int player_target;

        public float fire;
        public float water;
        public float wind;
        public float earth;
        public bool flying;
        public bool aquatic;
        public bool beast;
        public bool reptilian;
        public bool insect;
        public bool plant;
        public bool humanoid;

        public enum AiState { Attack, Defend };
        public Rectangle action;
        public Rectangle spot;
        public AiState aistate;

        public void Update(Vector2 vector, GameTime gametime)
        {

        }

        public void Draw(SpriteBatch batch, Battle battle)
        {
            // Each mesh is placed by its parent bone, then tilted by rot.X, turned by rot.Y and
            // moved to pos.
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect currenteffect in mesh.Effects)
                {
                    currenteffect.CurrentTechnique = currenteffect.Techniques["Toon"];
                    currenteffect.Parameters["LightDirection"].SetValue(Vector3.Up);
                    currenteffect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * Matrix.CreateRotationX(rot.X) * Matrix.CreateRotationY(rot.Y) * Matrix.CreateTranslation(pos));
                    // The view looks from the battle camera toward the ground position, and the
                    // projection uses a 45 degree field of view with planes at 1 and 2000.
                    currenteffect.Parameters["View"].SetValue(Matrix.CreateLookAt(battle.camera_pos, battle.ground_pos, Vector3.Up));
                    currenteffect.Parameters["Projection"].SetValue(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspect_ratio, 1.0f, 2000));

                    // The texture parameter is set only when it differs from the one the effect
                    // already holds.
                    if (current_tex != currenteffect.Parameters["Texture"].GetValueTexture2D())
                    {
                        currenteffect.Parameters["Texture"].SetValue(current_tex);
                    }
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// side selects the target side: 0 hits player target, 1 hits enemy target, and any other
        /// value deals no damage. target is a float cast to an index.
        /// </summary>
        public int Attack(int source, float side, float target, ref List<Enemy> enemies, ref List<Player> players)
        {
            
            int total_damage = 0;
            
            // side is compared exactly, so only 0.0 and 1.0 select a branch, and target is
            // truncated, e.g. 1.7 indexes entry 1.
            if (side == 0)
            {
                // Damage is attack (base + bonus + truncated base*portion) minus defense (base +
                // armor bonus + bonus + truncated base*portion), integer-divided by the target's
                // defend value. Example: attack 20+2+10=32, defense 10+5+0+2=17, difference 15;
                // defend 1 gives 15, defend 2 gives 7, and defend 0 throws DivideByZeroException.
                total_damage = ((enemies[source].base_attack + enemies[source].bonusAttack + (int)(enemies[source].base_attack * enemies[source].portionAttack)) - (players[(int)target].base_defense + players[(int)target].armor.stat_bonus + players[(int)target].bonusDefense + (int)(players[(int)target].base_defense * players[(int)target].portionDefense))) / players[(int)target].defend;
                // Negative results are clamped so a strong defense never heals; -3/2 truncates to
                // -1 and then becomes 0.
                if (total_damage < 0) { total_damage = 0; }
                players[(int)target].hp -= total_damage;
                // HP is floored at 0 and the target is marked KO.
                if (players[(int)target].hp <= 0) { players[(int)target].hp = 0; players[(int)target].bad_status = "KO"; }
            }
            if (side == 1)
            {
                // Against an enemy target no defense or divisor applies, so the full attack value
                // is dealt.
                total_damage = (enemies[source].base_attack + enemies[source].bonusAttack + (int)(enemies[source].base_attack*enemies[source].portionAttack));
                if (total_damage < 0) { total_damage = 0; }
                enemies[(int)target].hp -= total_damage;
                if (enemies[(int)target].hp <= 0) { enemies[(int)target].hp = 0; enemies[(int)target].bad_status = "KO"; }
            }

            // Returns the damage dealt, or 0 when side matched neither branch.
            return total_damage;
        }

        /// <summary>
        /// Lightweight constructor that sets position, slot, speed, rewards, HP with an equal max
        /// HP, and a fixed base attack of 17. It reads no database, creates no skills list and adds
        /// no animations.
        /// </summary>
        public Enemy(string tex_walk_path, Vector3 set_pos, int slot, int move_speed, int enemy_hp, int enemy_exp, int enemy_gold)
        {
            animation_path_walk =  tex_walk_path;
            pos = set_pos;
            party_slot = slot;
            this.move_speed = move_speed;
            hp = enemy_hp;
            max_hp = enemy_hp;
            base_attack = 17;
            reward_xp = enemy_exp;
            reward_gold = enemy_gold;
            animation_handle = "Ready";
        }

        public Enemy(string handle, List<Enemy> enemies, GraphicsDevice device)
        {
            aspect_ratio = (float)device.Viewport.Width/device.Viewport.Height;
            rot.X = -.2f;
            skills = new List<EnemySkill>();
            StreamReader r = new StreamReader("Database/Enemy.txt");
            string[] line = r.ReadLine().Split('\t');
            // Scans Database/Enemy.txt from the top for the first row whose first column equals
            // handle; with no match, ReadLine returns null at end of file and the Split call
            // throws.
            while (line[0] != handle)
            {
                line = r.ReadLine().Split('\t');
            }
            name = line[0];
            move_speed = int.Parse(line[1], System.Globalization.CultureInfo.InvariantCulture);
            animation_path_walk = line[2];
            hp = int.Parse(line[3], System.Globalization.CultureInfo.InvariantCulture);
            max_hp = int.Parse(line[4], System.Globalization.CultureInfo.InvariantCulture);
            resistance = int.Parse(line[5], System.Globalization.CultureInfo.InvariantCulture);
            base_attack = int.Parse(line[6], System.Globalization.CultureInfo.InvariantCulture);
            base_defense = int.Parse(line[7], System.Globalization.CultureInfo.InvariantCulture);
            s_attack = int.Parse(line[8], System.Globalization.CultureInfo.InvariantCulture);
            s_defense = int.Parse(line[9], System.Globalization.CultureInfo.InvariantCulture);
            reward_xp = int.Parse(line[10], System.Globalization.CultureInfo.InvariantCulture);
            reward_gold = int.Parse(line[11], System.Globalization.CultureInfo.InvariantCulture);
            reward_item = line[12];
            fire = float.Parse(line[13], System.Globalization.CultureInfo.InvariantCulture);
            water = float.Parse(line[14], System.Globalization.CultureInfo.InvariantCulture);
            wind = float.Parse(line[15], System.Globalization.CultureInfo.InvariantCulture);
            earth = float.Parse(line[16], System.Globalization.CultureInfo.InvariantCulture);
            flying = Boolean.Parse(line[17]);
            aquatic = Boolean.Parse(line[18]);
            beast = Boolean.Parse(line[19]);
            reptilian = Boolean.Parse(line[20]);
            insect = Boolean.Parse(line[21]);
            plant = Boolean.Parse(line[22]);
            humanoid = Boolean.Parse(line[23]);
            attack_sound = line[24];
            model_path = line[25];
            // Column 26 is a comma list of moves. For example, "attack,Flame,defend" keeps all
            // three in moves but creates only one EnemySkill, because attack and defend are
            // skipped.
            moves = line[26].Split(',');

            foreach (string move in moves)
            {
                if (move != "attack" && move != "defend") {
                    skills.Add(new EnemySkill(move, device));
                }
            }

            r.Close();

            // The slot is the count of enemies already present. Slot 0 sits at (-80, 0, -32) and
            // slot 2 at (80, 0, -16), each later slot 80 further along X and 8 along Z.
            party_slot = enemies.Count;
            pos = new Vector3((-80 + (80*party_slot)), 0, (-32 + (8 * party_slot)));
            
            // Sheet rows are 64 pixels tall: Ready at y 0, Fight at 64, Hit at 128, KO at 192, and
            // Helped reuses the Ready row.
            animations.Add("Ready", new Animation("Ready", true, 240, new Vector2(0, 0), new Vector2(128, 64), 1, device));
            animations.Add("Fight", new Animation("Fight", true, 60, new Vector2(0, 64), new Vector2(128, 64), 1, device));
            animations.Add("Hit", new Animation("Hit", true, 60, new Vector2(0, 128), new Vector2(128, 64), 1, device));
            animations.Add("Helped", new Animation("Helped", true, 240, new Vector2(0, 0), new Vector2(128, 64), 1, device));
            animations.Add("KO", new Animation("KO", false, 120, new Vector2(0, 192), new Vector2(128, 64), 1, device));
            animation_handle = "Ready";

        }

        /// <summary>
        /// Only logs to the console when the garbage collector reclaims an enemy.
        /// </summary>
        ~Enemy() {
            System.Console.WriteLine("Enemy Destroyed");
        }

        public void Dispose()
        {
            // Drops the reference to the walk texture without disposing it or the model.
            animation_tex_walk = null;
        }
    }
}
