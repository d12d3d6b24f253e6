/*
 * Holds one piece of equipment, built either from explicit values or by looking up a handle in a
 * tab-separated database file.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace TEA
{
    public class Equip
    {
        public string name;
        public string description;
        public string type;
        public int stat_bonus;
        public string bad_status;
        public string good_status;
        public string support_skill;
        public string element;
        public int quantity;
        public int price_sell;
        public int price_buy;

        public string who_can_use;

        /// <summary>
        /// Sets only type, owner, name, description and bonus; prices, quantity and status fields
        /// keep their defaults.
        /// </summary>
        public Equip(string type, string who_can_use, string name, string description, int statbonus)
        {
            this.name = name;
            this.description = description;
            this.type = type;
            this.who_can_use = who_can_use;
            stat_bonus = statbonus;
        }

        public Equip(string handle)
        {
            // An empty or null handle skips the lookup and leaves every field at its default.
            if (handle != "" && handle != null)
            {
                System.IO.StreamReader r = new System.IO.StreamReader("Database/Equip.txt");
                string[] line = r.ReadLine().Split('\t');
                // The first row whose first column equals handle is used; with no match, ReadLine
                // returns null at end of file and Split throws.
                while (line[0] != handle)
                {
                    line = r.ReadLine().Split('\t');
                }
                name = line[0];
                description = line[1];
                // Column order is name, description, bonus, who can use, type, buy price, then
                // sell price.
                stat_bonus = int.Parse(line[2], System.Globalization.CultureInfo.InvariantCulture);
                who_can_use = line[3];
                type = line[4];
                price_buy = int.Parse(line[5], System.Globalization.CultureInfo.InvariantCulture);
                price_sell = int.Parse(line[6], System.Globalization.CultureInfo.InvariantCulture);
                r.Close();
            }
        }
    }
}
