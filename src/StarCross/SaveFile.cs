/*
 * Reads and writes numbered save slots in a storage container chosen through the device selector.
 * A slot file holds hours, minutes and seconds played on its first three lines, then one line per
 * player: Save writes player names there, and the constructor builds a TEA.Player from each such
 * line. Both methods block on the selector, bind the opened container to the caller's ref
 * argument, and dispose it before returning.
 */
namespace StarCross {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Storage;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;

    public class SaveFile {
        public List<TEA.Player> players;
        public int secondsSaved;
        public int minutesSaved;
        public int hoursSaved;

        public SaveFile()
        {
        }

        public SaveFile(
            Int32 slot,
            List<TEA.Player> playerList,
            GraphicsDevice device,
            StorageDeviceManager deviceManager,
            ref StorageContainer container)
        {
            this.players = new List<TEA.Player>();
            // Ending the selector right after beginning it waits until a device is picked.
            var storageDevice = Guide.EndShowStorageDeviceSelector(Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null));
            using (container = storageDevice.OpenContainer(TEA.Main.storagePath))
            {
                // The trailing slash lets the slot filename be appended directly, so slot 2 reads
                // .../Data/SavedGames/Saves_2.tea.
                var saveDirectory = Path.Combine(container.Path, @"Data/SavedGames/");
                if (!Directory.Exists(saveDirectory))
                {
                    Directory.CreateDirectory(saveDirectory);
                }
                // Records every existing save path, even when this slot has no file.
                TEA.Main.filenames = Directory.GetFiles(saveDirectory);
                // Any read or parse failure is swallowed, keeping whatever times and players were
                // read before it.
                try
                {
                    // With no file for the slot, the times stay zero and the player list stays
                    // empty.
                    if (File.Exists(saveDirectory + "Saves_" + slot + ".tea"))
                    {
                        StreamReader reader = new StreamReader(saveDirectory + "Saves_" + slot + ".tea");
                        this.hoursSaved = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                        this.minutesSaved = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                        this.secondsSaved = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                        while (!reader.EndOfStream)
                        {
                            // Every remaining line, blank ones included, becomes a player, and the
                            // list being filled is passed in too.
                            this.players.Add(new TEA.Player(reader.ReadLine(), device, players));
                        }
                        reader.Close();
                    }
                }
                catch
                {
                }
                container.Dispose();
            }
        }

        public void Save(
            Int32 slot,
            StorageDeviceManager deviceManager,
            TEA.Menu menu,
            List<TEA.Player> playerList,
            ref StorageContainer container)
        {
            var storageDevice = Guide.EndShowStorageDeviceSelector(Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null));
            using (container = storageDevice.OpenContainer(TEA.Main.storagePath))
            {
                var saveDirectory = Path.Combine(container.Path, @"Data/SavedGames/");
                Directory.CreateDirectory(saveDirectory);
                // Replaces any existing file for this slot.
                StreamWriter writer = new StreamWriter(saveDirectory + "Saves_" + slot + ".tea");
                writer.WriteLine(menu.hours_played);
                writer.WriteLine(menu.minutes_played);
                writer.WriteLine(menu.seconds_played);
                foreach (var player in playerList)
                {
                    writer.WriteLine(player.name);
                }
                writer.Close();
                container.Dispose();
            }

        }
    }
}
