/*
 * Saves and loads a slot's quest progress as a plain text file inside the game's storage
 * container. Both methods show the storage device selector for player one, open the container at
 * Main.storagePath, and build the folder path Data/SavedGames/ under it. Each quest takes two
 * lines: its name, then its isDone flag. Load reads back exactly what Save writes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;
using TEA;

namespace StarCross
{
    public class QuestHandler
    {
        public void Save(List<Quest> quests, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            // EndShowStorageDeviceSelector is called right after the Begin call, so it waits until
            // the player has picked a device before the container is opened.
            IAsyncResult result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);
            StorageDevice device = Guide.EndShowStorageDeviceSelector(result);
            using (StorageContainer c = device.OpenContainer(Main.storagePath))
            {
                // The caller's ref argument is set to the container opened here.
                container = c;
                string saveFolder = Path.Combine(container.Path, "Data/SavedGames/");

                Directory.CreateDirectory(saveFolder);

                // Slot 2, for example, writes to .../Data/SavedGames/Quests_2.tea. Any existing
                // file for that slot is overwritten.
                StreamWriter write = new StreamWriter(saveFolder + "Quests_" + slot + ".tea");
                foreach (Quest q in quests)
                {
                    write.WriteLine(q.name);
                    // WriteLine(bool) writes "True" or "False", which bool.Parse in Load accepts.
                    write.WriteLine(q.isDone);
                }
                write.Close();

                c.Dispose();
            }
        }

        public List<Quest> Load(int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            List<Quest> quests = new List<Quest>();

            IAsyncResult result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);
            StorageDevice device = Guide.EndShowStorageDeviceSelector(result);
            using (StorageContainer c = device.OpenContainer(Main.storagePath))
            {
                container = c;
                string saveFolder = Path.Combine(container.Path, "Data/SavedGames/");

                //directory may not exist yet
                Directory.CreateDirectory(saveFolder);

                // The file must already exist, because creating the folder does not create the
                // file.
                StreamReader read = new StreamReader(saveFolder + "Quests_" + slot + ".tea");
                while (!read.EndOfStream)
                {
                    // Reads the same name-then-flag pairs that Save writes. If the file has an odd
                    // number of lines, the last ReadLine returns null and bool.Parse throws.
                    quests.Add(new Quest(read.ReadLine()));
                    quests[quests.Count - 1].isDone = bool.Parse(read.ReadLine());
                }
                read.Close();

                c.Dispose();
                return quests;
            }
        }
    }
}
