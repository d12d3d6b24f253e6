/*
 * Builds a status effect by finding its handle in a tab-separated database file and copying that
 * row into turn counts, flags, a sound name and per-stat modifiers. It then draws an icon for the
 * effect from a texture passed in by the caller.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using System.IO;
using TEA;

namespace StarCross
{
    public class StatusEffect : TEA.Sprite
    {
        public bool isPositive = false;
        //Numeric values
        public int numTurns;
        public int maxTurns;
        public bool afterBattle; // should the effect be removed automatically after the player leaves battle? 
        public int strength;

        // Bonus Stats
        /*Bonus stats will always impart an additive effect on the chararacyer thy are applied to. Provides a straight boost to the character's stats.*/

        //Sound effect
        public String fightSound;

        public bool isInUse;

        /// <summary>
        /// Rows are read from the start of Database/StatusEffect.txt until the first column equals
        /// handle; with no match, ReadLine returns null at end of file and the Split call throws.
        /// </summary>
        public StatusEffect(String handle)
        {
            StreamReader r = new StreamReader("Database/StatusEffect.txt");
            string[] line = r.ReadLine().Split('\t');
            while (line[0] != handle)
            {
                line = r.ReadLine().Split('\t');
            }
            name = line[0];
            animation_path_walk = line[1];
            // Numbers are parsed with the invariant culture, so decimals in the file must use a
            // period, e.g. 0.25.
            strength = int.Parse(line[2], System.Globalization.CultureInfo.InvariantCulture);
            numTurns = int.Parse(line[3], System.Globalization.CultureInfo.InvariantCulture);
            // maxTurns reads the same column as numTurns, so a new effect starts with its full
            // turn count.
            maxTurns = int.Parse(line[3], System.Globalization.CultureInfo.InvariantCulture);
            afterBattle = Boolean.Parse(line[4]);
            isPositive = Boolean.Parse(line[5]);
            fightSound = line[6];
            // Columns 7 to 20 come in pairs per stat, an integer bonus followed by a float
            // portion, in the order HP, MP, attack, defense, special attack, special defense,
            // move.
            bonusHp = int.Parse(line[7], System.Globalization.CultureInfo.InvariantCulture);
            portionHp = float.Parse(line[8], System.Globalization.CultureInfo.InvariantCulture);
            bonusMp = int.Parse(line[9], System.Globalization.CultureInfo.InvariantCulture);
            portionMp = float.Parse(line[10], System.Globalization.CultureInfo.InvariantCulture);
            bonusAttack = int.Parse(line[11], System.Globalization.CultureInfo.InvariantCulture);
            portionAttack = float.Parse(line[12], System.Globalization.CultureInfo.InvariantCulture);
            bonusDefense = int.Parse(line[13], System.Globalization.CultureInfo.InvariantCulture);
            portionDefense = float.Parse(line[14], System.Globalization.CultureInfo.InvariantCulture);
            bonusSattack = int.Parse(line[15], System.Globalization.CultureInfo.InvariantCulture);
            portionSattack = float.Parse(line[16], System.Globalization.CultureInfo.InvariantCulture);
            bonusSdefense = int.Parse(line[17], System.Globalization.CultureInfo.InvariantCulture);
            portionSdefense = float.Parse(line[18], System.Globalization.CultureInfo.InvariantCulture);
            bonusMove = int.Parse(line[19], System.Globalization.CultureInfo.InvariantCulture);
            portionMove = float.Parse(line[20], System.Globalization.CultureInfo.InvariantCulture);
            r.Close();
            // Each newly built effect starts out not in use.
            isInUse = false;
        }

        public void Draw(SpriteBatch batch, Texture2D tex, Vector2 position)
        {
            // The 64x64 top-left region of the passed texture is scaled down to a 24x24 square at
            // position, untinted.
            batch.Draw(tex, new Rectangle((int)position.X, (int)position.Y, 24, 24), new Rectangle(0, 0, 64, 64), Color.White);
        }

    }
}
