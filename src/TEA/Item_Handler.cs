/*
 * Manages the item list used in battle. Add merges quantities by name with a cap of 99. Use
 * applies one item's HP, MP and status effects to a player or enemy and spends one unit. Save and
 * Load keep the list as name and quantity line pairs in a per-slot file in the storage container.
 * Load goes back through Add, so repeated names in a file merge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using StarCross;
using System.IO;
using System.Globalization;

namespace TEA
{
    public class Item_Handler
    {
        /// <summary>
        /// i equals items.Count only when no name matched, including the empty-list case. A newly
        /// added item gets amount on top of its starting quantity without the 99 cap.
        /// </summary>
        public void Add(string name, int amount, List<Item> items)
        {
            int i = 0;
            foreach (Item item in items)
            {
                i++;
                if (item.name == name)
                {
                    item.quantity += amount;
                    if (item.quantity > 99)
                    {
                        item.quantity = 99;
                    }
                    i = 0;
                }
            }

            if (i == items.Count)
            {
                items.Add(new Item(name));
                items[items.Count - 1].quantity += amount;
            }
            
        }

        /// <summary>
        /// side_choice 1 targets players[target_slot] and 0 targets enemies[target_slot]. Any other
        /// value changes no one, but the item is still spent and its sound played. Returns the HP
        /// change, or the MP change when the item has both.
        /// </summary>
        public int Use(int side_choice, int item_slot, int target_slot,
                       List<Item> items, List<Player> players,
                       List<Enemy> enemies, Sound sound)
        {
            // value ends as the item's listed change, not the amount applied after clamping.
            // Example: healing 50 at 80 of 100 hp returns 50, though only 20 was restored.
            int value = 0;
            if (side_choice == 1)
            {
                if (items[item_slot].change_hp != 0)
                {
                    players[target_slot].hp += items[item_slot].change_hp;
                    if (players[target_slot].hp > players[target_slot].max_hp)
                    {
                        players[target_slot].hp = players[target_slot].max_hp;
                    }
                    // Example: 10 hp with change_hp -15 gives -5, which is set to 0 with
                    // bad_status "KO".
                    if (players[target_slot].hp <= 0)
                    {
                        players[target_slot].hp = 0;
                        players[target_slot].bad_status = "KO";
                    }
                    value = items[item_slot].change_hp;
                }

                if (items[item_slot].change_mp != 0)
                {
                    players[target_slot].mp += items[item_slot].change_mp;
                    if (players[target_slot].mp > players[target_slot].max_mp)
                    {
                        players[target_slot].mp = players[target_slot].max_mp;
                    }
                    if (players[target_slot].mp < 0)
                    {
                        players[target_slot].mp = 0;
                    }
                    value = items[item_slot].change_mp;
                }

                // Every status whose name equals status_cure is switched off, so one item can
                // clear several matching entries.
                foreach (StatusEffect status in players[target_slot].statuses)
                {
                    if (status.name == items[item_slot].status_cure)
                    {
                        status.isInUse = false;
                    }
                }

                // This runs after the HP step, so an item whose status_cure is "KO" removes a KO
                // that its own damage just set.
                if (players[target_slot].bad_status == items[item_slot].status_cure)
                {
                    players[target_slot].bad_status = null;
                }
            }

            // The enemy branch mirrors the player branch field for field.
            if (side_choice == 0)
            {
                if (items[item_slot].change_hp != 0)
                {
                    enemies[target_slot].hp += items[item_slot].change_hp;
                    if (enemies[target_slot].hp > enemies[target_slot].max_hp)
                    {
                        enemies[target_slot].hp = enemies[target_slot].max_hp;
                    }
                    if (enemies[target_slot].hp <= 0)
                    {
                        enemies[target_slot].hp = 0;
                        enemies[target_slot].bad_status = "KO";
                    }
                    value = items[item_slot].change_hp;
                }

                if (items[item_slot].change_mp != 0)
                {
                    enemies[target_slot].mp += items[item_slot].change_mp;
                    if (enemies[target_slot].mp > enemies[target_slot].max_mp)
                    {
                        enemies[target_slot].mp = enemies[target_slot].max_mp;
                    }
                    if (enemies[target_slot].mp < 0)
                    {
                        enemies[target_slot].mp = 0;
                    }
                    value = items[item_slot].change_mp;
                }

                foreach (StatusEffect status in enemies[target_slot].statuses)
                {
                    if (status.name == items[item_slot].status_cure)
                    {
                        status.isInUse = false;
                    }
                }

                if (enemies[target_slot].bad_status == items[item_slot].status_cure)
                {
                    enemies[target_slot].bad_status = null;
                }
            }

            // Quantity drops by one whatever the outcome, and the entry stays in the list at zero.
            items[item_slot].quantity -= 1;

            sound.PlaySfx(items[item_slot].use_sound);
            return value;
        }


        public void Save(List<Item> items, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            // As with equipment saves, the selector call blocks until a device is chosen. The
            // container is handed back through the ref parameter.
            IAsyncResult result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);

            StorageDevice device = Guide.EndShowStorageDeviceSelector(result);

            using (container = device.OpenContainer(Main.storagePath))
            {
                string path = Path.Combine(container.Path, "Data/SavedGames/");
                Directory.CreateDirectory(path);

                // Items_<slot>.tea holds alternating name and quantity lines.
                StreamWriter writer = new StreamWriter(path + "Items_" + slot + ".tea");

                foreach (Item i in items)
                {
                    writer.WriteLine(i.name);
                    writer.WriteLine(i.quantity);
                }
                writer.Close();

                container.Dispose();
            }
        }

        public List<Item> Load(int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            List<Item> items = new List<Item>();

            IAsyncResult result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);

            StorageDevice device = Guide.EndShowStorageDeviceSelector(result);

            using (container = device.OpenContainer(Main.storagePath))
            {
                string path = Path.Combine(container.Path, "Data/SavedGames/");
                Directory.CreateDirectory(path);
                // With no save file, the returned list stays empty.
                if (File.Exists(path + "Items_" + slot + ".tea") == true)
                {
                    StreamReader reader = new StreamReader(path + "Items_" + slot + ".tea");
                    while (!reader.EndOfStream)
                    {
                        // Each pass reads two lines. An odd line count passes null to int.Parse,
                        // which throws.
                        Add(reader.ReadLine(), int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture), items);
                    }

                    reader.Close();
                }



                container.Dispose();

                return items;
            }
        }
    }
}
