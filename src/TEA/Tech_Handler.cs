/*
 * Saves and restores a list of Tech objects for one save slot in Techs_<slot>.tea under the
 * storage container's Data/SavedGames folder. Each tech takes five lines: name, attack bonus,
 * level, current xp and needed xp. Load rebuilds each tech from its name through the Tech
 * constructor, then overwrites the four numbers, so the result keeps the saved order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;
using System.Globalization;

namespace TEA
{
    public class Tech_Handler
    {
        #region Functions

        /// <summary>
        /// Slot 2 writes Techs_2.tea, replacing any earlier file for that slot; the selector call
        /// blocks until a storage device is chosen.
        /// </summary>
        public void Save(List<Tech> techs, int slot, StarCross.StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            IAsyncResult result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);
            StorageDevice device = Guide.EndShowStorageDeviceSelector(result);
            using (container = device.OpenContainer(Main.storagePath))
            {
                string savePath = System.IO.Path.Combine(container.Path, "Data/SavedGames/");
                System.IO.Directory.CreateDirectory(savePath);

                StreamWriter writer = new StreamWriter(savePath + "Techs_" + slot + ".tea");

                foreach (Tech tech in techs)
                {
                    writer.WriteLine(tech.name);
                    writer.WriteLine(tech.attack_bonus);
                    writer.WriteLine(tech.level);
                    writer.WriteLine(tech.current_xp);
                    writer.WriteLine(tech.needed_xp);
                }

                writer.Close();
                container.Dispose();
            }
        }
        /// <summary>
        /// The file must exist and hold whole five-line records; a short final record makes
        /// ReadLine return null and int.Parse throw. An empty file yields an empty list.
        /// </summary>
        public List<Tech> Load(int slot, GraphicsDevice graphics, StarCross.StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            List<Tech> techs = new List<Tech>();

            IAsyncResult result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);
            StorageDevice device = Guide.EndShowStorageDeviceSelector(result);
            using (container = device.OpenContainer(Main.storagePath))
            {
                string savePath = System.IO.Path.Combine(container.Path, "Data/SavedGames/");
                System.IO.Directory.CreateDirectory(savePath);

                StreamReader reader = new StreamReader(savePath + "Techs_" + slot + ".tea");

                while (reader.EndOfStream == false)
                {
                    techs.Add(new Tech(reader.ReadLine(), graphics));
                    techs[techs.Count - 1].attack_bonus = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                    techs[techs.Count - 1].level = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                    techs[techs.Count - 1].current_xp = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                    techs[techs.Count - 1].needed_xp = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                }

                reader.Close();
                container.Dispose();
            }

            return techs;
        }
        #endregion
    }
}
