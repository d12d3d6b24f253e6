/*
 * Saves and loads a per-slot list of locations as plain text, one world name per line, inside a
 * storage container picked through the platform storage-device selector. Save and Load both block
 * on the selector, open the container at TEA.Main.storagePath, create Data/SavedGames/ if needed
 * and use the same file name. A list saved to a slot therefore loads back from that slot in the
 * same order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using TEA;

namespace StarCross
{
    public class LocationHandler
    {
        /// <summary>
        /// Save Location data .tea file
        /// </summary>
        public void Save(List<Location> locations, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            // Begin followed at once by End makes the device prompt synchronous, so the call
            // returns only after a device is picked.
            IAsyncResult result = Microsoft.Xna.Framework.GamerServices.Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);
            StorageDevice device = Microsoft.Xna.Framework.GamerServices.Guide.EndShowStorageDeviceSelector(result);
            // The container is assigned through the ref parameter, so after the call the caller's
            // variable holds it, already disposed.
            using (container = device.OpenContainer(TEA.Main.storagePath))
            {
                string directory = Path.Combine(container.Path, "Data/SavedGames/");
                Directory.CreateDirectory(directory);
                // For slot 3 the file is Data/SavedGames/Locations_3.tea, and an existing file is
                // overwritten.
                StreamWriter w = new StreamWriter(directory + "Locations_" + slot + ".tea");
                foreach (Location l in locations)
                {
                    w.WriteLine(l.world_name);
                }
                w.Close();
                container.Dispose();
            }
        }

        /// <summary>
        /// Load .tea file for Location data
        /// </summary>
        public List<Location> Load(int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            List<Location> locations = new List<Location>();
            IAsyncResult result = Microsoft.Xna.Framework.GamerServices.Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);
            StorageDevice device = Microsoft.Xna.Framework.GamerServices.Guide.EndShowStorageDeviceSelector(result);
            using (container = device.OpenContainer(TEA.Main.storagePath))
            {
                string directory = Path.Combine(container.Path, "Data/SavedGames/");
                Directory.CreateDirectory(directory);
                // A missing file yields an empty list rather than an error.
                if (File.Exists(directory + "Locations_" + slot + ".tea"))
                {
                    StreamReader r = new StreamReader(directory + "Locations_" + slot + ".tea");
                    while (!r.EndOfStream)
                    {
                        // Each line becomes one Location built from that text, matching the
                        // world_name lines written by Save.
                        locations.Add(new Location(r.ReadLine()));
                    }
                    r.Close();
                }
                container.Dispose();
                return locations;
            }
        }
    }
}
