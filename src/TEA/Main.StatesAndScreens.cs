/*
 * Holds the game's state and game-type enums, plus loaders that move the game between screens. The
 * credits and world-map loaders each create their own content manager, load a background from
 * "Backgrounds/", and then set current_state. Other loaders read tab-separated files under
 * "Database/" into the item, equipment and load-screen collections. DisplayLoadScreen randomly
 * shows one of the loaded screens and switches to the Load state, so LoadScreens must run before
 * it.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using StarCross;

namespace TEA
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Main : Microsoft.Xna.Framework.Game
    {
        public enum CurrentGame
        {
            StarShip,
            Cards
        }
        public enum GameState
        {
            Start,
            Title,
            WorldMap,
            Credits,
            Load,
            Explore,
            Battle,
            Menu,
            Shop,
            Cutscene,
            Transition,
            GameOver,
            Finish,
            MiniGame,
            Elevator
        }

        public void LoadCredits(string file, string texture, string music, float speed)
        {
            credit_content = new ContentManager(Content.ServiceProvider, "Content");
            credits = new Credits(file, texture, speed);
            credits.bkg = credit_content.Load<Texture2D>("Backgrounds/" + credits.bkg_path);
            
            // The current track's name is stored before any switch; a null or empty music argument
            // leaves the current track playing.
            credits.oldMusic = sound.bgm.Name;
            if (music != "" && music != null) sound.PlayMusic(music);

            current_state = GameState.Credits;
        }

        public void LoadWorldMap(string mapTexPath)
        {
            world_content = new ContentManager(Content.ServiceProvider, "Content");
            worldmap = new WorldMap(mapTexPath, locations);
            worldmap.tex = world_content.Load<Texture2D>("Backgrounds/" + worldmap.texPath);

            current_state = GameState.WorldMap;
        }

        public void LoadItems()
        {
            //open file, discard first line
            StreamReader itemr = new StreamReader("Database/Item.txt");
            itemr.ReadLine();

            //add items
            while (!itemr.EndOfStream)
            {
                string[] item = itemr.ReadLine().Split('\t');
                item_handler.Add(item[0], 0, items);
            }
            itemr.Close();

            //open file, discard first line
            StreamReader equipr = new StreamReader("Database/Equip.txt");
            equipr.ReadLine();

            //add equipment
            while (!equipr.EndOfStream)
            {
                string[] item = equipr.ReadLine().Split('\t');
                // The equipment handler takes the collection first and the name second, unlike the
                // item handler above.
                equipment_handler.Add(equips, item[0], 0);
            }
            equipr.Close();
        }

        public void LoadSaveFiles()
        {
            // Each slot index gets its own SaveFile, and every slot shares the same container by
            // ref.
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = new SaveFile(i, players, device, deviceManager, ref container);
            }
        }

        public void SelectStorageDevice()
        {
            
        }

        public void LoadScreens()
        {
            // Clearing first keeps repeated calls from duplicating screens.
            load_screens.Clear();
            StreamReader load = new StreamReader("Database/Screen.txt");

            while (!load.EndOfStream)
            {
                load_screens.Add(new LoadScreen(load.ReadLine()));
            }

            load.Close();

            foreach (LoadScreen ls in load_screens)
            {
                // Textures are loaded through the shared Content manager after the file is closed,
                // one per screen path.
                ls.screenTex = Content.Load<Texture2D>(ls.screenPath);
            }
        }

        public void DisplayLoadScreen()
        {
            Random rnd = new Random();
            // Next(5) returns 0 to 4, so a screen appears on about one call in five; with no
            // screens loaded, the state stays unchanged.
            int roll = rnd.Next(5);

            if (roll == 0)
            {
                if (load_screens.Count > 0)
                {
                    int screenChoice = rnd.Next(load_screens.Count);

                    load_screens[screenChoice].isVisible = true;
                    load_screens[screenChoice].timer = 1000;
                    current_state = GameState.Load;
                }
            }
        }
    }
}
