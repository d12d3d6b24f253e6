/*
 * Persists the current map and the per-map object data for numbered save slots inside the storage
 * container. Live per-map files sit in a staging folder, Data/SavedGames/MapData, and each slot
 * keeps its own copy in MapData_<slot>. SaveObjectData copies staging into the slot folder, and
 * LoadObjectData copies the slot folder back into staging. Save and Load call these first and then
 * write or read Maps_<slot> and Structures_<slot>, which hold the map name, its enemy flag, and
 * the NPC and structure flags. Each method asks for a storage device and opens the container on
 * its own.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using StarCross;

namespace TEA
{
    public class Map_Handler
    {
        /// <summary>
        /// Only map names in this array are copied between the staging and slot folders, so files
        /// for any other name are skipped by both copy loops.
        /// </summary>
        private string[] maps = {   "MountainForest_Start", "MountainForest_SunlitPath", "MountainForest_EveningPath",
                                    "MountainForest_QuietLake", "MountainForest_Cabin", "RielsHouse", "MountainForest_MorningRoad",
                                    "MountainForest_ForkedCrossing", "MountainForest_EasyTrail", "MountainForest_HardTrail",
                                    "AvianVillage", "AvianVillage_ItemShop", "AvianVillage_WeaponShop",
                                    "PriarShip_Cockpit",

                                    "Daku_StarPort3", "Daku_CityStreets",
                                    "Daku_MarketDistrict",
                                    
                                    "Daku_ItemShop", "Daku_EquipShop",
                                
                                    "Daku_MinersPub",
                                    
                                    "Wilderness_SnowyPath", "Wilderness_Mines", "Wilderness_MineEntrance", "Wilderness_Cliff",

                                    "Mines_Junction", "Mines_EasternPath", "Mines_WesternPath", 
                                    "Mines_CrystalClearing", "Mines_CrystalChamber",

                                    "Falcon-1_Cockpit", "Falcon-1_Lounge",

                                    "Luxon_LandingSite", "Luxon_Expanse", "Luxon_Range", "Luxon_Craig",

                                    "AncientCity_Entrance", "AncientCity_ArmorShop", "AncientCity_WeaponShop",
                                    "AncientCity_ItemShop", "AncientCity_Inn", "AncientCity_ElderCloyster",
                                    "AncientCity_Sanctuary", "AncientCity_Plaza", "AncientCity_GuildHalls",
                                    "GuildHalls_Lounge",

                                    "GloopaVillage", "GloopaVillage_EldersHouse", "GloopaVillage_InsideEldersHouse",
                                    "GloopaVillage_Traders", "GloopaVillage_ItemShop", "GloopaVillage_ArmorShop",

                                    "Kragin_Settlement", "Kragin_LandingSite", "Kragin_Caverns", "Kragin_InnerCaverns",
                                    "Kragin_Stream", "Kragin_DeepCaverns",

                                    "ProvingGround_Entrance", "ProvingGround_SpiralPath", "ProvingGround_Bridge",
                                    "ProvingGround_EmeraldChamber", "ProvingGround_Nexus", "ProvingGround_Depths",
                                    "ProvingGround_LavaLake",

                                    "Rukas_LandingSite", "Rukas_Shores", "Rukas_SunnySide", "Rukas_Jungles", "Rukas_Clearing",

                                    "Ruins_Entrance", "Ruins_Stairway", "Ruins_LitStairway", "Ruins_Nexus", "Ruins_Catacombs",
                                    "Ruins_AncientSeal", "Ruins_AncientHalls", "Ruins_Library", "Ruins_KnowledgeChamber",

                                    "CyphanVillage", "CyphanVillage_Circle", "CyphanVillage_EquipShop", "CyphanVillage_ItemShop",

                                    "Krux_LandingSite", "Krux_Wasteland", "Krux_Cracks",

                                    "Sanctuary_Entrance", "Sanctuary_Stairway", "Sanctuary_Nexus", "Sanctuary_ConduitPath",
                                    "Sanctuary_Conduit", "Sanctuary_InnerConduit", "Sanctuary_Maze", "Sanctuary_DownwardStairs",
                                    "Sanctuary_Depths", "Sanctuary_Cathedral", "Sanctuary_FallingCathedral"};

        /// <summary>
        /// Removes the staging folder and everything in it; the next LoadObjectData or
        /// SaveObjectData call recreates it. Directory.Delete throws if the folder does not exist
        /// yet.
        /// </summary>
        public void ClearNpcData(StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            StorageDevice device;
            IAsyncResult result;

            result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);

            device = Guide.EndShowStorageDeviceSelector(result);

            using (container = device.OpenContainer(Main.storagePath))
            {
                string stagingDirectory;

                stagingDirectory = Path.Combine(container.Path, "Data/SavedGames/MapData/");

                //delete mapData
                Directory.Delete (stagingDirectory, true);

                container.Dispose();
            }
        }
        
        public void Save(Map map, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            // This runs before the map is written, so the slot folder receives the staging files
            // as they are when Save starts; map.SaveObjectData is called only at the end.
            SaveObjectData(slot, deviceManager, ref container);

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

                // Maps_<slot> holds the map name and its contains_enemies flag, then two lines per
                // NPC in map.npcs order: event_group and is_hidden. For example, a map with two
                // NPCs gives six lines.
                save_path = stagingDirectory + "Maps_" + slot + ".tea";
                    writer = new StreamWriter(save_path);

                writer.WriteLine(map.name);
                writer.WriteLine(map.contains_enemies);

                foreach (Npc npc in map.npcs)
                {
                    writer.WriteLine(npc.event_group);
                    writer.WriteLine(npc.is_hidden);
                }

                writer.Close();

                // Structures_<slot> holds one isHidden line per structure, in map.structures
                // order.
                save_path = stagingDirectory + "Structures_" + slot + ".tea";
                writer = new StreamWriter(save_path);

                foreach (Structure structure in map.structures)
                {
                    writer.WriteLine(structure.isHidden);
                }
                
                writer.Close();

                container.Dispose();

                map.SaveObjectData(deviceManager, ref container);
            }
        }
        public Map Load(ref List<Npc> npcs, int slot, GraphicsDevice gDevice, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            // Fills the staging folder from the slot folder before the Map is constructed, so
            // staging already holds the slot's per-map files when the constructor runs.
            LoadObjectData(slot, deviceManager, ref container);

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

                save_path = stagingDirectory + "Maps_" + slot + ".tea";
                reader = new StreamReader(save_path);

                // The map is rebuilt from its saved name, and the saved flags are then laid over
                // its newly created NPCs and structures.
                Map map = new Map(reader.ReadLine(), gDevice);
                map.contains_enemies = bool.Parse(reader.ReadLine());

                // Reading relies on the new map having the same NPCs in the same order as when it
                // was saved. If fewer lines were saved, ReadLine returns null and int.Parse or
                // bool.Parse throws.
                foreach (Npc npc in map.npcs)
                {
                    npc.event_group = int.Parse(reader.ReadLine());
                    npc.is_hidden = bool.Parse(reader.ReadLine());
                }

                reader.Close();

                save_path = stagingDirectory + "Structures_" + slot + ".tea";
                reader = new StreamReader(save_path);

                // Structures are also matched by position: the Nth line goes to the Nth structure.
                foreach (Structure structure in map.structures)
                {
                    structure.isHidden = bool.Parse(reader.ReadLine());
                }

                reader.Close();

                container.Dispose();

                return map;
            }
        }
        /// <summary>
        /// Replaces the contents of the staging folder with the slot's saved copies.
        /// </summary>
        public void LoadObjectData(int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            StorageDevice device;
            IAsyncResult result;

            result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);

            device = Guide.EndShowStorageDeviceSelector(result);

            using (container = device.OpenContainer(Main.storagePath))
            {
                string stagingDirectory, save_path;

                stagingDirectory = Path.Combine(container.Path, "Data/SavedGames/MapData/");
                save_path = Path.Combine(container.Path, "Data/SavedGames/MapData_" + slot + "/");

                // Creating the folder first lets the recursive Delete succeed even on a first run.
                // Recreating it afterwards leaves staging empty, so a map with no saved copy in
                // the slot ends up with no staged file.
                Directory.CreateDirectory(stagingDirectory);

                Directory.Delete(stagingDirectory, true);

                Directory.CreateDirectory(stagingDirectory);
                // The slot folder is created if it is absent, so for a new slot the File.Exists
                // checks below simply find nothing.
                Directory.CreateDirectory(save_path);

                foreach (string map in maps)
                {
                    // A failed copy is swallowed for that map alone, and the loop continues with
                    // the next name.
                    try
                    {
                        // Each map has up to two files, <name>.tea and <name>_S.tea. Each is
                        // copied only if present, and it overwrites any existing target.
                        if (File.Exists(save_path + map + ".tea"))
                        {
                            File.Copy(save_path + map + ".tea", stagingDirectory + map + ".tea", true);
                        }
                        if (File.Exists(save_path + map + "_S.tea"))
                        {
                            File.Copy(save_path + map + "_S.tea", stagingDirectory + map + "_S.tea", true);
                        }
                    }
                    catch { }
                }

                container.Dispose();
            }
        }
        /// <summary>
        /// Works like LoadObjectData in the other direction: it replaces the contents of the slot
        /// folder with the current staging files.
        /// </summary>
        public void SaveObjectData(int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            StorageDevice device;
            IAsyncResult result;

            result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);

            device = Guide.EndShowStorageDeviceSelector(result);

            using (container = device.OpenContainer(Main.storagePath))
            {
                string stagingDirectory, save_path;

                stagingDirectory = Path.Combine(container.Path, "Data/SavedGames/MapData/");
                save_path = Path.Combine(container.Path, "Data/SavedGames/MapData_" + slot + "/");

                // Both folders are made to exist, then the slot folder is deleted and recreated
                // empty, so copies of maps that are no longer staged do not survive in the slot.
                Directory.CreateDirectory(stagingDirectory);
                Directory.CreateDirectory(save_path);

                Directory.Delete(save_path, true);

                Directory.CreateDirectory(save_path);

                foreach (string map in maps)
                {
                    try
                    {
                        // Same two-file pattern as LoadObjectData, copied from staging into the
                        // slot.
                        if (File.Exists(stagingDirectory + map + ".tea"))
                        {
                            File.Copy(stagingDirectory + map + ".tea", save_path + map + ".tea", true);
                        }
                        if (File.Exists(stagingDirectory + map + "_S.tea"))
                        {
                            File.Copy(stagingDirectory + map + "_S.tea", save_path + map + "_S.tea", true);
                        }
                    }
                    catch { }
                }

                container.Dispose();
            }
        }
    }
}
