/*
 * Holds one item's effects, flags and prices, built from explicit values or from the matching row
 * of a tab-separated database file.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace TEA
{
    public class Item
    {
        public string name;
        public int change_hp;
        public int change_mp;
        public string status_cure;
        public string description;
        public int quantity;
        public bool for_menu;
        public bool for_battle;
        public bool key_item;
        public int price_sell;
        public int price_buy;
        public string use_sound;

        public Item(string name, int hp, int mp, string description)
        {
            this.name = name;
            change_hp = hp;
            change_mp = mp;
            this.description = description;
        }

        /// <summary>
        /// Unlike Equip, any handle, empty included, triggers a scan of Database/Item.txt; a handle
        /// with no row ends with Split on the null returned at end of file.
        /// </summary>
        public Item(string handle)
        {
            System.IO.StreamReader r = new System.IO.StreamReader("Database/Item.txt");
            string[] line = r.ReadLine().Split('\t');
            while (line[0] != handle)
            {
                line = r.ReadLine().Split('\t');
            }
            name = line[0];
            // Integers here are parsed with the current culture rather than the invariant one.
            change_hp = int.Parse(line[1]);
            change_mp = int.Parse(line[2]);
            description = line[3];
            // Column 4 is the battle flag and column 5 the menu flag.
            for_battle = Boolean.Parse(line[4]);
            for_menu = Boolean.Parse(line[5]);
            key_item = Boolean.Parse(line[6]);
            status_cure = line[7];
            price_buy = int.Parse(line[8]);
            price_sell = int.Parse(line[9]);
            use_sound = line[10];
            r.Close();
        }

    }
}
