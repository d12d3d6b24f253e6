/*
 * Keeps the equipment inventory as a list of Equip entries. Add merges amounts by name, and Attach
 * moves a piece from the list onto a player. Save and Load write and read the list as name and
 * quantity line pairs in a per-slot file inside the storage container. Load rebuilds the list
 * through Add, so repeated names in a file merge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;
using StarCross;
using System.Globalization;

namespace TEA
{
    public class Equipment_Handler
    {
        /// <summary>
        /// i counts the entries since the last name match, so it equals equips.Count only when
        /// nothing matched, including the empty list. Existing entries are capped at 99, so 95 plus
        /// 10 gives 99. A new entry gets amount added to its starting quantity with no cap.
        /// </summary>
        public void Add(List<Equip> equips, string name, int amount)
        {
            int i = 0;
            foreach (Equip e in equips)
            {
                i++;
                if (e.name == name)
                {
                    e.quantity += amount;
                    if (e.quantity > 99)
                    {
                        e.quantity = 99;
                    }
                    i = 0;
                }
            }

            if (i == equips.Count)
            {
                equips.Add(new Equip(name));
                equips[equips.Count - 1].quantity += amount;
            }
        }

        public void Attach(int equip_slot, int attachment_slot, int player_slot, List<Equip> equips, List<Player> players)
        {
            // Slot 0 takes only a Weapon, 1 Armor, 2 Ring and 3 Necklace. Any other pairing, or a
            // player whose name differs from who_can_use, leaves everything unchanged.
            if ((attachment_slot == 0 && equips[equip_slot].type == "Weapon") || (attachment_slot == 1 && equips[equip_slot].type == "Armor") || (attachment_slot == 2 && equips[equip_slot].type == "Ring") || (attachment_slot == 3 && equips[equip_slot].type == "Necklace"))
            {
                if (equips[equip_slot].who_can_use == players[player_slot].name)
                {
                    foreach (Equip e in equips)
                    {
                        // Each inventory entry whose name matches any of the player's four
                        // equipped pieces gains one, whichever slot is being filled.
                        if (players[player_slot].weapon.name == e.name || players[player_slot].armor.name == e.name || players[player_slot].ring.name == e.name || players[player_slot].necklace.name == e.name)
                        {
                            e.quantity += 1;
                        }
                    }

                    if (equips[equip_slot].type == "Weapon")
                    {
                        // The player receives a new Equip built from the name, not the inventory
                        // entry itself.
                        players[player_slot].weapon = new Equip(equips[equip_slot].name);
                    }
                    if (equips[equip_slot].type == "Armor")
                    {
                        players[player_slot].armor = new Equip(equips[equip_slot].name);
                    }
                    if (equips[equip_slot].type == "Ring")
                    {
                        players[player_slot].ring = new Equip(equips[equip_slot].name);
                    }
                    if (equips[equip_slot].type == "Necklace")
                    {
                        players[player_slot].necklace = new Equip(equips[equip_slot].name);
                    }

                    // One unit leaves the inventory, and the entry stays in the list even at zero.
                    equips[equip_slot].quantity -= 1;
                }
            }
        }

        public void Save(List<Equip> equips, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            // EndShowStorageDeviceSelector waits for the player's choice, so saving blocks until a
            // device is picked. The opened container is also assigned to the caller's ref
            // variable.
            IAsyncResult result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);

            StorageDevice device = Guide.EndShowStorageDeviceSelector(result);

            using (container = device.OpenContainer(Main.storagePath))
            {
                string path = Path.Combine(container.Path, "Data/SavedGames/");
                Directory.CreateDirectory(path);

                // Each entry becomes two lines, name then quantity, which is the pairing Load
                // reads back.
                StreamWriter writer = new StreamWriter(path + "Equips_" + slot + ".tea");

                foreach (Equip e in equips)
                {
                    writer.WriteLine(e.name);
                    writer.WriteLine(e.quantity);
                }
                writer.Close();

                container.Dispose();
            }
        }

        public List<Equip> Load(int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            List<Equip> equips = new List<Equip>();

            IAsyncResult result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);

            StorageDevice device = Guide.EndShowStorageDeviceSelector(result);

            using (container = device.OpenContainer(Main.storagePath))
            {
                string path = Path.Combine(container.Path, "Data/SavedGames/");
                Directory.CreateDirectory(path);
                // A missing file yields an empty list.
                if (File.Exists(path + "Equips_" + slot + ".tea") == true)
                {
                    StreamReader reader = new StreamReader(path + "Equips_" + slot + ".tea");
                    while (!reader.EndOfStream)
                    {
                        // Two lines are read per entry, and quantities are parsed with the
                        // invariant culture. A file with an odd line count hands null to int.Parse
                        // on the last read, which throws.
                        Add(equips, reader.ReadLine(), int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture));
                    }

                    reader.Close();
                }



                container.Dispose();

                return equips;
            }
        }
    }
}
