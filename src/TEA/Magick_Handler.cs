/*
 * Saves and restores a list of Magick objects for a numbered save slot as a text file inside the
 * storage container, one name per line. Both methods let the player pick a storage device, open
 * the container named by Main.storagePath, and work in its Data/SavedGames folder, creating it if
 * it is absent.
 */
using System;
using StarCross;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;

namespace TEA
{
    public class Magick_Handler
    {
        public void Save(List<Magick> magicks, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            StorageDevice device;
            IAsyncResult result;

            result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);

            // EndShowStorageDeviceSelector blocks until the selector started on the previous line
            // completes, so the device is ready before the container is opened.
            device = Guide.EndShowStorageDeviceSelector(result);

            using (container = device.OpenContainer(Main.storagePath))
            {
                string stagingDirectory, save_path;

                stagingDirectory = Path.Combine(container.Path, "Data/SavedGames/");

                Directory.CreateDirectory(stagingDirectory);

                save_path = stagingDirectory + "Magicks_" + slot + ".tea";
                StreamWriter writer = new StreamWriter(save_path);

                foreach (Magick magick in magicks)
                {
                    // Only the name is written, and Load rebuilds each Magick from that name
                    // alone.
                    writer.WriteLine(magick.name);
                }
                writer.Close();

                container.Dispose();
            }
        }
        public List<Magick> Load (int slot, GraphicsDevice gDevice, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            List<Magick> magicks = new List<Magick>();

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

                save_path = stagingDirectory + "Magicks_" + slot + ".tea";
                // A missing Magicks_<slot> file makes the StreamReader constructor throw
                // FileNotFoundException; an empty file yields an empty list.
                reader = new StreamReader(save_path);
                while (!reader.EndOfStream)
                {
                    magicks.Add(new Magick(reader.ReadLine(), gDevice));
                }
                reader.Close();

                container.Dispose();

                return magicks;
            }
        }
    }
}
