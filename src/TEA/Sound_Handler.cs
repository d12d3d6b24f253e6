/*
 * Saves and restores the current background music title for a save slot. Each call blocks on the
 * storage device selector for player one, opens the container named by Main.storagePath, and works
 * in its Data/SavedGames folder. Save writes sound.bgm.Name as one line to Sounds_<slot>.tea. Load
 * reads that line back and passes it to sound.PlayMusic.
 */
using System;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml.Serialization;
using StarCross;
namespace TEA
{
    public class Sound_Handler
    {
        public void Save(Sound sound, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
             // EndShowStorageDeviceSelector waits for the selector to finish, so nothing is
             // written until the user picks a device.
             IAsyncResult asyncResult = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);
             StorageDevice deviceUsed = Guide.EndShowStorageDeviceSelector(asyncResult);

            using (container = deviceUsed.OpenContainer(Main.storagePath))
            {
                string savePath = Path.Combine(container.Path, "Data/SavedGames/");
                Directory.CreateDirectory(savePath);

                // Slot 3 gives Sounds_3.tea, and an existing file for that slot is overwritten
                // rather than appended to.
                StreamWriter writer = new StreamWriter(savePath + "Sounds_" + slot + ".tea");

                writer.WriteLine(sound.bgm.Name);

                writer.Close();

                container.Dispose();
            }
        }

        public void Load(Sound sound, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
             IAsyncResult asyncResult = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);
             StorageDevice deviceUsed = Guide.EndShowStorageDeviceSelector(asyncResult);

            using (container = deviceUsed.OpenContainer(Main.storagePath))
            {
                string loadPath = Path.Combine(container.Path, "Data/SavedGames/");
                Directory.CreateDirectory(loadPath);

                // If nothing was saved for this slot, the StreamReader constructor throws
                // FileNotFoundException; creating the folder first only rules out a missing
                // directory.
                StreamReader reader = new StreamReader(loadPath + "Sounds_" + slot + ".tea");

                string title = reader.ReadLine();

                reader.Close();

                container.Dispose();
                // Music starts only after the file is closed, and an empty file gives a null title
                // that is passed on unchanged.
                sound.PlayMusic(title);
            }
        }
    }
}
