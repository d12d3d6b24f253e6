/*
 * Rotates the party order on a keypress, and saves or restores player characters for a save slot.
 * Update uses timer as a cooldown, so holding the key advances the rotation at most once every 300
 * ms. Save writes the main party to Players_<slot> and the side roster to SidePlayers_<slot> as
 * fixed 21-line text records. Load reads either file back by prefix, building each Player and
 * overwriting its fields in the order they were written.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using StarCross;
using System.IO;
using System.Globalization;

namespace TEA
{
    public class Player_Handler
    {
        /// <summary>
        /// Milliseconds left before RightShift may rotate the party again; 0 means ready.
        /// </summary>
        protected int timer;

        public void Update(GameTime gametime, List<Player> players)
        {
            // Counted down by elapsed time and clamped at 0, so a long frame cannot leave it
            // negative and the equality check below can still pass.
            timer -= gametime.ElapsedGameTime.Milliseconds;

            if (timer < 0)
            {
                timer = 0;
            }

            KeyboardState state;

            state = Keyboard.GetState();

            if (timer == 0 && state.IsKeyDown(Keys.RightShift))
            {
                timer = 300;

                // With a single player there is nothing to rotate, but the cooldown still starts.
                if (players.Count > 1)
                {
                    // The second player takes the leader's position and animation before the
                    // rotation, so the new leader appears exactly where the old one stood.
                    players[1].pos = players[0].pos;
                    players[1].animation_handle = players[0].animation_handle;

                    foreach (Player p in players)
                    {
                        // Each slot moves down by one, and slot 0 wraps to the last slot. For
                        // example, three players in slots 0, 1 and 2 become 2, 0 and 1, so the
                        // former second member now leads. This assumes the slots already run from
                        // 0 to Count - 1 without gaps.
                        p.party_slot--;

                        if (p.party_slot < 0)
                        {
                            p.party_slot = players.Count - 1;
                        }
                    }
                    // Sorting by the new slots reorders the list in place, so index 0 is the new
                    // leader for any caller holding the same list.
                    players.Sort((p1, p2) => p1.party_slot.CompareTo(p2.party_slot));
                }
            }
        }
        public void Save(List<Player> players, List<Player> side_players, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            StorageDevice device;
            IAsyncResult result;

            result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);

            device = Guide.EndShowStorageDeviceSelector(result);

            using (container = device.OpenContainer(Main.storagePath))
            {
                string stagingDirectory, save_path;
                StreamWriter writer;

                stagingDirectory = Path.Combine(container.Path, "Data/SavedGames/");

                Directory.CreateDirectory(stagingDirectory);

                // Overwrites any earlier Players file for this slot.
                save_path = stagingDirectory + "Players_" + slot + ".tea";
                    writer = new StreamWriter(save_path);

                foreach (Player player in players)
                {
                    writer.WriteLine(player.name);
                    // Positions are truncated to whole numbers, so fractional coordinates are not
                    // restored exactly; Load parses them with int.Parse.
                    writer.WriteLine((int)player.pos.X);
                    writer.WriteLine((int)player.pos.Y);
                    writer.WriteLine((int)player.pos.Z);
                    writer.WriteLine(player.hp);
                    writer.WriteLine(player.max_hp);
                    writer.WriteLine(player.mp);
                    writer.WriteLine(player.max_mp);
                    writer.WriteLine(player.base_attack);
                    writer.WriteLine(player.base_defense);
                    writer.WriteLine(player.s_attack);
                    writer.WriteLine(player.s_defense);
                    writer.WriteLine(player.resistance);
                    writer.WriteLine(player.current_experience);
                    writer.WriteLine(player.needed_experience);
                    writer.WriteLine(player.level);
                    
                    // Builds a comma-separated list of the names of in-use statuses: A and B give
                    // "A,B" once the trailing comma is cut off. With no active status the value
                    // stays null, and WriteLine writes an empty line.
                    string statusList = null;
                    foreach (StatusEffect status in player.statuses)
                    {
                        if (status.isInUse == true)
                        {
                            statusList = statusList + status.name + ",";
                        }
                    }
                    if (statusList != null)
                    {
                        statusList = statusList.Substring(0, statusList.Length - 1);
                    }
                    writer.WriteLine(statusList);

                    // The four equipment names close the 21-line record: name, three coordinates,
                    // twelve stats, the status line and these four. Load reads exactly this order.
                    writer.WriteLine(player.weapon.name);
                    writer.WriteLine(player.armor.name);
                    writer.WriteLine(player.ring.name);
                    writer.WriteLine(player.necklace.name);
                }

                writer.Close();

                // Side players use the same record layout in their own file, so one Load method
                // reads either file by prefix.
                save_path = stagingDirectory + "SidePlayers_" + slot + ".tea";
                writer = new StreamWriter(save_path);

                foreach (Player player in side_players)
                {
                    writer.WriteLine(player.name);
                    writer.WriteLine((int)player.pos.X);
                    writer.WriteLine((int)player.pos.Y);
                    writer.WriteLine((int)player.pos.Z);
                    writer.WriteLine(player.hp);
                    writer.WriteLine(player.max_hp);
                    writer.WriteLine(player.mp);
                    writer.WriteLine(player.max_mp);
                    writer.WriteLine(player.base_attack);
                    writer.WriteLine(player.base_defense);
                    writer.WriteLine(player.s_attack);
                    writer.WriteLine(player.s_defense);
                    writer.WriteLine(player.resistance);
                    writer.WriteLine(player.current_experience);
                    writer.WriteLine(player.needed_experience);
                    writer.WriteLine(player.level);

                    string statusList = null;
                    foreach (StatusEffect status in player.statuses)
                    {
                        if (status.isInUse == true)
                        {
                            statusList = statusList + status.name + ",";
                        }
                    }
                    if (statusList != null)
                    {
                        statusList = statusList.Substring(0, statusList.Length - 1);
                    }
                    writer.WriteLine(statusList);

                    writer.WriteLine(player.weapon.name);
                    writer.WriteLine(player.armor.name);
                    writer.WriteLine(player.ring.name);
                    writer.WriteLine(player.necklace.name);
                }

                writer.Close();

                container.Dispose();
            }
        }
        /// <summary>
        /// Reads the file_prefix_&lt;slot&gt; file ("Players" or "SidePlayers"); returns an empty list
        /// when it is missing. The loop assumes whole 21-line records, and a short file makes Parse
        /// throw.
        /// </summary>
        public List<Player> Load(string file_prefix, int slot, GraphicsDevice gDevice, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            List<Player> players = new List<Player>();

            StorageDevice device;
            IAsyncResult result;

            result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);

            device = Guide.EndShowStorageDeviceSelector(result);

            using (container = device.OpenContainer(Main.storagePath))
            {
                string stagingDirectory, save_path;
                StreamReader reader;

                stagingDirectory = Path.Combine(container.Path, "Data/SavedGames/");

                Directory.CreateDirectory(stagingDirectory);

                if (File.Exists(stagingDirectory + file_prefix + "_" + slot + ".tea"))
                {
                    save_path = stagingDirectory + file_prefix + "_" + slot + ".tea";
                    reader = new StreamReader(save_path);

                    while (!reader.EndOfStream)
                    {
                        // Each record becomes a new Player. The constructor also receives the list
                        // being filled, which does not yet contain the player being built.
                        players.Add(new Player(reader.ReadLine(), gDevice, players));
                        // Later fields are written onto the last list entry, which is the player
                        // just added.
                        players[players.Count - 1].Set(new Vector3(int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture), int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture), int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture)));
                        players[players.Count - 1].hp = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                        players[players.Count - 1].max_hp = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                        players[players.Count - 1].mp = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                        players[players.Count - 1].max_mp = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                        players[players.Count - 1].base_attack = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                        players[players.Count - 1].base_defense = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                        players[players.Count - 1].s_attack = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                        players[players.Count - 1].s_defense = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                        players[players.Count - 1].resistance = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                        players[players.Count - 1].current_experience = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                        players[players.Count - 1].needed_experience = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                        players[players.Count - 1].level = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                        // The status line is split back into names. An empty line, from a player
                        // with no statuses, yields a one-element array holding an empty string.
                        players[players.Count - 1].statusF = reader.ReadLine().Split(',');
                        // Each piece of equipment is rebuilt from its saved name alone.
                        players[players.Count - 1].weapon = new Equip(reader.ReadLine());
                        players[players.Count - 1].armor = new Equip(reader.ReadLine());
                        players[players.Count - 1].ring = new Equip(reader.ReadLine());
                        players[players.Count - 1].necklace = new Equip(reader.ReadLine());
                    }

                    reader.Close();
                }

                container.Dispose();

                return players;
            }
        }
    }
}
