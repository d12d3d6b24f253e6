/*
 * Runs one frame of the game. It ticks the menu timer, audio and renderer, turns keyboard and
 * gamepad input into changes of current_state, then runs the update for the current GameState. In
 * explore mode, a finished scene is dispatched by its handle string: the matching branch loads
 * maps, places the lead player, starts music, battles, shops, transitions or mini-games, and steps
 * the event_handle flags that carry story progress. The battle state builds its enemy group from
 * the map name on its first frame and releases its content when done. Later checks in the same
 * frame see every change to the shared fields.
 */
using TEA;
using StarCross;
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml.Serialization;
using System.Globalization;

namespace TEA
{
    public partial class Main : Microsoft.Xna.Framework.Game
    {
        protected override void Update(GameTime gametime)
        {
            // These three updates run every frame before any state logic. They still run on the
            // start screen, in menus, during battles and while a scene is playing, so timers and
            // audio keep moving whatever current_state holds.
            menu.UpdateTimer(gametime);
            // The sound object's audio engine is updated once per frame here, ahead of every
            // PlayMusic and PlaySfx call made later in the frame.
            sound.audio_engine.Update();
            render.Update(gametime);

            // This runs on the first frame only, because firstMusic stays true afterwards. The
            // opening track starts and trialMode is cleared at the same time. trialMode must be
            // false for the save-slot load further down to read anything.
            if(!firstMusic) { sound.PlayMusic("Opening"); firstMusic = true; trialMode = false; }

            // All pIndex-based input handling sits inside this guard. On the start screen no pad
            // has been chosen yet, and the start-screen branch further down polls all four pads
            // itself. The encounter check and the per-state updates after this block run in every
            // state.
            if (current_state != GameState.Start)
            {

                // One snapshot of the chosen pad is taken per frame and shared by the checks in
                // this block. The keyboard is read again at each check. The first check below
                // leaves the menu hub for explore mode with Back or B, but only once menu.timer
                // has counted down to zero.
                GamePadState gamepad = GamePad.GetState(pIndex);

                //KEYBOARD & CONTROLLER CONTROLS
                if (current_state == GameState.Menu && menu.current_state == Menu.MenuState.Hub && menu.timer == 0)
                { if (Keyboard.GetState().IsKeyDown(Keys.Back) || gamepad.Buttons.B == ButtonState.Pressed)
                        current_state = GameState.Explore; }
                // Back or B leaves the shop and elevator screens for explore mode at once, with no
                // timer check, unlike the menu hub above. Holding the button is harmless because
                // the state is no longer Shop or Elevator on the next frame.
                if (current_state == GameState.Shop)
                { if (Keyboard.GetState().IsKeyDown(Keys.Back) || gamepad.Buttons.B == ButtonState.Pressed)
                        current_state = GameState.Explore; }
                if (current_state == GameState.Elevator)
                { if (Keyboard.GetState().IsKeyDown(Keys.Back) || gamepad.Buttons.B == ButtonState.Pressed)
                        current_state = GameState.Explore; }

                // && binds tighter than ||, so each key is paired with its own Explore test. The
                // menu opens from explore mode only, with either M on the keyboard or Y on the
                // chosen pad.
                if (Keyboard.GetState().IsKeyDown(Keys.M) && current_state == GameState.Explore ||
                    gamepad.Buttons.Y == ButtonState.Pressed && current_state == GameState.Explore)
                {
                    // A running scene blocks the menu, so M or Y during a cutscene or dialogue
                    // leaves the state unchanged.
                    if (!scene.on) current_state = GameState.Menu;
                }

                // event_handle[92] is 1 while an abyss run started from the elevator is under way.
                // The elevator code sets it, and the safe-room exits clear it. While it is 1,
                // Escape or Back in the menu abandons the run and returns to the landing site.
                if (event_handle[92] == 1 && current_state == GameState.Menu)
                { if (Keyboard.GetState().IsKeyDown(Keys.Escape) || gamepad.Buttons.Back == ButtonState.Pressed)
                    {
                        // The flag is cleared before anything else, so a held Escape does not
                        // repeat this exit on the next frame.
                        event_handle[92] = 0;
                        // The landing site is loaded without random encounters (false), and the
                        // player is placed at (160, 0, 160). The "Warp OutsideEndlessAbyss"
                        // handler uses the same spot.
                        LoadMap("EndlessAbyss_LandingSite", false);
                        players[0].Set(new Vector3(160f, 0, 160f));
                        // event_handle[91] keeps the largest value of floor minus one seen so far.
                        // The "Elevator EndlessAbyss" handler passes it to the Elevator
                        // constructor. Example: 91 = 10 and floor 89 = 25 gives 91 = 24; with 91 =
                        // 30 it stays 30. At floor 0 the candidate is -1, which changes 91 only if
                        // it is lower still.
                        if(event_handle[91] < event_handle[89] - 1) event_handle[91] = event_handle[89] - 1;
                        sound.PlayMusic("Dusty Walls");
                        current_state = GameState.Explore; 
                    } }
                // Choosing a floor needs elevator.timer at zero and the landing-site map. Outside
                // that map, Enter or A here does nothing, and Back or B above still leaves the
                // elevator.
                if (current_state == GameState.Elevator && elevator.timer == 0)
                { if (Keyboard.GetState().IsKeyDown(Keys.Enter) || gamepad.Buttons.A == ButtonState.Pressed)
                    { if (map.name == "EndlessAbyss_LandingSite")
                        {
                            // elevator.pos.Y is the chosen floor. Each band of ten floors belongs
                            // to one region, with its own map prefix and track. Example: 23 falls
                            // in 20–29, stores 23 in event_handle[89] and loads a Luxon room with
                            // "Viva Revolution". The bands are tested one after another, and only
                            // one of them can match.
                            if(elevator.pos.Y >= 0 && elevator.pos.Y < 10) {
                                // The floor is stored before the map loads. The Nl exit handlers
                                // below read and advance event_handle[89] from this value, so
                                // descending continues from the chosen floor.
                                event_handle[89] = (int)elevator.pos.Y;
                                Random random = new Random();
                                // Random.Next(1, 4) returns 1, 2 or 3, so the map name ends 001,
                                // 002 or 003. A new Random is built for each call.
                                int selection = random.Next(1, 4);
                                // Abyss rooms load with random encounters on (true). The battle
                                // setup gives each abyss prefix its own enemy table.
                                LoadMap("EndlessAbyss_Avia00" + selection, true);
                                // Every abyss room is entered at (48, 0, 320). The west exit
                                // handlers below use the same position.
                                players[0].Set(new Vector3(48f, 0f, 320f));
                                sound.PlayMusic("Too Quiet");
                            }
                            if (elevator.pos.Y >= 10 && elevator.pos.Y < 20)
                            {
                                event_handle[89] = (int)elevator.pos.Y;
                                Random random = new Random();
                                int selection = random.Next(1, 4);
                                LoadMap("EndlessAbyss_Daku00" + selection, true);
                                players[0].Set(new Vector3(48f, 0f, 320f));
                                sound.PlayMusic("Snowy Bliss");
                            }
                            if (elevator.pos.Y >= 20 && elevator.pos.Y < 30)
                            {
                                event_handle[89] = (int)elevator.pos.Y;
                                Random random = new Random();
                                int selection = random.Next(1, 4);
                                LoadMap("EndlessAbyss_Luxon00" + selection, true);
                                players[0].Set(new Vector3(48f, 0f, 320f));
                                sound.PlayMusic("Viva Revolution");
                            }
                            if (elevator.pos.Y >= 30 && elevator.pos.Y < 40)
                            {
                                event_handle[89] = (int)elevator.pos.Y;
                                Random random = new Random();
                                int selection = random.Next(1, 4);
                                LoadMap("EndlessAbyss_Rukas00" + selection, true);
                                players[0].Set(new Vector3(48f, 0f, 320f));
                                sound.PlayMusic("Dangerous Walk");
                            }
                            if (elevator.pos.Y >= 40 && elevator.pos.Y < 50)
                            {
                                event_handle[89] = (int)elevator.pos.Y;
                                Random random = new Random();
                                int selection = random.Next(1, 4);
                                LoadMap("EndlessAbyss_Krux00" + selection, true);
                                players[0].Set(new Vector3(48f, 0f, 320f));
                                sound.PlayMusic("The Void");
                            }
                            // These two lines run after the range checks, whatever pos.Y was. They
                            // mark the run as active for the menu Escape exit above and return the
                            // game to explore mode.
                            event_handle[92] = 1;
                            current_state = GameState.Explore; }
                    } }
                // Delete ends the game from any state except Start. No save happens on this path.
                if (Keyboard.GetState().IsKeyDown(Keys.Delete))
                    this.Exit();

                
                //SCREEN TOGGLE
                screenTimer -= gametime.ElapsedGameTime.Milliseconds;
                // screenTimer counts down by elapsed milliseconds each frame and is clamped at
                // zero. The check below then allows a toggle only after the 1500 ms set by the
                // previous toggle have passed.
                if (screenTimer <= 0)
                    screenTimer = 0;
                if (screenTimer == 0)
                {
                    // A toggle sets screenReleased to false, and it becomes true again only once
                    // F1 is seen up, so a held key toggles once.
                    if (Keyboard.GetState().IsKeyDown(Keys.F1) && screenReleased == true)
                    {
                        // screenType alternates between 1 and -1. At 1 the next F1 turns full
                        // screen on; at -1 it turns it off. ApplyChanges is called in each branch
                        // so the new setting takes effect straight away.
                        if (screenType == 1)
                        {
                            graphics.IsFullScreen = true;
                            graphics.ApplyChanges();
                        }
                        if (screenType == -1)
                        {
                            graphics.IsFullScreen = false;
                            graphics.ApplyChanges();
                        }
                        // The flip happens after both branches, so only one branch runs per
                        // toggle. Example: at 1, full screen is applied and the value becomes -1,
                        // so the next press leaves full screen.
                        screenType *= -1;
                        // This starts the 1500 ms cooldown. Together with screenReleased, another
                        // toggle needs F1 released and the cooldown expired.
                        screenTimer = 1500;
                        screenReleased = false;
                    }
                }
                if(Keyboard.GetState().IsKeyUp(Keys.F1))
                    screenReleased = true;



                //LOADING & NEW GAME
                if (Keyboard.GetState().IsKeyDown(Keys.Enter) || gamepad.Buttons.A == ButtonState.Pressed)
                {
                    // Loading needs three things: the title in its Load substate, the game in the
                    // title state, and title.timer at zero. title.pos.Y is the chosen save slot.
                    // Cast to int, it indexes files and is passed to every handler below.
                    if (title.titlestate == Title.TitleState.Load && current_state == GameState.Title && title.timer == 0)
                    {
                        // Any exception in the handlers, the storage selector or the events file
                        // goes to the catch below. The catch sets title.timer to 300, so the
                        // new-game check that follows is skipped in this frame as well.
                        try
                        {
                            // A slot loads only outside trial mode and only when its saved player
                            // list is non-null and holds at least one player. An empty slot makes
                            // Enter do nothing here. A slot index past the end of files throws
                            // into the catch.
                            if(!trialMode && files[(int)title.pos.Y].players != null && files[(int)title.pos.Y].players.Count > 0)
                            {
                                // Each handler reads its part of the slot into the matching field:
                                // active party, held party, equipment, items, techs, magicks, map,
                                // quests and locations. LoadItems runs straight after items is
                                // replaced.
                                players = player_handler.Load("Players", (int)title.pos.Y, device, deviceManager, ref container);
                                players_holding = player_handler.Load("SidePlayers", (int)title.pos.Y, device, deviceManager, ref container);
                                equips = equipment_handler.Load((int)title.pos.Y, deviceManager, ref container);
                                items = item_handler.Load((int)title.pos.Y, deviceManager, ref container);
                                LoadItems();
                                techs = tech_handler.Load((int)title.pos.Y, device, deviceManager, ref container);
                                magicks = magick_handler.Load((int)title.pos.Y, device, deviceManager, ref container);
                                // map.npcs is passed by ref while map is still the old map, and
                                // map is then replaced by the handler's result.
                                map = map_handler.Load(ref map.npcs, (int)title.pos.Y, device, deviceManager, ref container);
                                quests = quest_handler.Load((int)title.pos.Y, deviceManager, ref container);
                                locations = location_handler.Load((int)title.pos.Y, deviceManager, ref container);

                                // The storage container is opened again through the Guide device
                                // selector. EndShowStorageDeviceSelector waits for the selection
                                // started by the Begin call before OpenContainer uses the chosen
                                // device. The handlers above took container by ref, and this
                                // assignment replaces whatever they left in it.
                                IAsyncResult result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);
                                StorageDevice storageDevice = Guide.EndShowStorageDeviceSelector(result);
                                container = storageDevice.OpenContainer(storagePath);

                                //event handle
                                int counter = 0;
                                // The events file is Data/SavedGames/events_<slot>.tea under the
                                // container path. For slot 1 it is events_1.tea. CreateDirectory
                                // does nothing when the folder already exists.
                                string saveDirectory = Path.Combine(container.Path, "Data/SavedGames/");
                                Directory.CreateDirectory(saveDirectory);
                                StreamReader stream = new StreamReader(saveDirectory + "events_" + (int)title.pos.Y + ".tea");
                                // The file starts with a fixed header, one integer per line,
                                // parsed with the invariant culture: gold, guild rank, hours,
                                // minutes, seconds, then the four screen-rectangle values. Any
                                // line that is not an integer throws, and the load ends in the
                                // catch.
                                menu.gold = int.Parse(stream.ReadLine(), NumberFormatInfo.InvariantInfo);
                                menu.guildRank = int.Parse(stream.ReadLine(), NumberFormatInfo.InvariantInfo); 
                                menu.hours_played = int.Parse(stream.ReadLine(), NumberFormatInfo.InvariantInfo);
                                menu.minutes_played = int.Parse(stream.ReadLine(), NumberFormatInfo.InvariantInfo);
                                menu.seconds_played = int.Parse(stream.ReadLine(), NumberFormatInfo.InvariantInfo); 
                                // Rectangle takes X, Y, width and height in that order, so lines
                                // six to nine of the file must be saved in that order too.
                                screenSize = new Rectangle(int.Parse(stream.ReadLine(), NumberFormatInfo.InvariantInfo), int.Parse(stream.ReadLine(), NumberFormatInfo.InvariantInfo), int.Parse(stream.ReadLine(), NumberFormatInfo.InvariantInfo), int.Parse(stream.ReadLine(), NumberFormatInfo.InvariantInfo));
                                // Every remaining line fills event_handle from index 0 upward.
                                // Example: three lines after the header set entries 0, 1 and 2 and
                                // leave the rest as they were. A file with more lines than
                                // event_handle can index throws into the catch.
                                while (!stream.EndOfStream)
                                {
                                    event_handle[counter] = int.Parse(stream.ReadLine(), NumberFormatInfo.InvariantInfo);
                                    counter++;
                                }
                                // The reader and the container are closed before
                                // sound_handler.Load, which takes container by ref again.
                                stream.Close();
                                container.Dispose();

                                sound_handler.Load(sound, (int)title.pos.Y, deviceManager, ref container);

                                // loaded_game is set before LoadMap and LoadPlayer run for the
                                // restored data.
                                loaded_game = true;

                                // The map is reloaded by the saved map's own name and
                                // contains_enemies value, so the second LoadMap argument used by
                                // all the warps below is the map's enemy setting.
                                LoadMap(map.name, map.contains_enemies);

                                LoadPlayer();
                                // Status effects are saved as names in statusF. Each status whose
                                // name appears there is marked in use, and statusF is then set to
                                // null. Example: if statusF holds one name matching a status, that
                                // status gets isInUse; the others keep their current value. A null
                                // statusF throws in the inner foreach and ends the load in the
                                // catch.
                                foreach (Player p in players)
                                {
                                    foreach (StatusEffect status in p.statuses)
                                    {
                                        foreach (string statusItem in p.statusF)
                                        {
                                            if (status.name == statusItem)
                                                status.isInUse = true;
                                        }
                                    }
                                    p.statusF = null;
                                }
                                // LoadTechs and LoadMagicks run only when the loaded lists hold at
                                // least one entry.
                                if (techs.Count > 0)
                                    LoadTechs();
                                if (magicks.Count > 0)
                                    LoadMagicks();

                                // Play resumes in explore mode with a Scene built from a null
                                // handle. No handle check in the dispatch below matches null.
                                current_state = GameState.Explore;
                                scene = new Scene(null);
                            }

                        }
                        catch
                        {
                            // On failure the content is rebuilt through LoadContent, and
                            // title.timer is set to 300. Until the title counts it back to zero,
                            // this branch and the new-game branch both stay blocked.
                            LoadContent();
                            title.timer = 300;
                        }
                    }
                    // New-game and exit share the Enter or A press with loading but need
                    // title.timer at zero. They are checked after the load branch, so a failed
                    // load blocks them in the same frame.
                    if (title.timer == 0)
                    {
                        if (title.titlestate == Title.TitleState.Main && current_state == GameState.Title)
                        {
                            // In the main substate, title.pos.Y 0 starts a new game and 2 quits.
                            if (title.pos.Y == 0)
                            {
                                try 
                                {
                                    // A new game loads the first forest map with encounters on,
                                    // refreshes the save-slot summaries, clears stored NPC data,
                                    // queues the "Start" scene, starts "Too Quiet" and then the
                                    // prologue credits. Any exception goes to the catch, which
                                    // puts the title back in its main substate.
                                    LoadMap("MountainForest_Start", true);
                                    LoadSaveFiles();
                                    map_handler.ClearNpcData(deviceManager, ref container);
                                    current_state = GameState.Explore;
                                    scene = new Scene("Start");
                                    sound.PlayMusic("Too Quiet");
                                    // LoadCredits is called after PlayMusic; it is passed
                                    // "Opening" as its third argument.
                                    LoadCredits("Prologue", "BlackScreen", "Opening", 1.5f);

                                    //Find kool starter gear
                                    foreach (Equip e in equips)
                                    {
                                        // Starter gear is matched by name in the equipment list.
                                        // Each match gives the lead player a new Equip of that
                                        // name. If neither name is found, the lead player keeps
                                        // whatever weapon and armor it had.
                                        if (e.name == "Foil Blade")
                                            players[0].weapon = new Equip(e.name);
                                        if (e.name == "Cotton Coat")
                                            players[0].armor = new Equip(e.name);
                                    }
                                }
                                catch
                                {
                                    // Any failure returns to the title's main substate and sets
                                    // the same 300 delay as a failed load.
                                    current_state = GameState.Title;
                                    title.titlestate = Title.TitleState.Main;
                                    LoadContent();
                                    title.timer = 300;
                                }
                            }
                            // Exit is the third entry, index 2, on the title's main list.
                            if (title.pos.Y == 2)
                                this.Exit();
                        }
                    }
                    
                }
            }

                // This encounter check runs in every state, including Start and Battle. A member
                // whose encounter_bingo equals exactly 15 starts an escapable battle (false), and
                // that counter is reset to 0. Only the value 15 triggers it.
                foreach(Player p in players) 
                {
                    if(p.encounter_bingo == 15) {
                        LoadBattle(false, map.tex_path, map.bkg_path);
                        p.encounter_bingo = 0;
                    }
                }

                //NON EXPLORE CHANGES
                if (current_state == GameState.Start)
                {
                    // Space, or Start on any of the four pads, leaves the start screen. The pads
                    // are read directly here, because pIndex is not chosen yet.
                    if(Keyboard.GetState().IsKeyDown(Keys.Space) ||
                        GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed ||
                        GamePad.GetState(PlayerIndex.Two).Buttons.Start == ButtonState.Pressed ||
                        GamePad.GetState(PlayerIndex.Three).Buttons.Start == ButtonState.Pressed ||
                        GamePad.GetState(PlayerIndex.Four).Buttons.Start == ButtonState.Pressed)
                    {
                        // The pads are checked in order, and each match overwrites pIndex, so when
                        // several pads hold Start the highest-numbered one wins. Example: Two and
                        // Four pressed gives Four. Space alone leaves pIndex as it was.
                        if(GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed)
                            pIndex = PlayerIndex.One;
                        if(GamePad.GetState(PlayerIndex.Two).Buttons.Start == ButtonState.Pressed)
                            pIndex = PlayerIndex.Two;
                        if(GamePad.GetState(PlayerIndex.Three).Buttons.Start == ButtonState.Pressed)
                            pIndex = PlayerIndex.Three;
                        if(GamePad.GetState(PlayerIndex.Four).Buttons.Start == ButtonState.Pressed)
                            pIndex = PlayerIndex.Four;

                        // A confirm sound plays, and the title screen takes over from the next
                        // block of this frame.
                        sound.PlaySfx("decision");
                        current_state = GameState.Title;
                    }
                }
                // Every visible load screen is updated. Once a screen's timer reaches zero, Enter
                // or A hides it and returns to explore mode. Hidden screens are skipped entirely.
                if (current_state == GameState.Load)
                {
                    foreach(LoadScreen l in load_screens)
                    {
                        if (l.isVisible)
                        {
                            l.Update(gametime);
                            if (l.timer == 0)
                            {
                                if(Keyboard.GetState().IsKeyDown(Keys.Enter) || GamePad.GetState(pIndex).Buttons.A == ButtonState.Pressed)
                                {
                                    l.isVisible = false;
                                    current_state = GameState.Explore;
                                }
                            }
                                
                        }
                    }
                }
                    
                if(current_state == GameState.Title)
                {
                    // The title gets the shared lists, the handlers and container by ref, so it
                    // can read and change save data directly.
                    title.Update(gametime, pIndex, sound, menu, players, map.npcs, equips, items, techs, magicks, map_handler, player_handler, item_handler, equipment_handler, tech_handler, magick_handler, files, device, deviceManager, ref container);

                    // When the title asks to load from its main substate, it moves to the Load
                    // substate and the save-slot list is read once. isLoading is cleared straight
                    // after, so LoadSaveFiles is not repeated on later frames.
                    if (title.isLoading && title.titlestate == Title.TitleState.Main)
                    {
                        title.titlestate = Title.TitleState.Load;
                        LoadSaveFiles();
                        title.isLoading = false;
                    }
                }
                if (current_state == GameState.Menu)
                {
                    // isSaving is cleared before menu.Update on every menu frame, so a true value
                    // set by the menu lasts only until the next menu frame.
                    if (menu.isSaving)
                        menu.isSaving = false;
                    // screenSize and container are passed by ref, so the menu can replace them.
                    // event_handle is passed as well, so menu actions can read and change story
                    // flags.
                    menu.Update(gametime, pIndex, map, map_handler, sound, sound_handler, items, players, players_holding, item_handler, equips, equipment_handler, techs, magicks, statusEffects, player_handler, tech_handler, magick_handler, enemies, quests, quest_handler, locations, location_handler, event_handle, deviceManager, device, files, ref screenSize, ref container);
                }
                    
                if (current_state == GameState.Shop)
                {
                    // The shop works on the shared items, equips, quests and menu (for gold), so
                    // purchases change the same lists the rest of the game uses.
                    shop.Update(gametime, pIndex, sound, items, equips, quests, item_handler, equipment_handler, quest_handler, menu, players);
                }
                if (current_state == GameState.Transition)
                {
                    // The transition object is replaced by many scene handlers below, each time
                    // together with a switch to Transition. When it reports is_done, explore mode
                    // resumes.
                    transition.Update(gametime);

                    if (transition.is_done)
                        current_state = GameState.Explore;
                }
                if (current_state == GameState.Elevator)
                {
                    // The elevator moves its selection here. Enter or A is handled in the input
                    // block above, and only after elevator.timer reaches zero.
                    elevator.Update(gametime, pIndex, sound);
                }
                if (current_state == GameState.WorldMap)
                {
                    // When the world map is done, the game returns to explore whether or not a
                    // world was chosen. Unchosen, the player stays on the current map.
                    worldmap.Update(gametime, pIndex);
                    if (worldmap.done)
                    {
                        current_state = GameState.Explore;

                        if (worldmap.worldSelected)
                        { 
                            // The chosen location, indexed by worldmap.pos.Y, supplies the start
                            // map (without encounters), position and track. Its worldID goes into
                            // event_handle[28], which the Falcon-1 warps read to choose the
                            // landing site and music.
                            LoadMap(worldmap.locations[(int)worldmap.pos.Y].start_map, false);
                            players[0].Set(worldmap.locations[(int)worldmap.pos.Y].start_pos);
                            sound.PlayMusic(worldmap.locations[(int)worldmap.pos.Y].start_music);
                            event_handle[28] = worldmap.locations[(int)worldmap.pos.Y].worldID;

                            // worldID 2 starts an arrival scene. Its credits play only while
                            // event_handle[51] is 0. The "Arrived On Kragin" handler sets 51 to 1,
                            // so the credits run once.
                            if(worldmap.locations[(int)worldmap.pos.Y].worldID == 2)
                            { 
                                scene = new Scene("Arrived On Kragin");
                                if (event_handle[51] == 0)
                                    LoadCredits("Ancient History", "BlackScreen", "Viva Revolution", 1.5f);
                            }
                            // worldIDs 3 and 4 only start their arrival scenes; those handlers set
                            // event_handle[63] and [79].
                            if(worldmap.locations[(int)worldmap.pos.Y].worldID == 3)
                                scene = new Scene("Arrived On Rukas");
                            if (worldmap.locations[(int)worldmap.pos.Y].worldID == 4)
                                scene = new Scene("Arrived On Krux");
                        }

                        // The world map's content manager is unloaded and disposed every time the
                        // world map closes, chosen or not.
                        world_content.Unload();
                        world_content.Dispose();
                    }
                }
                    
                if (current_state == GameState.Explore)
                {
                    // Explore order matters. The lead player moves first and may replace scene
                    // through the ref. NPCs then react to the player's new position, then the
                    // scene and the camera update from the current scene.
                    players[0].Update(gametime, pIndex, map, camera, ref scene, device);

                    // Every NPC is updated, including hidden ones. is_hidden is set on NPCs by the
                    // handlers below.
                    foreach (Npc n in map.npcs)
                        n.Update(players[0], gametime, scene, map, device);
                    
                    // The scene gets event_handle, so it can read and set flags while it plays.
                    // Its end and event_handle_switch are read straight after, in the dispatch
                    // below.
                    scene.Update(gametime, pIndex, event_handle);

                    // The camera follows the scene, so cutscene camera moves take effect in the
                    // same frame.
                    camera.Update(scene);


                    

                    //Scene Endings & New Scene Startings
                    if (scene.end && event_handle[scene.event_handle_switch] < 1)
                    {
                        //WARP
                        if (scene.handle == "Warp MountainForest_SunlitPath_West") //SunlitPath
                        {
                            // A finished scene reaches here only when
                            // event_handle[scene.event_handle_switch] is below 1. Every check
                            // below compares scene.handle in turn. A branch that assigns a new
                            // scene changes what the remaining checks see in this pass, while
                            // checks above it wait until the new scene ends.
                            LoadMap("MountainForest_SunlitPath", true); 
                            // Warps load the destination and set the lead player's position. The
                            // second LoadMap argument is the same value a saved game restores as
                            // contains_enemies: true on paths, caves and dungeons, false in towns
                            // and interiors.
                            players[0].Set(new Vector3(160, 0, 64)); 
                        }
                        if (scene.handle == "Warp MountainForest_Start_South")
                        {
                            LoadMap("MountainForest_Start", true); 
                            players[0].Set(new Vector3(160, 0, 256)); 
                        }
                        if (scene.handle == "Warp MountainForest_EveningPath_West") //EveningPath
                        {
                            LoadMap("MountainForest_EveningPath", true); 
                            players[0].Set(new Vector3(64, 0, 320)); 
                        }
                        if (scene.handle == "Warp MountainForest_SunlitPath_East")
                        {
                            LoadMap("MountainForest_SunlitPath", true); 
                            players[0].Set(new Vector3(896, 0, 480)); 
                        }
                        if (scene.handle == "Warp MountainForest_QuietLake_West") //QuietLake
                        {
                            LoadMap("MountainForest_QuietLake", true); 
                            players[0].Set(new Vector3(64, 0, 288));
                            // The camera angle is reset before the new scene is set, so the scene
                            // starts from a fixed facing.
                            players[0].camera_angle = 0; 
                            scene = new Scene("Whats That Noise"); 
                        }
                        if (scene.handle == "Warp RielsHouse_South") //RielsHouse
                        {
                            LoadMap("RielsHouse", false);
                            players[0].Set(new Vector3(160, 0, 416));
                            // npcs[2] means the third NPC in the newly loaded map's list, so this
                            // index depends on the order of NPCs in that map's data. It is hidden
                            // for the following scene.
                            map.npcs[2].is_hidden = true;
                            scene = new Scene("Boy Am I Tired");
                        }
                        if (scene.handle == "Warp RielsHouse_Bedroom")
                        {
                            // Moves inside the same house only set a position; no map loads. The
                            // bedroom is at (64, 0, 208) and the living room at (64, 0, 272).
                            players[0].Set(new Vector3(64, 0, 208)); 
                        }
                        if (scene.handle == "Warp RielsHouse_LivingRoom")
                        {
                            players[0].Set(new Vector3(64, 0, 272)); 
                        }
                        if (scene.handle == "Warp MtnForest_ForkedCrossing_North") //ForkedCrossing
                        {
                            LoadMap("MountainForest_ForkedCrossing", true);
                            players[0].Set(new Vector3(160, 0, 64));
                        }
                        if (scene.handle == "Warp MountainForest_HardTrail_North") //HardTrail
                        {
                            LoadMap("MountainForest_HardTrail", true); 
                            players[0].Set(new Vector3(160, 0, 64)); 
                        }
                        if (scene.handle == "Warp MountainForest_EasyTrail_North") //EasyTrail
                        {
                            LoadMap("MountainForest_EasyTrail", false); 
                            players[0].Set(new Vector3(160, 0, 64)); 
                        }
                        if (scene.handle == "Warp MtnForest_MorningRoad_South") //MorningRoad
                        {
                            LoadMap("MountainForest_MorningRoad", true);
                            players[0].Set(new Vector3(320, 0, 896)); 
                        }
                        if (scene.handle == "Warp AvianVillage_North") //AvianVillage
                        {
                            // The music starts before the map loads. Both village-north warps
                            // arrive at (320, 0, 64) and differ only in the scene queued after
                            // arrival.
                            sound.PlayMusic("Love In The Air");
                            LoadMap("AvianVillage", false);
                            players[0].Set(new Vector3(320, 0, 64));
                            scene = new Scene("We Found Money");
                        }
                        if (scene.handle == "Warp AvianVillage_North_B")
                        {
                            sound.PlayMusic("Love In The Air");
                            LoadMap("AvianVillage", false);
                            players[0].Set(new Vector3(320, 0, 64));
                            scene = new Scene("We Found Ginseng");
                        }
                        if (scene.handle == "Warp AvianVillage_ItemShop")
                        {
                            LoadMap("AvianVillage_ItemShop", false);
                            players[0].Set(new Vector3(64, 0, 96));
                        }
                        if (scene.handle == "Warp AvianVillage_WeaponShop")
                        {
                            LoadMap("AvianVillage_WeaponShop", false);
                            players[0].Set(new Vector3(64, 0, 96));
                        }
                        if (scene.handle == "Warp AvianVillage_OutsideItemShop")
                        {
                            LoadMap("AvianVillage", false);
                            // AvianVillage has three entry points: the north path (320, 0, 64),
                            // outside the item shop (608, 0, 768) and outside the weapon shop (96,
                            // 0, 512).
                            players[0].Set(new Vector3(608, 0, 768));
                        }
                        if (scene.handle == "Warp AvianVillage_OutsideWeaponShop")
                        {
                            LoadMap("AvianVillage", false);
                            players[0].Set(new Vector3(96, 0, 512));
                        }
                        if (scene.handle == "Warp Daku_MarketDistrict_North") //DakuMarketPlace
                        {
                            LoadMap("Daku_MarketDistrict", false);
                            players[0].Set(new Vector3(224, 0, 48));
                        }
                        if (scene.handle == "Warp Daku_CityStreets_South") //CityStreets
                        {
                            LoadMap("Daku_CityStreets", false);
                            players[0].Set(new Vector3(192, 0, 592));
                        }
                        // event_handle[24] is 1 only after the mine-cliff cutscene. The 0 check
                        // comes first and leaves the flag alone. The 1 branch resets it, so a
                        // single entry never runs both branches.
                        if (scene.handle == "Warp Daku_MinersPub")
                        {
                            if (event_handle[24] == 0) //The Pub
                            {
                                LoadMap("Daku_MinersPub", false);
                                players[0].Set(new Vector3(160, 0, 112));
                            }
                            if (event_handle[24] == 1) //The Pub
                            {
                                event_handle[24] = 0;
                                LoadMap("Daku_MinersPub", false);
                                players[0].Set(new Vector3(240, 0, 112));
                                players[0].camera_angle = 3.2f;
                                // Each added NPC is followed straight away by LoadNpc. Npc takes a
                                // name, the device, a position and a size vector.
                                map.npcs.Add(new Npc("Sarah001", device, new Vector3(64, 0, 80), new Vector3(16, 16, 16)));
                                LoadNpc();
                                // The "Enter Sarah" end handler below starts an explosion
                                // transition and then "Only Offer", which moves the party to the
                                // ship cockpit.
                                scene = new Scene("Enter Sarah");
                            }
                        }
                        if (scene.handle == "Warp Daku_ItemShop") //Item Shop
                        {
                            LoadMap("Daku_ItemShop", false);
                            players[0].Set(new Vector3(64, 0, 112));
                        }
                        if (scene.handle == "Warp Daku_EquipShop") //Equip Shop
                        {
                            LoadMap("Daku_EquipShop", false);
                            players[0].Set(new Vector3(64, 0, 112));
                        }
                        if (scene.handle == "Warp Daku_OutsideMinersPub") //DakuMarketPlace
                        {
                            LoadMap("Daku_MarketDistrict", false);
                            // Daku_MarketDistrict has four entry points: the north path (224, 0,
                            // 48), outside the pub (208, 0, 320), outside the item shop (192, 0,
                            // 48), outside the equip shop (288, 0, 512) and the south path (240,
                            // 0, 592). That makes five in total.
                            players[0].Set(new Vector3(208, 0, 320));
                        }
                        if (scene.handle == "Warp Daku_OutsideItemShop") //DakuMarketPlace
                        {
                            LoadMap("Daku_MarketDistrict", false);
                            players[0].Set(new Vector3(192, 0, 48));
                        }
                        if (scene.handle == "Warp Daku_OutsideEquipShop") //DakuMarketPlace
                        {
                            LoadMap("Daku_MarketDistrict", false);
                            players[0].Set(new Vector3(288, 0, 512));
                        }
                        if (scene.handle == "Warp Wilderness_SnowyPath_North") //SnowyPath
                        {
                            LoadMap("Wilderness_SnowyPath", true);
                            players[0].Set(new Vector3(320, 0, 48));
                        }
                        if (scene.handle == "Warp Daku_MarketDistrict_South") //DakuMarketPlace
                        {
                            LoadMap("Daku_MarketDistrict", false);
                            players[0].Set(new Vector3(240, 0, 592));
                        }
                        if (scene.handle == "Warp Wilderness_MineEntrance") //MineEntrance
                        {
                            LoadMap("Wilderness_MineEntrance", false);
                            players[0].Set(new Vector3(160, 0, 48));
                            // Arriving at the mine entrance from the snowy path starts "Ask The
                            // Miners". Its end handler sets event_handle[18].
                            scene = new Scene("Ask The Miners");
                        }
                        if (scene.handle == "Warp Wilderness_SnowyPath_South") //SnowyPath
                        {
                            LoadMap("Wilderness_SnowyPath", true);
                            players[0].Set(new Vector3(320, 0, 752));
                        }
                        if (scene.handle == "Warp Wilderness_Mines") //Mines
                        {
                            sound.PlayMusic("Glass Mirror");
                            LoadMap("Wilderness_Mines", true);
                            players[0].Set(new Vector3(80, 0, 48));
                        }
                        if (scene.handle == "Warp Wilderness_MineEntrance_South") //MineEntrance
                        {
                            // event_handle[23] is set to 1 when "A Smart One" ends. While it is 0,
                            // this warp just returns to the entrance with the snow track.
                            if (event_handle[23] == 0) //Can't enter Mines
                            {
                                sound.PlayMusic("Snowy Bliss");
                                LoadMap("Wilderness_MineEntrance", false);
                                players[0].Set(new Vector3(160, 0, 176));
                            }
                            // The flag is consumed here, and the lead player is hidden for the
                            // cliff cutscene. event_handle[24] is armed for the pub branch above.
                            // The "Interesting Prey" end handler reloads the entrance and shows
                            // the player again.
                            if (event_handle[23] == 1) //Can enter Mines
                            {
                                event_handle[23] = 0;
                                players[0].is_hidden = true;
                                LoadMap("Wilderness_Cliff", false);
                                players[0].Set(new Vector3(160, 0, 160));
                                sound.PlayMusic("Glass Mirror");
                                event_handle[24] = 1;
                                scene = new Scene("Interesting Prey");
                            }
                        }
                        if (scene.handle == "Warp Mines_Junction_North") //Junction
                        {
                            LoadMap("Mines_Junction", true);
                            players[0].Set(new Vector3(160, 0, 48));
                        }
                        if (scene.handle == "Warp Wilderness_Mines_South") //Mines
                        {
                            LoadMap("Wilderness_Mines", true);
                            players[0].Set(new Vector3(80, 0, 432));
                        }
                        if (scene.handle == "Warp Mines_EasternPath_West") //Eastern Path
                        {
                            LoadMap("Mines_EasternPath", true);
                            players[0].Set(new Vector3(48, 0, 80));
                        }
                        if (scene.handle == "Warp Mines_WesternPath_East") //Western Path
                        {
                            LoadMap("Mines_WesternPath", true);
                            players[0].Set(new Vector3(432, 0, 80));
                        }
                        if (scene.handle == "Warp Mines_Junction_East")//Junction
                        {
                            LoadMap("Mines_Junction", true);
                            players[0].Set(new Vector3(272, 0, 160));
                        }
                        if (scene.handle == "Warp Mines_Junction_West")//Junction
                        {
                            LoadMap("Mines_Junction", true);
                            players[0].Set(new Vector3(48, 0, 160));
                        }
                        if (scene.handle == "Warp Mines_CrystalClearing_South") //Crystal Clearing
                        {
                            LoadMap("Mines_CrystalClearing", true);
                            players[0].Set(new Vector3(160, 0, 272));
                        }
                        if (scene.handle == "Warp Mines_WesternPath_North") //Western Path
                        {
                            LoadMap("Mines_WesternPath", true);
                            players[0].Set(new Vector3(96, 0, 48));
                        }
                        if (scene.handle == "Warp Mines_CrystalChamber_South") //Crystal Chamber
                        {
                            LoadMap("Mines_CrystalChamber", false);
                            players[0].Set(new Vector3(160, 0, 272));
                            // event_handle[22] becomes 1 when "Unfortunate Encounter" ends, so the
                            // NPC and the cutscene appear only on entries before that. Afterwards
                            // the chamber is empty.
                            if (event_handle[22] == 0)
                            {
                                map.npcs.Add(new Npc("Kriss001", device , new Vector3(160, 0, 128), Vector3.Zero));
                                LoadNpc();
                                sound.PlayMusic("Impending Doom");
                                players[0].camera_angle = 0;
                                scene = new Scene("Unfortunate Encounter");
                            }
                        }
                        if (scene.handle == "Warp Mines_CrystalClearing_North") //Crystal Clearing
                        {
                            LoadMap("Mines_CrystalClearing", true);
                            players[0].Set(new Vector3(160, 0, 48));
                        }
                        if (scene.handle == "Warp Falcon-1_Lounge_East")//Lounge
                        {
                            LoadMap("Falcon-1_Lounge", false);
                            players[0].Set(new Vector3(272, 0, 80));
                        }
                        if (scene.handle == "Warp Falcon-1_Cockpit_West")//Cockpit
                        {
                            LoadMap("Falcon-1_Cockpit", false);
                            players[0].Set(new Vector3(48, 0, 80));
                            // event_handle[41] moves 1 → 2 → 0. Entering the ship interior at 1
                            // resets two lounge NPC groups and sets 2. Reaching the cockpit at 2
                            // resets npcs[1] and clears the flag.
                            if (event_handle[41] == 2)
                            {
                                map.npcs[1].event_group = 0;
                                event_handle[41] = 0;
                            }
                        }
                        if (scene.handle == "Warp OutsideFalcon-1")//LandingSites
                        {
                            // event_handle[28] holds the current world ID, set by the world map or
                            // by "Tread Carefully". Values 1–4 each choose a landing site and
                            // track. Any other value leaves the player on the current map.
                            if (event_handle[28] == 1)
                            {
                                LoadMap("Luxon_LandingSite", false);
                                players[0].Set(new Vector3(192, 0, 208));
                                sound.PlayMusic("The Void");
                            }
                            if (event_handle[28] == 2)
                            {
                                LoadMap("Kragin_LandingSite", false);
                                players[0].Set(new Vector3(192, 0, 208));
                                sound.PlayMusic("Gentle Waves");
                            }
                            if (event_handle[28] == 3)
                            {
                                LoadMap("Rukas_LandingSite", false);
                                players[0].Set(new Vector3(192, 0, 208));
                                sound.PlayMusic("Dangerous Walk");
                            }
                            if (event_handle[28] == 4)
                            {
                                LoadMap("Krux_LandingSite", false);
                                players[0].Set(new Vector3(192, 0, 208));
                                sound.PlayMusic("The Void");
                            }
                        }
                        // This warp is usable only while event_handle[87] is 0. All four world IDs
                        // lead to the same lounge position and track, and an ID outside 1–4 loads
                        // nothing. The 41 check runs after the map load, so its NPC changes apply
                        // to the lounge's list.
                        if (scene.handle == "Warp InsideFalcon-1" && event_handle[87] == 0) //interior
                        {
                            if (event_handle[28] == 1)
                            {
                                LoadMap("Falcon-1_Lounge", false);
                                players[0].Set(new Vector3(224, 0, 208));
                                sound.PlayMusic("Rockin Space");
                            }
                            if (event_handle[28] == 2)
                            {
                                LoadMap("Falcon-1_Lounge", false);
                                players[0].Set(new Vector3(224, 0, 208));
                                sound.PlayMusic("Rockin Space");
                            }
                            if (event_handle[28] == 3)
                            {
                                LoadMap("Falcon-1_Lounge", false);
                                players[0].Set(new Vector3(224, 0, 208));
                                sound.PlayMusic("Rockin Space");
                            }
                            if (event_handle[28] == 4)
                            {
                                LoadMap("Falcon-1_Lounge", false);
                                players[0].Set(new Vector3(224, 0, 208));
                                sound.PlayMusic("Rockin Space");
                            }
                            if (event_handle[41] == 1)
                            {
                                map.npcs[2].event_group = 0;
                                map.npcs[3].event_group = 0;
                                event_handle[41] = 2;
                            }
                        }
                        if (scene.handle == "Warp Luxon_Expanse_East") //Expanse
                        {
                            LoadMap("Luxon_Expanse", true);
                            players[0].Set(new Vector3(752, 0, 288));
                        }
                        if (scene.handle == "Warp Luxon_LandingSite_West") //LandingSite
                        {
                            LoadMap("Luxon_LandingSite", false);
                            players[0].Set(new Vector3(48, 0, 208));
                        }
                        if (scene.handle == "Warp Luxon_Range_East") //Range
                        {
                            LoadMap("Luxon_Range", true);
                            players[0].Set(new Vector3(752, 0, 288));
                        }
                        if (scene.handle == "Warp Luxon_Expanse_West") //Expanse
                        {
                            LoadMap("Luxon_Expanse", true);
                            players[0].Set(new Vector3(48, 0, 288));
                        }
                        if (scene.handle == "Warp Luxon_Craig_East") //Craig
                        {
                            // The scene is set before the map loads. Its end handler sets
                            // event_handle[34].
                            scene = new Scene("Right On Top Of It"); 
                            LoadMap("Luxon_Craig", false); 
                            players[0].Set(new Vector3(272, 0, 160)); 
                        }
                        if (scene.handle == "Warp Luxon_Range_West") //Range
                        {
                            LoadMap("Luxon_Range", true); 
                            players[0].Set(new Vector3(48, 0, 288)); 
                        }
                        if (scene.handle == "Warp AncientCity_Entrance_West") //AncientCity_Entrance
                        {
                            // event_handle[87] becomes 1 when "Farewell My Friends" ends. After
                            // that, this warp leads to the plaza and the "Hes Back" scene instead
                            // of the entrance.
                            if (event_handle[87] == 0)
                            {
                                LoadMap("AncientCity_Entrance", false);
                                players[0].Set(new Vector3(48, 0, 160));
                                sound.PlayMusic("Viva Revolution");
                                scene = new Scene("A World Below The Sands");
                            }
                            if (event_handle[87] == 1)
                            {
                                LoadMap("AncientCity_Plaza", false);
                                players[0].Set(new Vector3(48f, 0f, 320f));
                                players[0].camera_angle = 0;
                                sound.PlayMusic("Viva Revolution");
                                scene = new Scene("Hes Back");
                            }
                        }
                        if (scene.handle == "Warp Luxon_OutsideCraig")
                        {
                            // Leaving the craig is allowed only when flags 38, 61 and 71 are all
                            // 0. Otherwise a blocking scene starts and no map loads.
                            if (event_handle[38] == 0 && event_handle[61] == 0 && event_handle[71] == 0)
                            {
                                LoadMap("Luxon_Craig", false);
                                players[0].Set(new Vector3(160f, 0f, 48f));
                                sound.PlayMusic("The Void");
                            }
                            else
                                scene = new Scene("Cant Leave Yet");
                        }
                        if (scene.handle == "Warp AncientCity_Plaza_West") //Plaza
                        {
                            LoadMap("AncientCity_Plaza", false);
                            players[0].Set(new Vector3(48, 0, 320));
                        }
                        if (scene.handle == "Warp AncientCity_Entrance_East") //Entrance
                        {
                            LoadMap("AncientCity_Entrance", false);
                            players[0].Set(new Vector3(544, 0, 160));
                            // While event_handle[71] is 3, between the inn's "Troubled Woman" step
                            // and "So Frustrating", an extra NPC is added at the entrance.
                            if (event_handle[71] == 3)
                            {
                                map.npcs.Add(new Npc("Sarah004", device, new Vector3(128f, 0, 160f), new Vector3(16, 16, 16)));
                                LoadNpc();
                            }
                        }
                        if (scene.handle == "Warp AncientCity_ElderCloyster_South") //Cloyster
                        {
                            LoadMap("AncientCity_ElderCloyster", false);
                            players[0].Set(new Vector3(160, 0, 272));
                            // A default scene is set first. Each matching flag below then replaces
                            // it and advances its own chain. If several match, the last assignment
                            // wins, yet every matching flag still advances. No check's target
                            // value equals another check's input, so a chain moves one step per
                            // entry at most.
                            scene = new Scene("Interrupted Meeting");
                            if (event_handle[40] == 1)
                            {
                                scene = new Scene("Have You Decided");
                                event_handle[40] = 0;
                            }
                            // The event_handle[61] chain runs 1 ("Hes Gone Again" ends) → 2 here →
                            // 3 at the inn → 4 in "Vandels Past" → 5 at the inn → 0 here. After
                            // the last step, "Grandson Is Gone" adds the Rukas-3 location when it
                            // ends.
                            if (event_handle[61] == 1)
                            {
                                scene = new Scene("Urgent News");
                                event_handle[61] = 2;
                            }
                            if (event_handle[61] == 5)
                            {
                                scene = new Scene("Grandson Is Gone");
                                event_handle[61] = 0;
                            }
                            // The event_handle[71] chain runs 1 ("Strong Ambitions" ends) → 2 here
                            // → 3 at the inn → 4 in "So Frustrating" → 5 at the inn → 0 here. The
                            // last step adds the Krux-4 location straight away.
                            if (event_handle[71] == 1)
                            {
                                scene = new Scene("One Last Vision");
                                event_handle[71] = 2;
                            }
                            if (event_handle[71] == 5)
                            {
                                scene = new Scene("See Beyond The Stars");
                                event_handle[71] = 0;
                                locations.Add(new Location("Krux-4"));
                            }
                            
                        }
                        if (scene.handle == "Warp AncientCity_Plaza_North") //Plaza
                        {
                            LoadMap("AncientCity_Plaza", false);
                            players[0].Set(new Vector3(496, 0, 48));
                        }
                        if (scene.handle == "Warp AncientCity_Sanctuary_West") //Sanctuary
                        {
                            LoadMap("AncientCity_Sanctuary", false);
                            players[0].Set(new Vector3(48, 0, 240));
                            // event_handle[38] becomes 1 at the inn ("Hearing Things"). While it
                            // is 1, the sanctuary gets an extra NPC and "Angels Voice". "Angels
                            // Despair" clears it again.
                            if (event_handle[38] == 1)
                            {
                                map.npcs.Add(new Npc("Angel004", device, new Vector3(448, 0, 160), new Vector3(16, 16, 16)));
                                LoadNpc();
                                scene = new Scene("Angels Voice");
                            }
                        }
                        if (scene.handle == "Warp AncientCity_Plaza_East") //Plaza
                        {
                            LoadMap("AncientCity_Plaza", false);
                            players[0].Set(new Vector3(752, 0, 288));
                            // This track plays only while event_handle[39] is 1, which lasts from
                            // "Angels Despair" until the next Inn003 stay.
                            if (event_handle[39] == 1)
                            {
                                sound.PlayMusic("Viva Revolution");
                            }
                        }
                        if (scene.handle == "Warp AncientCity_GuildHalls_North") //Guild Halls
                        {
                            LoadMap("AncientCity_GuildHalls", false);
                            players[0].Set(new Vector3(160, 0, 48));
                        }
                        if (scene.handle == "Warp AncientCity_ItemShop") //Item Shop
                        {
                            LoadMap("AncientCity_ItemShop", false);
                            players[0].Set(new Vector3(80, 0, 112));
                        }
                        if (scene.handle == "Warp AncientCity_OutsideItemShop") //Plaza
                        {
                            LoadMap("AncientCity_Plaza", false);
                            players[0].Set(new Vector3(176, 0, 224));
                        }
                        if (scene.handle == "Warp AncientCity_Inn") //Inn
                        {
                            LoadMap("AncientCity_Inn", false);
                            players[0].Set(new Vector3(80, 0, 112));
                        }
                        if (scene.handle == "Warp AncientCity_OutsideInn") //Plaza
                        {
                            LoadMap("AncientCity_Plaza", false);
                            players[0].Set(new Vector3(400, 0, 176));
                        }
                        if (scene.handle == "Warp AncientCity_WeaponShop") //Weapon Shop
                        {
                            LoadMap("AncientCity_WeaponShop", false);
                            players[0].Set(new Vector3(80, 0, 48));
                        }
                        if (scene.handle == "Warp AncientCity_OutsideWeaponShop") //Plaza
                        {
                            LoadMap("AncientCity_Plaza", false);
                            players[0].Set(new Vector3(656, 0, 320));
                        }
                        if (scene.handle == "Warp AncientCity_ArmorShop") //Armor Shop
                        {
                            LoadMap("AncientCity_ArmorShop", false);
                            players[0].Set(new Vector3(80, 0, 48));
                        }
                        if (scene.handle == "Warp AncientCity_OutsideArmorShop") //Plaza
                        {
                            LoadMap("AncientCity_Plaza", false);
                            players[0].Set(new Vector3(272, 0, 368));
                        }
                        if (scene.handle == "Warp AncientCity_Plaza_South") //Plaza
                        {
                            LoadMap("AncientCity_Plaza", false);
                            players[0].Set(new Vector3(528, 0, 528));
                        }
                        if (scene.handle == "Warp GuildHalls_Lounge_North") //Lounge
                        {
                            LoadMap("GuildHalls_Lounge", false);
                            players[0].Set(new Vector3(160, 0, 48));
                            // The extra NPC appears only while event_handle[61] is 3, between the
                            // inn's "Wheres Rinch" step and "Vandels Past".
                            if (event_handle[61] == 3)
                            {
                                map.npcs.Add(new Npc("Rinch004", device, new Vector3(160, 0, 160), new Vector3(16, 24, 16)));
                                LoadNpc();
                            }
                        }
                        if (scene.handle == "Warp AncientCity_GuildHalls_South") //Guild
                        {
                            LoadMap("AncientCity_GuildHalls", false);
                            players[0].Set(new Vector3(160, 0, 752));
                        }
                        if (scene.handle == "Warp Kragin_Caverns_North") //Caverns
                        {
                            LoadMap("Kragin_Caverns", true);
                            players[0].Set(new Vector3(288, 0, 48));
                        }
                        if (scene.handle == "Warp Kragin_LandingSite_South") //LandingSite
                        {
                            LoadMap("Kragin_LandingSite", false);
                            players[0].Set(new Vector3(160, 0, 272));
                        }
                        if (scene.handle == "Warp Kragin_InnerCaverns_North")
                        {
                            LoadMap("Kragin_InnerCaverns", true);
                            players[0].Set(new Vector3(288, 0, 48));
                        }
                        if (scene.handle == "Warp Kragin_Caverns_South") //Caverns
                        {
                            LoadMap("Kragin_Caverns", true);
                            players[0].Set(new Vector3(288, 0, 560));
                        }
                        if (scene.handle == "Warp Kragin_Stream_North") //Stream
                        {
                            LoadMap("Kragin_Stream", true);
                            players[0].Set(new Vector3(160, 0, 48));
                        }
                        if (scene.handle == "Warp Kragin_InnerCaverns_South") //InnerCaverns
                        {
                            LoadMap("Kragin_InnerCaverns", true);
                            players[0].Set(new Vector3(288, 0, 560));
                        }
                        if (scene.handle == "Warp Kragin_DeepCaverns_North") //DeepCaverns
                        {
                            LoadMap("Kragin_DeepCaverns", true);
                            players[0].Set(new Vector3(288, 0, 48));
                        }
                        if (scene.handle == "Warp Kragin_Stream_South") //Stream
                        {
                            LoadMap("Kragin_Stream", true);
                            players[0].Set(new Vector3(160, 0, 560));
                        }
                        // Entry needs event_handle[52] to be 1. Otherwise this warp does nothing
                        // and the player stays where the scene ended.
                        if (scene.handle == "Warp Kragin_Settlement_North" && event_handle[52] == 1) //Settlement
                        {
                            LoadMap("Kragin_Settlement", false);
                            players[0].Set(new Vector3(320, 0, 48));
                        }
                        // Entry needs both refusal scenes to have played: "No Gloopa Entry" sets
                        // event_handle[42] and "Sorry No Entry" sets [43].
                        if (scene.handle == "Warp Kragin_GloopaVillage_East" && event_handle[42] == 1 && event_handle[43] == 1) //Gloopa Village
                        {
                            LoadMap("GloopaVillage", false);
                            players[0].Set(new Vector3(560, 0, 160));
                            sound.PlayMusic("Bubbling Wonder");
                        }
                        if (scene.handle == "Warp Kragin_DeepCaverns_West") //DeepCaverns
                        {
                            LoadMap("Kragin_DeepCaverns", true);
                            players[0].Set(new Vector3(64, 0, 288));
                            sound.PlayMusic("Gentle Waves");
                        }
                        if (scene.handle == "Warp GloopaVillage_Traders_North") //Traders
                        {
                            LoadMap("GloopaVillage_Traders", false);
                            players[0].Set(new Vector3(160, 0, 48));
                        }
                        if (scene.handle == "Warp GloopaVillage_South") //Village
                        {
                            LoadMap("GloopaVillage", false);
                            players[0].Set(new Vector3(160, 0, 272));
                        }
                        if (scene.handle == "Warp GloopaVillage_ItemShop") //Item
                        {
                            LoadMap("GloopaVillage_ItemShop", false);
                            players[0].Set(new Vector3(80, 0, 48));
                        }
                        if (scene.handle == "Warp GloopaVillage_ArmorShop") //Armor
                        {
                            LoadMap("GloopaVillage_ArmorShop", false);
                            players[0].Set(new Vector3(80, 0, 48));
                        }
                        if (scene.handle == "Warp GloopaVillage_OutsideItemShop") //Traders
                        {
                            LoadMap("GloopaVillage_Traders", false);
                            players[0].Set(new Vector3(80, 0, 112));
                        }
                        if (scene.handle == "Warp GloopaVillage_OutsideArmorShop") //Traders
                        {
                            LoadMap("GloopaVillage_Traders", false);
                            players[0].Set(new Vector3(240, 0, 144));
                        }
                        if (scene.handle == "Warp GloopaVillage_EldersHouse_South") //Elders
                        {
                            LoadMap("GloopaVillage_EldersHouse", false);
                            players[0].Set(new Vector3(160, 0, 272));
                        }
                        if (scene.handle == "Warp GloopaVillage_InsideEldersHouse_South") //InsideElders
                        {
                            LoadMap("GloopaVillage_InsideEldersHouse", false);
                            players[0].Set(new Vector3(160, 0, 112));
                            // Going inside the elder's house starts "We Are In Need". Its end
                            // handler sets event_handle[54].
                            scene = new Scene("We Are In Need");
                        }
                        if (scene.handle == "Warp GloopaVillage_North") //Village
                        {
                            LoadMap("GloopaVillage", false);
                            players[0].Set(new Vector3(160, 0, 48));
                        }
                        if (scene.handle == "Warp GloopaVillage_OutsideEldersHouse") //Elders
                        {
                            LoadMap("GloopaVillage_EldersHouse", false);
                            players[0].Set(new Vector3(160, 0, 208));
                        }
                        // This path is opened by event_handle[55], which "I Am Hopeful" sets once
                        // all four village quests are done.
                        if (scene.handle == "Warp ProvingGround_Entrance_East" && event_handle[55] == 1) //Entrance
                        {
                            LoadMap("ProvingGround_Entrance", false);
                            players[0].Set(new Vector3(272, 0, 160));
                        }
                        if (scene.handle == "Warp GloopaVillage_West") //Village
                        {
                            LoadMap("GloopaVillage", false);
                            players[0].Set(new Vector3(48, 0, 160));
                        }
                        if (scene.handle == "Warp ProvingGround_SpiralPath_East") //SpiralPath
                        {
                            LoadMap("ProvingGround_SpiralPath", true);
                            players[0].Set(new Vector3(592, 0, 80));
                            // Music changes on the way into the proving ground and changes back on
                            // the way out, through the Entrance_West warp below.
                            sound.PlayMusic("Rising Alert");
                        }
                        if (scene.handle == "Warp ProvingGround_Entrance_West") //Entrance
                        {
                            LoadMap("ProvingGround_Entrance", false);
                            players[0].Set(new Vector3(144, 0, 160));
                            sound.PlayMusic("Bubbling Wonder");
                        }
                        if (scene.handle == "Warp ProvingGround_Bridge_East") //Bridge
                        {
                            LoadMap("ProvingGround_Bridge", true);
                            players[0].Set(new Vector3(592, 0, 80));
                            scene = new Scene("Lava In Here");
                        }
                        if (scene.handle == "Warp ProvingGround_SpiralPath_West")// SpiralPath
                        {
                            LoadMap("ProvingGround_SpiralPath", true);
                            players[0].Set(new Vector3(48, 0, 80));
                        }
                        if (scene.handle == "Warp ProvingGround_Nexus_East") //Nexus
                        {
                            LoadMap("ProvingGround_Nexus", true);
                            players[0].Set(new Vector3(272, 0, 160));
                        }
                        if (scene.handle == "Warp ProvingGround_Bridge_West") //Bridge
                        {
                            LoadMap("ProvingGround_Bridge", true);
                            players[0].Set(new Vector3(48, 0, 80));
                        }
                        if (scene.handle == "Warp ProvingGround_EmeraldChamber_East") //EmeraldChamber
                        {
                            LoadMap("ProvingGround_EmeraldChamber", true);
                            players[0].Set(new Vector3(272, 0, 160));
                        }
                        if (scene.handle == "Warp ProvingGround_Nexus_West") //Nexus
                        {
                            LoadMap("ProvingGround_Nexus", true);
                            players[0].Set(new Vector3(48, 0, 160));
                        }
                        if (scene.handle == "Warp ProvingGround_Depths_North") //Depths
                        {
                            LoadMap("ProvingGround_Depths", true);
                            players[0].Set(new Vector3(80, 0, 48));
                        }
                        if (scene.handle == "Warp ProvingGround_Nexus_South") //Nexus
                        {
                            LoadMap("ProvingGround_Nexus", true);
                            players[0].Set(new Vector3(80, 0, 592));
                        }
                        if (scene.handle == "Warp ProvingGround_LavaLake_North") //LavaLake
                        {
                            LoadMap("ProvingGround_LavaLake", false);
                            players[0].Set(new Vector3(160, 0, 48));
                            // The camera angle of 3.15 is set before the scene. "My New Pet" ends
                            // in a non-escapable battle, sets event_handle[60] and hides npcs[1].
                            players[0].camera_angle = 3.15f;
                            scene = new Scene("My New Pet");
                        }
                        if (scene.handle == "Warp ProvingGround_Depths_South") //Depths
                        {
                            LoadMap("ProvingGround_Depths", true);
                            players[0].Set(new Vector3(80, 0, 592));
                        }
                        if (scene.handle == "Warp Rukas_Shores_West") //Shores
                        {
                            LoadMap("Rukas_Shores", true);
                            players[0].Set(new Vector3(48, 0, 160));
                        }
                        if (scene.handle == "Warp Rukas_LandingSite_East") //LandingSite
                        {
                            LoadMap("Rukas_LandingSite", false);
                            players[0].Set(new Vector3(272, 0, 160));
                        }
                        if (scene.handle == "Warp Rukas_SunnySide_West") //SunnySide
                        {
                            LoadMap("Rukas_SunnySide", true);
                            players[0].Set(new Vector3(48, 0, 160));
                        }
                        if (scene.handle == "Warp Rukas_Shores_East") //Shores
                        {
                            LoadMap("Rukas_Shores", true);
                            players[0].Set(new Vector3(272, 0, 160));
                        }
                        if (scene.handle == "Warp Rukas_Jungles_West") //Jungles
                        {
                            LoadMap("Rukas_Jungles", true);
                            players[0].Set(new Vector3(48, 0, 112));
                        }
                        if (scene.handle == "Warp Rukas_SunnySide_East") //SunnySide
                        {
                            LoadMap("Rukas_SunnySide", true);
                            players[0].Set(new Vector3(592, 0, 160));
                        }
                        if (scene.handle == "Warp Ruins_Entrance_West") //RuinsEntrance
                        {
                            LoadMap("Ruins_Entrance", true);
                            players[0].Set(new Vector3(48, 0, 160));
                        }
                        if (scene.handle == "Warp Ruins_Stairway_West") //Stairway
                        {
                            // event_handle[62] controls this warp. At 0 a blocking scene plays. At
                            // 1 (set by "Sharing Knowledge") neither branch runs, so nothing
                            // happens. At 2 (set on the next village return through "A New Lead")
                            // the player goes through.
                            if (event_handle[62] == 2)
                            {
                                LoadMap("Ruins_Stairway", true);
                                players[0].Set(new Vector3(48, 0, 80));
                                sound.PlayMusic("Dusty Walls");
                            }
                            if (event_handle[62] == 0)
                                scene = new Scene("No Detours");
                        }
                        if (scene.handle == "Warp Rukas_Jungles_East") //Jungles
                        {
                            LoadMap("Rukas_Jungles", true);
                            players[0].Set(new Vector3(592, 0, 320));
                        }
                        if (scene.handle == "Warp Rukas_Clearing_North") //Clearing
                        {
                            LoadMap("Rukas_Clearing", true);
                            players[0].Set(new Vector3(160, 0, 48));
                        }
                        if (scene.handle == "Warp Rukas_Jungles_South") //Jungles
                        {
                            LoadMap("Rukas_Jungles", true);
                            players[0].Set(new Vector3(320, 0, 592));
                        }
                        if (scene.handle == "Warp CyphanVillage_North") //CyphanVillage
                        {
                            // The first arrival, with event_handle[64] at 0, is a stowaway
                            // cutscene: the player is hidden on the Rukas landing site with an
                            // added NPC, and the flag becomes 1. The "Stowing Away" end handler
                            // moves the player into the village. The track after both branches
                            // plays in either case.
                            if (event_handle[64] == 1)
                            {
                                LoadMap("CyphanVillage", false);
                                players[0].Set(new Vector3(320, 0, 48));
                            }
                            if (event_handle[64] == 0)
                            {
                                players[0].is_hidden = true;
                                players[0].camera_angle = 0f;
                                LoadMap("Rukas_LandingSite", false);
                                players[0].Set(new Vector3(160, 0, 256));
                                map.npcs.Add(new Npc("Tipaz", device, new Vector3(160, 0, 160), Vector3.Zero));
                                LoadNpc();
                                scene = new Scene("Stowing Away");
                                event_handle[64] = 1;
                            }
                            sound.PlayMusic("Den Of Thieves");
                        }
                        if (scene.handle == "Warp Rukas_Clearing_South") //Clearing
                        {
                            LoadMap("Rukas_Clearing", true);
                            players[0].Set(new Vector3(160, 0, 272));
                            sound.PlayMusic("Dangerous Walk");
                        }
                        if (scene.handle == "Warp CyphanVillage_ItemShop_East") //Item
                        {
                            LoadMap("CyphanVillage_ItemShop", false);
                            players[0].Set(new Vector3(112, 0, 80));
                        }
                        if (scene.handle == "Warp CyphanVillage_OutsideItemShop") //Village
                        {
                            LoadMap("CyphanVillage", false);
                            players[0].Set(new Vector3(208, 0, 96));
                        }
                        if (scene.handle == "Warp CyphanVillage_EquipShop_West") //Equip
                        {
                            LoadMap("CyphanVillage_EquipShop", false);
                            players[0].Set(new Vector3(48, 0, 80));
                        }
                        if (scene.handle == "Warp CyphanVillage_OutsideEquipShop") //Village
                        {
                            LoadMap("CyphanVillage", false);
                            players[0].Set(new Vector3(416, 0, 208));
                        }
                        if (scene.handle == "Warp CyphanVillage_Circle_North") //Circle
                        {
                            // At event_handle[66] 3 the party is split. Every member whose name
                            // differs from the filter string moves to players_holding, and players
                            // becomes a new list holding only the matching members. The lead's
                            // camera angle is kept, and the new lead takes party slot 0.
                            if (event_handle[66] == 3)
                            {
                                float saveAngle = players[0].camera_angle;
                                foreach(Player p in players)
                                {
                                    if(p.name != "Rinch Valfor")
                                        players_holding.Add(p);
                                }
                                // FindAll builds a new list, so players now refers to a different
                                // list object from the one iterated just above.
                                players = players.FindAll(p1 => p1.name == "Rinch Valfor");
                                players[0].camera_angle = saveAngle;
                                players[0].party_slot = 0;
                            }
                            LoadMap("CyphanVillage_Circle", false);
                            players[0].Set(new Vector3(160, 0, 48));
                            scene = new Scene("Unwelcomed Visit");
                            // The default scene is replaced when event_handle[66] is 3, the same
                            // test used for the split above.
                            if (event_handle[66] == 3)
                                scene = new Scene("Stealthy Interview");
                        }
                        if (scene.handle == "Warp CyphanVillage_South") //Village
                        {
                            // Members rejoin when event_handle[66] is 3 or more. Each held member
                            // is appended, and the solo lead's slot moves past every held slot at
                            // or below it. The list is then sorted by slot. Example: lead slot 0,
                            // held slots 0, 1, 3 gives 0>=0 → 1, 1>=1 → 2, 2>=3 no, so the lead
                            // ends at slot 2.
                            if (event_handle[66] >= 3) {
                                float saveAngle = players[0].camera_angle;
                                foreach (Player p in players_holding)
                                {
                                    players.Add(p);
                                    if (players[0].party_slot >= p.party_slot)
                                        players[0].party_slot++;
                                }
                                // The sort orders the party by party_slot ascending, so list
                                // indices follow slot numbers afterwards.
                                players.Sort(delegate(Player p1, Player p2)
                                {
                                    return p1.party_slot.CompareTo(p2.party_slot);
                                });
                                // After the sort, players[0] may be a different member. The saved
                                // angle goes to the new lead, and LoadPlayer runs for the rebuilt
                                // party.
                                players[0].camera_angle = saveAngle;
                                players_holding.Clear();
                                LoadPlayer();
                            }
                            LoadMap("CyphanVillage", false);
                            players[0].Set(new Vector3(320, 0, 592));
                            // event_handle[62] moves from 1 to 2 here, which opens the ruins
                            // stairway warp.
                            if (event_handle[62] == 1)
                            {
                                scene = new Scene("A New Lead");
                                event_handle[62] = 2;
                            }
                        }
                        if (scene.handle == "Warp Ruins_Entrance_East") //Entrance
                        {
                            LoadMap("Ruins_Entrance", true);
                            players[0].Set(new Vector3(112, 0, 160));
                            sound.PlayMusic("Dangerous Walk");
                        }
                        if (scene.handle == "Warp Ruins_LitStairway_West") //LitStair
                        {
                            LoadMap("Ruins_LitStairway", true);
                            players[0].Set(new Vector3(48, 0, 80));
                        }
                        if (scene.handle == "Warp Ruins_Stairway_East") //Stair
                        {
                            LoadMap("Ruins_Stairway", true);
                            players[0].Set(new Vector3(592, 0, 80));
                        }
                        if (scene.handle == "Warp Ruins_Nexus_West") //Nexus
                        {
                            LoadMap("Ruins_Nexus", true);
                            players[0].Set(new Vector3(48, 0, 160));
                            // Entering the ruins nexus from the west plays "Signs Of Activity".
                            // Its end handler sets event_handle[68].
                            scene = new Scene("Signs Of Activity");
                        }
                        if (scene.handle == "Warp Ruins_LitStairway_East") //LitStair
                        {
                            LoadMap("Ruins_LitStairway", true);
                            players[0].Set(new Vector3(592, 0, 80));
                        }
                        if (scene.handle == "Warp Ruins_Catacombs_South") //Catacombs
                        {
                            LoadMap("Ruins_Catacombs", true);
                            players[0].Set(new Vector3(80, 0, 432));
                        }
                        if (scene.handle == "Warp Ruins_Nexus_North") //Nexus
                        {
                            LoadMap("Ruins_Nexus", true);
                            players[0].Set(new Vector3(160, 0, 48));
                        }
                        if (scene.handle == "Warp Ruins_AncientSeal_North") //AncientSeal
                        {
                            LoadMap("Ruins_AncientSeal", true);
                            players[0].Set(new Vector3(160, 0, 48));
                        }
                        if (scene.handle == "Warp Ruins_Nexus_South") //Nexus
                        {
                            LoadMap("Ruins_Nexus", true);
                            players[0].Set(new Vector3(160, 0, 272));
                        }
                        if (scene.handle == "Warp EndlessAbyss_LandingSite") //LandingSite
                        {
                            LoadMap("EndlessAbyss_LandingSite", false);
                            players[0].Set(new Vector3(160, 0, 208));
                            scene = new Scene("Secret Dungeon");
                        }
                        if (scene.handle == "Warp Ruins_AncientHalls_West") //AncientHalls
                        {
                            LoadMap("Ruins_AncientHalls", true);
                            players[0].Set(new Vector3(48, 0, 80));
                        }
                        if (scene.handle == "Warp Ruins_Nexus_East") //Nexus
                        {
                            LoadMap("Ruins_Nexus", true);
                            players[0].Set(new Vector3(272, 0, 160));
                        }
                        if (scene.handle == "Warp Ruins_Library_West") //Library
                        {
                            LoadMap("Ruins_Library", true);
                            players[0].Set(new Vector3(48, 0, 560));
                        }
                        if (scene.handle == "Warp Ruins_AncientHalls_East") //AncientHalls
                        {
                            LoadMap("Ruins_AncientHalls", true);
                            players[0].Set(new Vector3(592, 0, 80));
                        }
                        if (scene.handle == "Warp Ruins_KnowledgeChamber_West") //KnowledgeChamber
                        {
                            LoadMap("Ruins_KnowledgeChamber", false);
                            players[0].Set(new Vector3(48, 0, 160));
                            // event_handle[69] becomes 1 when "Truth Revealed" ends, so the
                            // cutscene, track and camera angle apply only to earlier entries.
                            if(event_handle[69] == 0) {
                                sound.PlayMusic("Impending Doom");
                                players[0].camera_angle = -1.75f;
                                scene = new Scene("Truth Revealed");
                            }
                        }
                        if (scene.handle == "Warp Ruins_Library_East") //Library
                        {
                            LoadMap("Ruins_Library", true);
                            players[0].Set(new Vector3(432, 0, 80));
                        }
                        if (scene.handle == "Warp Krux_Wasteland_North") //Wasteland
                        {
                            LoadMap("Krux_Wasteland", true);
                            players[0].Set(new Vector3(160, 0, 48));
                        }
                        if (scene.handle == "Warp Krux_LandingSite_South") //LandingSite
                        {
                            LoadMap("Krux_LandingSite", false);
                            players[0].Set(new Vector3(160, 0, 272));
                        }
                        if (scene.handle == "Warp Krux_Cracks_North") //Cracks
                        {
                            LoadMap("Krux_Cracks", true);
                            players[0].Set(new Vector3(320, 0, 48));
                        }
                        if (scene.handle == "Warp Krux_Wasteland_South") //Wasteland
                        {
                            LoadMap("Krux_Wasteland", true);
                            players[0].Set(new Vector3(320, 0, 592));
                        }
                        if (scene.handle == "Warp Sanctuary_Entrance_North") //SanctuartEntrance
                        {
                            LoadMap("Sanctuary_Entrance", true);
                            players[0].Set(new Vector3(160, 0, 48));
                            scene = new Scene("Fascinating Sight");
                        }
                        if (scene.handle == "Warp Krux_Cracks_South") //Cracks
                        {
                            LoadMap("Krux_Cracks", true);
                            players[0].Set(new Vector3(320, 0, 592));
                        }
                        if (scene.handle == "Warp Sanctuary_Stairway_North") //SanctuaryStair
                        {
                            sound.PlayMusic("Falling Into Darkness");
                            // The track plays first in both branches. At event_handle[82] 0, the
                            // player enters the cathedral hidden for a cutscene; the "They Are
                            // Here" end handler sets 82 to 1 and moves them to the stairway. From
                            // then on this warp goes to the stairway directly.
                            if (event_handle[82] == 0)
                            {
                                LoadMap("Sanctuary_Cathedral", false);
                                players[0].Set(new Vector3(176, 0, 96));
                                scene = new Scene("They Are Here");
                                players[0].is_hidden = true;
                                players[0].camera_angle = 0;
                            }
                            else
                            {
                                LoadMap("Sanctuary_Stairway", true);
                                players[0].Set(new Vector3(80, 0, 48));
                            }
                        }
                        if (scene.handle == "Warp Sanctuary_Entrance_South") //SanctuaryENtrance
                        {
                            sound.PlayMusic("The Void");
                            LoadMap("Sanctuary_Entrance", true);
                            players[0].Set(new Vector3(160, 0, 128));
                        }
                        if (scene.handle == "Warp Sanctuary_Nexus_North") //Nexus
                        {
                            LoadMap("Sanctuary_Nexus", true);
                            players[0].Set(new Vector3(160, 0, 48));
                            scene = new Scene("Trouble Ahead");
                        }
                        if (scene.handle == "Warp Sanctuary_Stairway_South") //SanctuaryStair
                        {
                            LoadMap("Sanctuary_Stairway", true);
                            players[0].Set(new Vector3(80, 0, 592));
                        }
                        if (scene.handle == "Warp Sanctuary_ConduitPath_West") //ConduitPath
                        {
                            LoadMap("Sanctuary_ConduitPath", true);
                            players[0].Set(new Vector3(48, 0, 80));
                        }
                        if (scene.handle == "Warp Sanctuary_Maze_North") //Maze
                        {
                            LoadMap("Sanctuary_Maze", true);
                            players[0].Set(new Vector3(160, 0, 48));
                            // Entering the maze from the north resets the puzzle state in
                            // event_handle[84] to 0.
                            event_handle[84] = 0;
                        }
                        if (scene.handle == "Warp Sanctuary_Nexus_East") //Nexus
                        {
                            LoadMap("Sanctuary_Nexus", true);
                            players[0].Set(new Vector3(272, 0, 160));
                        }
                        if (scene.handle == "Warp Sanctuary_Conduit_West") //Conduit
                        {
                            LoadMap("Sanctuary_Conduit", true);
                            players[0].Set(new Vector3(48, 0, 160));
                        }
                        if (scene.handle == "Warp Sanctuary_ConduitPath_East") //ConduitPath
                        {
                            LoadMap("Sanctuary_ConduitPath", true);
                            players[0].Set(new Vector3(592, 0, 80));
                        }
                        if (scene.handle == "Warp Sanctuary_InnerConduit_West") //InnerConduit
                        {
                            LoadMap("Sanctuary_InnerConduit", false);
                            players[0].Set(new Vector3(48, 0, 160));
                            // Before the conduit switch is thrown (event_handle[83] at 0), three
                            // NPCs on this map start hidden. "Not So Fast" later shows two of
                            // them.
                            if (event_handle[83] == 0)
                            {
                                map.npcs[1].is_hidden = true;
                                map.npcs[2].is_hidden = true;
                                map.npcs[3].is_hidden = true;
                            }
                        }
                        if (scene.handle == "Warp Sanctuary_Conduit_East") //Conduit
                        {
                            LoadMap("Sanctuary_Conduit", true);
                            players[0].Set(new Vector3(128, 0, 160));
                        }
                        if (scene.handle == "Warp Sanctuary_Nexus_South") //Nexus
                        {
                            // event_handle[84] at 3 means the maze sequence is complete, and this
                            // exit leads down the stairs instead of back into the nexus.
                            if (event_handle[84] == 3)
                            {
                                LoadMap("Sanctuary_DownwardStairs", true);
                                players[0].Set(new Vector3(80, 0, 592));
                            }
                            else
                            {
                                LoadMap("Sanctuary_Nexus", true);
                                players[0].Set(new Vector3(160, 0, 272));
                            }
                        }
                        if (scene.handle == "Warp Sanctuary_Maze_Fire") //Maze
                        {
                            // The maze is a three-step sequence kept in event_handle[84]: Fire at
                            // 0 gives 1, Wind at 1 gives 2, Water at 2 gives 3. Any warp taken out
                            // of order resets it to 0. Example: Fire, Wind, Water gives 3; Fire,
                            // Fire gives 0; Fire, Water gives 0.
                            if (event_handle[84] == 0)
                                event_handle[84] = 1;
                            else
                                event_handle[84] = 0;
                            LoadMap("Sanctuary_Maze", true);
                            players[0].Set(new Vector3(160, 0, 48));
                        }
                        if (scene.handle == "Warp Sanctuary_Maze_Water") //Maze
                        {
                            if (event_handle[84] == 2)
                                event_handle[84] = 3;
                            else
                                event_handle[84] = 0;
                            LoadMap("Sanctuary_Maze", true);
                            players[0].Set(new Vector3(272, 0, 160));
                        }
                        if (scene.handle == "Warp Sanctuary_Maze_Wind") //Maze
                        {
                            if (event_handle[84] == 1)
                                event_handle[84] = 2;
                            else
                                event_handle[84] = 0;
                            LoadMap("Sanctuary_Maze", true);
                            players[0].Set(new Vector3(48, 0, 160));
                        }
                        if (scene.handle == "Warp Sanctuary_Depths_South") //depths
                        {
                            LoadMap("Sanctuary_Depths", false);
                            players[0].Set(new Vector3(160, 0, 272));
                            scene = new Scene("Right This Way");
                        }
                        if (scene.handle == "Warp Sanctuary_DownwardStairs_North") //DStairs
                        {
                            LoadMap("Sanctuary_DownwardStairs", true);
                            players[0].Set(new Vector3(80, 0, 48));
                        }
                        if (scene.handle == "Warp OutsideSanctuary") //KraxofShip
                        {
                            // A 500 ms white transition is created before the map change, so the
                            // switch happens under the fade.
                            transition = new Transition(500, Color.White, "");
                            current_state = GameState.Transition;
                            LoadMap("Krux_LandingSite", false);
                            players[0].Set(new Vector3(160, 0, 208));
                            sound.PlayMusic("The Void");
                        }
                        // The cathedral mini-game starts only while event_handle[86] is 0. "Grand
                        // Confrontation" sets it to 1 when it ends.
                        if (scene.handle == "Warp Sanctuary_Cathedral_South" && event_handle[86] == 0) //MiniGame2
                        {
                            sound.PlayMusic("Get Moving");
                            LoadMap("Sanctuary_Cathedral", false);
                            players[0].Set(new Vector3(160, 0, 592));
                            players[0].camera_angle = 0;
                            // Switching to MiniGame stops the explore update from the next frame
                            // on. LoadMiniGame runs after the mini-game object and its scene
                            // exist.
                            current_state = GameState.MiniGame;
                            currentGame = CurrentGame.StarShip;
                            miniGameStarShip = new MiniGameStarShip(device, 1, 2);
                            scene = new Scene("Union Advance");
                            LoadMiniGame();
                        }
                        if (scene.handle == "Warp Sanctuary_Depths_North")
                        {
                            LoadMap("Sanctuary_Depths", false);
                            players[0].Set(new Vector3(160, 0, 48));
                        }
                        if (scene.handle == "Warp Ruins_AncientSeal_South")
                        {
                            LoadMap("Ruins_AncientSeal", true);
                            players[0].Set(new Vector3(160, 0, 272));
                        }
                        if (scene.handle == "Warp IntoEndlessAbyss_West")
                        {
                            // Entering the abyss from outside always starts at floor 0, in the
                            // first band.
                            event_handle[89] = 0;
                            Random random = new Random();
                            int selection = random.Next(1, 4);
                            LoadMap("EndlessAbyss_Avia00" + selection, true);
                            players[0].Set(new Vector3(48, 0, 320));
                            sound.PlayMusic("Too Quiet");
                        }
                        if (scene.handle == "Secret Dungeon" && scene.end)
                        {
                            // The end of "Secret Dungeon" sets two flags: 90 here and 88 further
                            // down.
                            event_handle[90] = 1;
                        }
                        if (scene.handle == "Warp EndlessAbyss_Nl_West")
                        {
                            // Each exit advances the floor counter event_handle[89] by one, up to
                            // 49, and loads a random room of that floor's band. From floor 49 the
                            // exit leads to the safe room instead, with 89 set to 50 and the run
                            // flag 92 cleared. Example: floor 9 becomes 10, a Daku room with
                            // "Snowy Bliss".
                            if (event_handle[89] < 49)
                            {
                                event_handle[89]++;
                                // After the increment the value lies between 1 and 49, so exactly
                                // one band matches.
                                if (event_handle[89] >= 0 && event_handle[89] < 10)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Avia00" + selection, true);
                                    players[0].Set(new Vector3(48, 0, 320));
                                    sound.PlayMusic("Too Quiet");
                                }
                                if (event_handle[89] >= 10 && event_handle[89] < 20)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Daku00" + selection, true);
                                    players[0].Set(new Vector3(48, 0, 320));
                                    sound.PlayMusic("Snowy Bliss");
                                }
                                if (event_handle[89] >= 20 && event_handle[89] < 30)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Luxon00" + selection, true);
                                    players[0].Set(new Vector3(48, 0, 320));
                                    sound.PlayMusic("Viva Revolution");
                                }
                                if (event_handle[89] >= 30 && event_handle[89] < 40)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Rukas00" + selection, true);
                                    players[0].Set(new Vector3(48, 0, 320));
                                    sound.PlayMusic("Dangerous Walk");
                                }
                                if (event_handle[89] >= 40 && event_handle[89] < 50)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Krux00" + selection, true);
                                    players[0].Set(new Vector3(48, 0, 320));
                                    sound.PlayMusic("The Void");
                                }
                            }
                            else
                            {
                                event_handle[92] = 0;
                                // Floor 50 marks the bottom. The next elevator record written by
                                // the menu exit or the outside warp becomes 49.
                                event_handle[89] = 50;
                                LoadMap("EndlessAbyss_SafeRoom", false);
                                players[0].Set(new Vector3(160, 0, 272));
                                players[0].camera_angle = 0;
                                // Arriving in the safe room resets the camera and plays "Massive
                                // Dark Energy". Its end handler sets event_handle[94].
                                scene = new Scene("Massive Dark Energy");
                                sound.PlayMusic("Falling Into Darkness");
                            }
                        }
                        // East exits follow the same floor rules as the west ones but place the
                        // player on the east side of the new room, at (592, 0, 320).
                        if (scene.handle == "Warp EndlessAbyss_Nl_East")
                        {
                            if (event_handle[89] < 49)
                            {
                                event_handle[89]++;
                                if (event_handle[89] >= 0 && event_handle[89] < 10)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Avia00" + selection, true);
                                    players[0].Set(new Vector3(592, 0, 320));
                                    sound.PlayMusic("Too Quiet");
                                }
                                if (event_handle[89] >= 10 && event_handle[89] < 20)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Daku00" + selection, true);
                                    players[0].Set(new Vector3(592, 0, 320));
                                    sound.PlayMusic("Snowy Bliss");
                                }
                                if (event_handle[89] >= 20 && event_handle[89] < 30)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Luxon00" + selection, true);
                                    players[0].Set(new Vector3(592, 0, 320));
                                    sound.PlayMusic("Viva Revolution");
                                }
                                if (event_handle[89] >= 30 && event_handle[89] < 40)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Rukas00" + selection, true);
                                    players[0].Set(new Vector3(592, 0, 320));
                                    sound.PlayMusic("Dangerous Walk");
                                }
                                if (event_handle[89] >= 40 && event_handle[89] < 50)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Krux00" + selection, true);
                                    players[0].Set(new Vector3(592, 0, 320));
                                    sound.PlayMusic("The Void");
                                }
                            }
                            else
                            {
                                event_handle[92] = 0;
                                event_handle[89] = 50;
                                LoadMap("EndlessAbyss_SafeRoom", false);
                                players[0].Set(new Vector3(160, 0, 272));
                                players[0].camera_angle = 0;
                                scene = new Scene("Massive Dark Energy");
                                sound.PlayMusic("Falling Into Darkness");
                            }
                        }
                        // North exits follow the same floor rules and place the player at (320, 0,
                        // 48).
                        if (scene.handle == "Warp EndlessAbyss_Nl_North")
                        {
                            if (event_handle[89] < 49)
                            {
                                event_handle[89]++;
                                if (event_handle[89] >= 0 && event_handle[89] < 10)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Avia00" + selection, true);
                                    players[0].Set(new Vector3(320, 0, 48));
                                    sound.PlayMusic("Too Quiet");
                                }
                                if (event_handle[89] >= 10 && event_handle[89] < 20)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Daku00" + selection, true);
                                    players[0].Set(new Vector3(320, 0, 48));
                                    sound.PlayMusic("Snowy Bliss");
                                }
                                if (event_handle[89] >= 20 && event_handle[89] < 30)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Luxon00" + selection, true);
                                    players[0].Set(new Vector3(320, 0, 48));
                                    sound.PlayMusic("Viva Revolution");
                                }
                                if (event_handle[89] >= 30 && event_handle[89] < 40)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Rukas00" + selection, true);
                                    players[0].Set(new Vector3(320, 0, 48));
                                    sound.PlayMusic("Dangerous Walk");
                                }
                                if (event_handle[89] >= 40 && event_handle[89] < 50)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Krux00" + selection, true);
                                    players[0].Set(new Vector3(320, 0, 48));
                                    sound.PlayMusic("The Void");
                                }
                            }
                            else
                            {
                                event_handle[92] = 0;
                                event_handle[89] = 50;
                                LoadMap("EndlessAbyss_SafeRoom", false);
                                players[0].Set(new Vector3(160, 0, 272));
                                players[0].camera_angle = 0;
                                scene = new Scene("Massive Dark Energy");
                                sound.PlayMusic("Falling Into Darkness");
                            }
                        }
                        // South exits follow the same floor rules and place the player at (320, 0,
                        // 592).
                        if (scene.handle == "Warp EndlessAbyss_Nl_South")
                        {
                            if (event_handle[89] < 49)
                            {
                                event_handle[89]++;
                                if (event_handle[89] >= 0 && event_handle[89] < 10)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Avia00" + selection, true);
                                    players[0].Set(new Vector3(320, 0, 592));
                                    sound.PlayMusic("Too Quiet");
                                }
                                if (event_handle[89] >= 10 && event_handle[89] < 20)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Daku00" + selection, true);
                                    players[0].Set(new Vector3(320, 0, 592));
                                    sound.PlayMusic("Snowy Bliss");
                                }
                                if (event_handle[89] >= 20 && event_handle[89] < 30)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Luxon00" + selection, true);
                                    players[0].Set(new Vector3(320, 0, 592));
                                    sound.PlayMusic("Viva Revolution");
                                }
                                if (event_handle[89] >= 30 && event_handle[89] < 40)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Rukas00" + selection, true);
                                    players[0].Set(new Vector3(320, 0, 592));
                                    sound.PlayMusic("Dangerous Walk");
                                }
                                if (event_handle[89] >= 40 && event_handle[89] < 50)
                                {
                                    Random random = new Random();
                                    int selection = random.Next(1, 4);
                                    LoadMap("EndlessAbyss_Krux00" + selection, true);
                                    players[0].Set(new Vector3(320, 0, 592));
                                    sound.PlayMusic("The Void");
                                }
                            }
                            else
                            {
                                event_handle[92] = 0;
                                event_handle[89] = 50;
                                LoadMap("EndlessAbyss_SafeRoom", false);
                                players[0].Set(new Vector3(160, 0, 272));
                                players[0].camera_angle = 0;
                                scene = new Scene("Massive Dark Energy");
                                sound.PlayMusic("Falling Into Darkness");
                            }
                        }
                        if (scene.handle == "Warp OutsideEndlessAbyss")
                        {
                            LoadMap("EndlessAbyss_LandingSite", false);
                            // Leaving through this warp updates the deepest-floor record in
                            // event_handle[91] the same way the menu Escape exit does. Unlike that
                            // exit, it leaves event_handle[92] as it is.
                            if (event_handle[91] < event_handle[89] - 1) event_handle[91] = event_handle[89] - 1;
                            sound.PlayMusic("Dusty Walls");
                            current_state = GameState.Explore;
                            players[0].Set(new Vector3(160, 0, 160));
                        }
                        if (scene.handle == "Warp EndlessAbyss_Container_South")
                        {
                            LoadMap("EndlessAbyss_Container", false);
                            players[0].Set(new Vector3(160, 0, 272));
                            scene = new Scene("Secret Boss");
                            // Once event_handle[95] is 1, set when "Secret Boss" ends, npcs[0]
                            // stays hidden on later visits. The scene is still queued.
                            if (event_handle[95] == 1)
                            {
                                map.npcs[0].is_hidden = true;
                            }
                        }
                        if (scene.handle == "Warp EndlessAbyss_SafeRoom_North")
                        {
                            LoadMap("EndlessAbyss_SafeRoom", false);
                            players[0].Set(new Vector3(160, 0, 48));
                        }

                        //Game Specific
                        if (scene.handle == "I Am So Sorry") //LoadMountainForest_Cabin
                        {
                            // After the lake battle ("Whats That Noise" queues this scene), the
                            // player wakes in the cabin with the rest track.
                            sound.PlayMusic("Restful");
                            LoadMap("MountainForest_Cabin", false);
                            players[0].Set(new Vector3(64, 0, 224));
                        }
                        if (scene.handle == "A Curious Avian") //Teleport to MountainForest_Cabin from AvianVillage
                        {
                            // This reverses the hiding done by the Inn001 handler below. The lead
                            // player is shown and placed again under a 500 ms black transition,
                            // and "Wedding Gift" is queued.
                            current_state = GameState.Transition;
                            transition = new Transition(500, Color.Black, "Ruffling");
                            players[0].is_hidden = false;
                            players[0].camera_angle = 1.6f;
                            players[0].Set(new Vector3(128, 0, 96));
                            scene = new Scene("Wedding Gift");
                        }
                        if (scene.handle == "Wedding Gift" && scene.end) //Teleport to MountainForest_Morningroad from MountainForest_Cabin
                        {
                            // When "Wedding Gift" ends, the party moves onto the morning road with
                            // encounters on, facing angle 0.
                            sound.PlayMusic("Get Moving");
                            LoadMap("MountainForest_MorningRoad", true);
                            players[0].camera_angle = 0;
                            players[0].Set(new Vector3(320, 0, 32));
                        }
                        if (scene.handle == "Ready For The Surprise") //Appear angel
                        {
                            players[0].camera_angle = 0;
                            sound.PlayMusic("Get Moving");
                            // The added NPC appears at (480, 0, 544), and "Sudden Choice" is
                            // queued. Its end handler starts a non-escapable battle.
                            map.npcs.Add(new Npc("Priar001", device, new Vector3(480, 0, 544), new Vector3(16, 24, 16)));
                            LoadNpc();
                            scene = new Scene("Sudden Choice");
                        }
                        if (scene.handle == "We Found Money" && scene.end) //Find Money
                        {
                            // 150 gold is added only after the scene has ended. The follow-up
                            // scene then starts.
                            menu.gold += 150;
                            scene = new Scene("I Have Plans");
                        }
                        if (scene.handle == "We Found Ginseng" && scene.end) //Find Item
                        {
                            item_handler.Add("Ginseng Leaf", 2, items);
                            scene = new Scene("I Have Plans");
                        }
                        // npcs[1] moves to its next event group only after both parent scenes have
                        // played, because each of them adds 1 to event_handle[8]. Example: after
                        // one of them, 8 is 1 and nothing changes; after both, it is 2.
                        if (scene.handle == "Come See Me Later" && event_handle[8] >= 2)
                        {
                            // This increment repeats each time "Come See Me Later" ends while
                            // event_handle[8] is 2 or more.
                            map.npcs[1].event_group++;
                        }
                        if (scene.handle == "A Fathers Wishes")
                        { 
                            map.npcs[2].event_group++; 
                            event_handle[8] += 1; 
                        }
                        if (scene.handle == "A Mothers Wishes")
                        { 
                            map.npcs[3].event_group++; 
                            event_handle[8] += 1; 
                        }
                        if (scene.handle == "Wanna Battle")
                            map.npcs[4].event_group++;
                        if (scene.handle == "Thanks For My Doll")
                        { 
                            // Returning the doll gives 100 gold and advances the same NPC that "A
                            // Strange Doll" advanced. That earlier scene sets event_handle[9] to
                            // 1.
                            map.npcs[5].event_group++;
                            menu.gold += 100;
                        }
                        if (scene.handle == "A Strange Doll")
                        { 
                            map.npcs[5].event_group++;
                            event_handle[9] = 1; 
                        }
                        if (scene.handle == "Maiden Voyage")
                        {
                            // The mini-game starts from explore mode. The state, game kind, a new
                            // StarShip game and its scene are all set before LoadMiniGame runs.
                            current_state = GameState.MiniGame;
                            currentGame = CurrentGame.StarShip;
                            miniGameStarShip = new MiniGameStarShip(device, 1, 0);
                            scene = new Scene("Blasting Through");
                            LoadMiniGame();
                        }
                        if (scene.handle == "That")
                        {
                            // A one-millisecond transition covers the cockpit map load, the NPC
                            // addition and the queuing of "Maiden Voyage".
                            transition = new Transition(1, Color.Black, "");
                            current_state = GameState.Transition;
                            LoadMap("PriarShip_Cockpit", false);
                            players[0].Set(new Vector3(64, 0, 64));
                            map.npcs.Add(new Npc("Angel001", device, new Vector3(64, 0, 96), Vector3.Zero));
                            LoadNpc();
                            players[0].camera_angle = 0;
                            scene = new Scene("Maiden Voyage");
                            sound.PlayMusic("Get Moving");
                        }
                        if (scene.handle == "On The Run")
                        {
                            players[0].camera_angle = 1.6f;
                            scene = new Scene("That");
                        }
                        if (scene.handle == "Were Eloping")
                        {
                            // This cutscene chain runs upward through the file. "Were Eloping"
                            // sets "On The Run", which sets "That", which sets "Maiden Voyage".
                            // Each new handle is tested above the line that assigns it, so every
                            // step waits until the next scene ends.
                            sound.PlayMusic("Too Quiet");
                            LoadMap("EscapeTrail", false);
                            players[0].Set(new Vector3(608, 0, 160));
                            scene = new Scene("On The Run");
                        }
                        if (scene.handle == "Smooth Sailing")
                        {
                            event_handle[14] = 1;
                            transition = new Transition(2000, Color.Black, "");
                            current_state = GameState.Transition;
                            LoadMap("Daku_StarPort3", false);
                            sound.PlayMusic("Snowy Bliss");
                            players[0].Set(new Vector3(160, 0, 320));
                            // event_handle[10] set to 1 here is read by the "Warp
                            // Daku_CityStreets" handler below. That handler clears it and starts
                            // "Hold On There" once.
                            event_handle[10] = 1;
                            // LoadCredits is passed the title text, "BlackScreen", a track and
                            // 1.5f, the same argument pattern as every other credits call here.
                            LoadCredits("The Rukan Rebellion", "BlackScreen", "Den Of Thieves", 1.5f);
                        }
                        if (scene.handle == "An Old Friend")
                        {
                            sound.PlayMusic("Snowy Bliss");
                            LoadMap("Daku_CityStreets", false);
                            players[0].Set(new Vector3(128, 0, 48));
                        }
                        if (scene.handle == "Hold On There") //Add Rinch
                        {
                            map.npcs.Add(new Npc("Rinch001", device, new Vector3(208, 0, 456), Vector3.Zero));
                            LoadNpc();
                            // "An Old Friend" is tested above this line, so its city-streets move
                            // waits until this new scene ends.
                            scene = new Scene("An Old Friend");
                        }
                        if (scene.handle == "Warp Daku_CityStreets")
                        {
                            if (event_handle[10] == 1)
                            {
                                event_handle[10] = 0;
                                scene = new Scene("Hold On There");
                            }
                        }
                        if (scene.handle == "Heres The Update")
                        {
                            event_handle[14] = 1;
                            // A new party member is added with two techs. LoadPlayer, LoadTechs
                            // and LoadMagicks run for the larger lists.
                            players.Add(new Player("Rinch Valfor", device, players));
                            LoadPlayer();
                            techs.Add(new Tech("Staff Swat", device));
                            techs.Add(new Tech("Kindle Light", device));
                            LoadTechs();
                            LoadMagicks();

                            foreach (Equip e in equips)
                            {
                                // The gear goes to list index 2, so the party must hold at least
                                // three members at this point.
                                if (e.name == "Foil Staff")
                                    players[2].weapon = new Equip(e.name);
                                if (e.name == "Ministry Robes")
                                    players[2].armor = new Equip(e.name);
                            }
                            map.npcs[3].event_group = 1;
                            event_handle[14] = 0;
                        }
                        if (scene.handle == "I Run A Clinic")
                        {
                            map.npcs[3].event_group = 2;
                        }
                        if (scene.handle == "Ask The Miners" && scene.end)
                        {
                            event_handle[18] = 1;
                        }
                        if (scene.handle == "Hes Too Strong")
                        {
                            current_state = GameState.Transition;
                            transition = new Transition(2000, Color.Red, "Rest");
                            // Every structure on the map is hidden under a 2-second red
                            // transition. "A Smart One" is queued.
                            foreach (Structure s in map.structures)
                                s.isHidden = true;
                            sound.PlayMusic("Glass Mirror");
                            scene = new Scene("A Smart One");
                        }
                        if (scene.handle == "A Smart One" && scene.end)
                        {
                            current_state = GameState.Transition;
                            transition = new Transition(1000, Color.Black, "Rest");
                            // When "A Smart One" ends, npcs[1] is hidden and event_handle[23] is
                            // set, so the mine-entrance warp takes its cliff-cutscene branch next
                            // time.
                            map.npcs[1].is_hidden = true;
                            event_handle[23] = 1;
                            scene = new Scene("We Need to Leave");
                        }
                        if (scene.handle == "Interesting Prey" && scene.end)
                        {
                            // The cliff cutscene ends here. The entrance map is reloaded, the
                            // player is shown and faces angle 0, and three NPC groups advance by
                            // one.
                            LoadMap("Wilderness_MineEntrance", false);
                            players[0].is_hidden = false;
                            players[0].Set(new Vector3(160, 0, 176));
                            players[0].camera_angle = 0;
                            map.npcs[2].event_group++;
                            map.npcs[3].event_group++;
                            map.npcs[4].event_group++;
                            sound.PlayMusic("Snowy Bliss");
                        }
                        if (scene.handle == "Enter Sarah" && scene.end)
                        {
                            current_state = GameState.Transition;
                            transition = new Transition(500, Color.White, "Explosion");
                            scene = new Scene("Only Offer");
                            sound.PlayMusic("Space Battle");
                        }
                        if (scene.handle == "Only Offer" && scene.end)
                        {
                            // When "Only Offer" ends, the party moves into the ship cockpit at
                            // angle -1.5, and "Get A Feel" is queued.
                            LoadMap("Falcon-1_Cockpit", false);
                            players[0].Set(new Vector3(80, 0, 80));
                            players[0].camera_angle = -1.5f;
                            sound.PlayMusic("Rockin Space");
                            scene = new Scene("Get A Feel");
                        }
                        if (scene.handle == "Daku Escape" && scene.end)
                        {
                            // The new member copies the lead's current_experience. Its gear goes
                            // to list index 3, so the party must hold at least four members here.
                            players.Add(new Player("Sarah Triston", device, players));
                            players[players.Count - 1].current_experience = players[0].current_experience;
                            LoadPlayer();
                            current_state = GameState.MiniGame;
                            currentGame = CurrentGame.StarShip;
                            miniGameStarShip = new MiniGameStarShip(device, 1, 1);
                            scene = new Scene("Blasting Through 2");

                            foreach (Equip e in equips)
                            {
                                if (e.name == "Foil Whip")
                                    players[3].weapon = new Equip(e.name);
                                if (e.name == "Polyester Tunic")
                                    players[3].armor = new Equip(e.name);
                            }
                            // LoadMiniGame runs last, after the party, equipment and the new
                            // StarShip game (with its final argument 1) are set.
                            LoadMiniGame();
                        }
                        if (scene.handle == "New Destination")
                        {
                            current_state = GameState.Transition;
                            transition = new Transition(2000, Color.Black, "Rest");
                            scene = new Scene("Tread Carefully");
                            // A 2-second transition and the aftermath credits start together.
                            // "Tread Carefully" is queued, and its end sets event_handle[28] to 1.
                            LoadCredits("Rukan Rebellion Aftermath", "BlackScreen", "Get Moving", 1.5f);
                        }
                        if (scene.handle == "Tread Carefully" && scene.end)
                            event_handle[28] = 1;
                        if (scene.handle == "Right On Top Of It" && scene.end)
                            event_handle[34] = 1;
                        if (scene.handle == "Unexpected Arrival" && scene.end)
                        {
                            event_handle[35] = 1;
                            //Add Tipaz
                            map.npcs.Add(new Npc("Tipaz", device, new Vector3(560, 0, 160), Vector3.Zero));
                            LoadNpc();
                            // The NPC is added at the end of the list. The "Enter Tipaz" handler
                            // below hides map.npcs[Count - 1] when that scene ends, so it hides
                            // this NPC as long as no other NPC was added after it.
                            scene = new Scene("Enter Tipaz");
                        }
                        if (scene.handle == "Enter Tipaz" && scene.end)
                        {
                            transition = new Transition(1000, Color.Black, null);
                            current_state = GameState.Transition;
                            map.npcs[map.npcs.Count - 1].is_hidden = true;
                        }
                        if (scene.handle == "Gatherer Intro")
                            map.npcs[1].event_group = 1;
                        if (scene.handle == "Lets Sign Up")
                            map.npcs[2].event_group = 1;
                        if (scene.handle == "Smither Intro")
                            map.npcs[3].event_group = 1;
                        if (scene.handle == "Interrupted Meeting" && scene.end)
                        {
                            // event_handle[37] set here is used up by the next Inn003 stay
                            // ("Hearing Things"), which arms flag 38.
                            event_handle[36] = 1;
                            event_handle[37] = 1;
                            // The scene is replaced before the NPC is added. The "They Are Not
                            // Worthy" handler hides the last NPC in the list.
                            scene = new Scene("They Are Not Worthy");
                            //Add Tipaz
                            map.npcs.Add(new Npc("Tipaz", device, new Vector3(160, 0, 288), Vector3.Zero));
                            LoadNpc();
                        }
                        if (scene.handle == "They Are Not Worthy" && scene.end)
                        {
                            map.npcs[map.npcs.Count - 1].is_hidden = true;
                            scene = new Scene("We Need More Time");
                        }
                        if (scene.handle == "Angels Despair")
                        {
                            // The NPC added last gets event group 1. Flag 38 is cleared and flag
                            // 39 is set, so the next Inn003 stay plays "Brand New Day".
                            map.npcs[map.npcs.Count - 1].event_group = 1;
                            event_handle[38] = 0;
                            event_handle[39] = 1;
                        }
                        if (scene.handle == "Have You Decided" && scene.end)
                        {
                            // Flags 25, 26 and 27 go to 1, so "Talk To Sarah", "Talk To Rinch" and
                            // "Talk To Angel" choose their second replies. Flag 41 goes to 1 for
                            // the ship interior, and two world-map locations are added.
                            LoadCredits("Unending Darkness", "BlackScreen", "", 1.5f);
                            scene = new Scene("Our Mission");
                            event_handle[41] = 1;
                            event_handle[25] = 1;
                            event_handle[26] = 1;
                            event_handle[27] = 1;
                            locations.Add(new Location("Luxon-3"));
                            locations.Add(new Location("Kragin-2"));
                        }
                        if (scene.handle == "World Map Selection")
                            LoadWorldMap("Galaxy");
                        if (scene.handle == "No Gloopa Entry")
                        {
                            // This sets this refusal's own flag. If the other refusal flag is
                            // already set, the scene becomes "We Should Investigate" and npcs[3]
                            // moves to group 2. The repeated "No Gloopa Entry" check below then no
                            // longer matches, so group 2 stays; otherwise that check sets group 1
                            // again.
                            event_handle[42] = 1;
                            map.npcs[3].event_group = 1;
                            if (event_handle[43] == 1)
                            {
                                scene = new Scene("We Should Investigate");
                                map.npcs[3].event_group = 2;
                            }
                        }
                        if (scene.handle == "Sorry No Entry")
                        {
                            // This mirrors the branch above. When both flags are set, npcs[3] (not
                            // npcs[4]) goes to group 2, and the later "Sorry No Entry" check no
                            // longer matches after the scene change.
                            event_handle[43] = 1;
                            map.npcs[4].event_group = 1;
                            if (event_handle[42] == 1)
                            {
                                scene = new Scene("We Should Investigate");
                                map.npcs[3].event_group = 2;
                            }
                        }
                        if (scene.handle == "Arrived On Kragin")
                            event_handle[51] = 1;
                        if (scene.handle == "No Gloopa Entry")
                            map.npcs[3].event_group = 1;
                        if (scene.handle == "Sorry No Entry")
                            map.npcs[4].event_group = 1;
                        if (scene.handle == "We Should Investigate" && scene.end)
                        {
                            // When "We Should Investigate" ends, event_handle[53] is set.
                            event_handle[53] = 1;
                        }
                        if (scene.handle == "I Am Hopeful")
                        {
                            // Finished quests are counted among the four named ones. Exactly four
                            // opens the proving ground through event_handle[55] and moves npcs[0]
                            // to group 1. Example: three done leaves everything unchanged.
                            int questsDone = 0;
                            foreach (Quest q in quests)
                            {
                                if(q.name == "Arrow Hunt" || q.name == "Fang Need" || q.name == "Herb Donate" || q.name == "Ginseng Donate")
                                {
                                    if(q.isDone)
                                        questsDone++;
                                }    
                            }
                            if(questsDone == 4)
                            {
                                scene = new Scene("You Have Passage");
                                map.npcs[0].event_group = 1;
                                event_handle[55] = 1;
                            }
                        }
                        if (scene.handle == "Lava In Here" && scene.end)
                        {
                            event_handle[59] = 1;
                        }
                        if (scene.handle == "Hes Gone Again" && scene.end)
                        {
                            event_handle[61] = 1;
                        }
                        if (scene.handle == "Urgent News" && scene.end)
                        {
                            // When "Urgent News" ends, an NPC is added at (192, 0, 272) and "I
                            // Know The Item" is queued. That scene's end hides the last NPC in the
                            // list.
                            scene = new Scene("I Know The Item");
                            map.npcs.Add(new Npc("Tipaz", device, new Vector3(192f, 0f, 272f), Vector3.Zero));
                            LoadNpc();
                        }
                        if (scene.handle == "I Know The Item" && scene.end)
                        {
                            scene = new Scene("Have A Break");
                            map.npcs[map.npcs.Count - 1].is_hidden = true;
                        }
                        if (scene.handle == "Vandels Past")
                        {
                            // This is the fourth step of the event_handle[61] chain, and the last
                            // NPC in the list moves to group 1.
                            event_handle[61] = 4;
                            map.npcs[map.npcs.Count - 1].event_group = 1;
                        }
                        if (scene.handle == "Grandson Is Gone" && scene.end)
                        {
                            locations.Add(new Location("Rukas-3"));
                        }
                        if (scene.handle == "Arrived On Rukas")
                            event_handle[63] = 1;
                        if (scene.handle == "Stowing Away" && scene.end)
                        {
                            // The stowaway cutscene ends here. The player is moved into the
                            // village at its north entrance and shown again.
                            LoadMap("CyphanVillage", false);
                            players[0].Set(new Vector3(320, 0, 48));
                            players[0].is_hidden = false;
                        }
                        if (scene.handle == "Unwelcomed Visit" && scene.end)
                        {
                            // event_handle[66] = 1 starts the village chain: "Its Missing" → 2,
                            // "Plan Of Deception" → 3 (party split at the circle), "Sharing
                            // Knowledge" → 4, "Strong Ambitions" → 0.
                            event_handle[65] = 1;
                            event_handle[66] = 1;
                            LoadMap("CyphanVillage", false);
                            players[0].Set(new Vector3(320, 0, 592));
                            scene = new Scene("Nice Going Riel");
                        }
                        if (scene.handle == "Its Missing")
                        {
                            // "Its Missing" is reached from "Talk To Sarah" while event_handle[66]
                            // is 1.
                            event_handle[66] = 2;
                        }
                        if (scene.handle == "Plan Of Deception")
                        {
                            // From 3, the next visit to the circle splits the party, and the
                            // village south warp later rejoins it.
                            event_handle[66] = 3;
                        }
                        if (scene.handle == "Stealthy Interview" && scene.end)
                        {
                            event_handle[67] = 1;
                            map.npcs[1].event_group = 1;
                            map.npcs[2].event_group = 1;
                            map.npcs[3].event_group = 1;
                        }
                        if (scene.handle == "Sharing Knowledge")
                        {
                            // Flag 62 at 1 makes the next village-south return play "A New Lead"
                            // and open the ruins stairway. Flag 66 at 4 keeps the rejoin condition
                            // met.
                            event_handle[62] = 1;
                            event_handle[66] = 4;
                        }
                        if (scene.handle == "Signs Of Activity" && scene.end)
                        {
                            event_handle[68] = 1;
                        }
                        if (scene.handle == "Truth Revealed" && scene.end)
                        {
                            // event_handle[69] stops "Truth Revealed" repeating on re-entry. A
                            // non-escapable battle is loaded, and "Strong Ambitions" is queued.
                            event_handle[69] = 1;
                            LoadBattle(true, map.tex_path, map.bkg_path);
                            scene = new Scene("Strong Ambitions");
                        }
                        if (scene.handle == "Strong Ambitions" && scene.end)
                        {
                            // Flag 66 is reset, flag 70 is set so the second ruins seal can be
                            // lifted, and flag 71 is set to 1 to start its chain. Two NPCs are
                            // hidden under a white transition.
                            event_handle[66] = 0;
                            event_handle[70] = 1;
                            event_handle[71] = 1;
                            transition = new Transition(500, Color.White, "");
                            current_state = GameState.Transition;
                            map.npcs[1].is_hidden = true;
                            map.npcs[2].is_hidden = true;
                            scene = new Scene("We Need To Have A Talk");
                            sound.PlayMusic("Dusty Walls");
                        }
                        if (scene.handle == "So Frustrating")
                        {
                            // The last NPC in the list moves to group 1, and event_handle[71]
                            // reaches 4 for the next Inn003 stay.
                            map.npcs[map.npcs.Count - 1].event_group = 1;
                            event_handle[71] = 4;
                        }
                        if (scene.handle == "See Beyond The Stars")
                        {
                            // Flags 26 and 27 move to 2, so "Talk To Rinch" and "Talk To Angel"
                            // pick their final replies. Flag 41 goes to 1 again for the ship
                            // interior.
                            event_handle[26] = 2;
                            event_handle[27] = 2;
                            event_handle[41] = 1;
                        }
                        if (scene.handle == "Arrived On Krux")
                            event_handle[79] = 1;
                        if (scene.handle == "Fascinating Sight" && scene.end)
                            event_handle[80] = 1;
                        if (scene.handle == "Trouble Ahead" && scene.end)
                            event_handle[81] = 1;
                        if (scene.handle == "They Are Here" && scene.end)
                        {
                            // When "They Are Here" ends, the player leaves the cathedral cutscene
                            // for the stairway, visible again. event_handle[82] makes that warp
                            // skip the cutscene from now on.
                            LoadMap("Sanctuary_Stairway", true);
                            players[0].Set(new Vector3(80, 0, 48));
                            players[0].is_hidden = false;
                            event_handle[82] = 1;
                        }

                        if (scene.handle == "Not So Fast")
                        {
                            // These are two of the three NPCs that the inner-conduit warp hid
                            // while event_handle[83] was 0.
                            map.npcs[2].is_hidden = false;
                            map.npcs[3].is_hidden = false;
                        }
                        if (scene.handle == "Lowered Just Enough")
                        {
                            transition = new Transition(500, Color.White, "");
                            current_state = GameState.Transition;
                            map.npcs[3].is_hidden = true;
                            // The seal structure is index 6 in this map's structure list. It is
                            // hidden under a white transition together with npcs[3].
                            map.structures[6].isHidden = true;
                        }
                        if (scene.handle == "Right This Way" && scene.end)
                            event_handle[85] = 1;
                        if (scene.handle == "I Am A God" && scene.end)
                        {
                            transition = new Transition(1000, Color.White, "");
                            current_state = GameState.Transition;
                            // The falling cathedral loads without random encounters. The battle
                            // setup gives it a fixed three-enemy group.
                            LoadMap("Sanctuary_FallingCathedral", false);
                            scene = new Scene("Final Battle");
                        }
                        if (scene.handle == "A Dying God")
                        {
                            // Credits start and "Kill Me" is queued in the same step. Its end
                            // hides npcs[0] under a 5-second transition.
                            LoadCredits("The First Universe", "BlackScreen", "", 1.5f);
                            scene = new Scene("Kill Me");
                        }
                        if (scene.handle == "Kill Me" && scene.end)
                        {
                            transition = new Transition(5000, Color.Black, "");
                            current_state = GameState.Transition;
                            map.npcs[0].is_hidden = true;
                            scene = new Scene("Farewell My Friends");
                        }
                        if (scene.handle == "Farewell My Friends" && scene.end)
                        {
                            transition = new Transition(1000, Color.Black, "");
                            current_state = GameState.Transition;
                            // event_handle[87] = 1 closes the ship-interior warp and reroutes the
                            // ancient city entrance to the plaza and "Hes Back".
                            event_handle[87] = 1;
                            LoadMap("Luxon_LandingSite", false);
                            sound.PlayMusic("The Void");
                            players[0].Set(new Vector3(160, 0, 208));
                            scene = new Scene("Nearing Reunion");
                        }
                        if (scene.handle == "Hes Back" && scene.end)
                        {
                            LoadMap("RielsHouse", false);
                            players[0].Set(new Vector3(160, 0, 432));
                            players[0].camera_angle = 0;
                            sound.PlayMusic("Restful");
                            // The end credits are loaded, and "A Simple Life" is queued. Its end
                            // moves the game to the Finish state.
                            LoadCredits("EndCredits", "BlackScreen", "Love In The Air", 1.5f);
                            scene = new Scene("A Simple Life");
                        }
                        if (scene.handle == "A Simple Life" && scene.end)
                        {
                            // The Finish state waits for Escape or Back, then restarts from the
                            // start screen.
                            current_state = GameState.Finish;
                        }
                        if (scene.handle == "Secret Dungeon" && scene.end)
                        {
                            event_handle[88] = 1;
                        }
                        if (scene.handle == "Massive Dark Energy" && scene.end)
                        {
                            event_handle[94] = 1;
                        }

                        //CHEST & PRIZE
                        if (scene.handle == "Chest MountainForest001")
                        {
                            // Each chest adds its items and sets its own event_handle entry to 1.
                            // That is the same array the save-slot load fills from the events
                            // file.
                            item_handler.Add("Herbal Leaf", 2, items);
                            event_handle[1] = 1;
                        }
                        if (scene.handle == "Chest MountainForest002")
                        {
                            item_handler.Add("Ginseng Leaf", 2, items);
                            event_handle[2] = 1;
                        }
                        if (scene.handle == "Chest MountainForest003")
                        {
                            item_handler.Add("Elixir", 1, items);
                            event_handle[3] = 1;
                        }
                        if (scene.handle == "Chest MountainForest004")
                        {
                            item_handler.Add("Herbal Leaf", 2, items);
                            event_handle[4] = 1;
                        }
                        if (scene.handle == "Chest MountainForest005")
                        {
                            item_handler.Add("Ginseng Leaf", 2, items);
                            event_handle[5] = 1;
                        }
                        if (scene.handle == "Chest MountainForest006")
                        {
                            item_handler.Add("Herbal Root", 1, items);
                            event_handle[6] = 1;
                        }
                        if (scene.handle == "Chest AvianVillage001")
                        {
                            // Equipment chests go through equipment_handler with the list as the
                            // first argument; item_handler.Add takes the list last.
                            equipment_handler.Add(equips, "Light Blade", 1);
                            event_handle[7] = 1;
                        }
                        if (scene.handle == "Chest Daku001")
                        {
                            event_handle[10] = 1;
                            item_handler.Add("Ginseng Leaf", 1, items);
                        }
                        if (scene.handle == "Chest Daku002")
                        {
                            event_handle[11] = 1;
                            item_handler.Add("Antidote", 3, items);
                        }
                        if (scene.handle == "Chest Daku003")
                        {
                            event_handle[12] = 1;
                            item_handler.Add("Herbal Leaf", 1, items);
                        }
                        if (scene.handle == "Chest Daku004")
                        {
                            event_handle[13] = 1;
                            item_handler.Add("Warm Gel", 2, items);
                        }
                        if (scene.handle == "Chest Wilderness001")
                        {
                            event_handle[15] = 1;
                            item_handler.Add("Herbal Root", 2, items);
                        }
                        if (scene.handle == "Chest Wilderness002")
                        {
                            event_handle[16] = 1;
                            item_handler.Add("Anti-Venom", 2, items);
                        }
                        if (scene.handle == "Chest Wilderness003")
                        {
                            event_handle[17] = 1;
                            item_handler.Add("Warm Gel", 1, items);
                        }
                        if (scene.handle == "Chest Mines001")
                        {
                            event_handle[19] = 1;
                            equipment_handler.Add(equips, "Stone Blade", 1);
                        }
                        if (scene.handle == "Chest Mines002")
                        {
                            event_handle[20] = 1;
                            item_handler.Add("Anti-Venom", 3, items);
                        }
                        if (scene.handle == "Chest Luxon001")
                        {
                            event_handle[29] = 1;
                            item_handler.Add("Herbal Root", 2, items);
                        }
                        if (scene.handle == "Chest Luxon002")
                        {
                            event_handle[30] = 1;
                            item_handler.Add("Small Explosive", 3, items);
                        }
                        if (scene.handle == "Chest Luxon003")
                        {
                            event_handle[31] = 1;
                            item_handler.Add("Elixir", 2, items);
                        }
                        if (scene.handle == "Chest Luxon004")
                        {
                            event_handle[32] = 1;
                            item_handler.Add("Antidote", 4, items);
                        }
                        if (scene.handle == "Chest Luxon005")
                        {
                            event_handle[33] = 1;
                            equipment_handler.Add(equips, "Thin Scythe", 1);
                        }
                        if (scene.handle == "Chest Kragin001")
                        {
                            event_handle[44] = 1;
                            item_handler.Add("Herbal Root", 2, items);
                        }
                        if (scene.handle == "Chest Kragin002")
                        {
                            event_handle[45] = 1;
                            item_handler.Add("Ginseng Root", 3, items);
                        }
                        if (scene.handle == "Chest Kragin003")
                        {
                            event_handle[46] = 1;
                            item_handler.Add("Antidote", 4, items);
                        }
                        if (scene.handle == "Chest Kragin004")
                        {
                            event_handle[47] = 1;
                            item_handler.Add("Herbal Leaf", 4, items);
                        }
                        if (scene.handle == "Chest Kragin005")
                        {
                            event_handle[48] = 1;
                            item_handler.Add("Ginseng Leaf", 3, items);
                        }
                        if (scene.handle == "Chest GloopaVillage001")
                        {
                            event_handle[49] = 1;
                            item_handler.Add("Herbal Extract", 1, items);
                        }
                        if (scene.handle == "Chest GloopaVillage002")
                        {
                            event_handle[50] = 1;
                            item_handler.Add("Ginseng Extract", 1, items);
                        }
                        if (scene.handle == "Chest ProvingGround001")
                        {
                            event_handle[56] = 1;
                            item_handler.Add("Ginseng Extract", 1, items);
                        }
                        if (scene.handle == "Chest ProvingGround002")
                        {
                            event_handle[57] = 1;
                            item_handler.Add("Herbal Extract", 2, items);
                        }
                        if (scene.handle == "Chest ProvingGround003")
                        {
                            event_handle[58] = 1;
                            item_handler.Add("Antidote", 5, items);
                        }
                        if (scene.handle == "Chest Rukas001")
                        {
                            event_handle[72] = 1;
                            equipment_handler.Add(equips, "Hard Staff", 1);
                        }
                        if (scene.handle == "Chest Rukas002")
                        {
                            event_handle[73] = 1;
                            item_handler.Add("Herbal Root", 3, items);
                        }
                        if (scene.handle == "Chest Ruins001")
                        {
                            event_handle[74] = 1;
                            equipment_handler.Add(equips, "Hard Scythe", 1);
                        }
                        if (scene.handle == "Chest Ruins002")
                        {
                            event_handle[75] = 1;
                            item_handler.Add("Herbal Extract", 2, items);
                        }
                        if (scene.handle == "Chest Ruins003")
                        {
                            event_handle[76] = 1;
                            item_handler.Add("Ginseng Extract", 2, items);
                        }
                        if (scene.handle == "Chest Ruins004")
                        {
                            event_handle[77] = 1;
                            item_handler.Add("Ginseng Root", 4, items);
                        }
                        if (scene.handle == "Chest Ruins005")
                        {
                            event_handle[78] = 1;
                            equipment_handler.Add(equips, "Hard Coat", 1);
                        }
                        if (scene.handle == "Chest EndlessAbyss001" || scene.handle == "Chest EndlessAbyss002")
                        {
                            // Abyss chests are NPCs named after the scene handle. The matching NPC
                            // is hidden, so that chest cannot be opened again in this room.
                            foreach (Npc n in map.npcs)
                            {
                                if (n.name == scene.handle)
                                    n.is_hidden = true;
                            }

                            Random random = new Random();
                            // Random.Next(8) gives 0–7. The scene name uses selection + 1, and the
                            // same selection picks the prize. Example: 3 gives "Prize
                            // EndlessAbyss4" and a Dark Gem; 0 gives Prize EndlessAbyss1 and a
                            // Thorn Gem.
                            int selection = random.Next(8);
                            scene = new Scene("Prize EndlessAbyss" + (selection + 1));

                            if (selection == 0) item_handler.Add("Thorn Gem", 1, items);
                            if (selection == 1) item_handler.Add("Light Gem", 1, items);
                            if (selection == 2) item_handler.Add("Thunder Gem", 1, items);
                            if (selection == 3) item_handler.Add("Dark Gem", 1, items);
                            if (selection == 4) item_handler.Add("Gold Ore", 1, items);
                            if (selection == 5) item_handler.Add("Photon Crystal", 1, items);
                            if (selection == 6) item_handler.Add("Grav Crystal", 1, items);
                            if (selection == 7) item_handler.Add("Diamond Crystal", 1, items);
                        }

                        //BATTLE
                        if (scene.handle == "Whats That Noise" && scene.end)
                        {
                            // Story battles call LoadBattle with true; the random encounter check
                            // calls it with false. A true battle fights the map's fixed group in
                            // the battle setup below.
                            LoadBattle(true, map.tex_path, map.bkg_path);
                            scene = new Scene("I Am So Sorry");
                        }
                        if (scene.handle == "Lets Battle")
                        {
                            // "Lets Battle" starts a battle with false, like a random encounter,
                            // and queues the thank-you scene.
                            LoadBattle(false, map.tex_path, map.bkg_path);
                            scene = new Scene("Thanks For The Battle");
                        }
                        if (scene.handle == "Sudden Choice" && scene.end) //Battle Deserters
                        {
                            LoadBattle(true, map.tex_path, map.bkg_path);
                            // npcs[9] is hidden in the same step, so this map's list must hold at
                            // least ten NPCs.
                            map.npcs[9].is_hidden = true;
                            scene = new Scene("Were Eloping");
                        }
                        if (scene.handle == "Unfortunate Encounter" && scene.end)
                        {
                            event_handle[22] = 1;
                            // event_handle[22] is set before the battle, so the crystal chamber
                            // cutscene does not repeat.
                            LoadBattle(true, map.tex_path, map.bkg_path);
                            scene = new Scene("Hes Too Strong");
                        }
                        if (scene.handle == "My New Pet" && scene.end)
                        {
                            event_handle[60] = 1;
                            LoadBattle(true, map.tex_path, map.bkg_path);
                            scene = new Scene("Hes Gone Again");
                            map.npcs[1].is_hidden = true;
                        }
                        if (scene.handle == "Proof Of Strength" && scene.end)
                        {
                            LoadBattle(true, map.tex_path, map.bkg_path);
                            // The three NPCs' groups are changed together, and "Sharing Knowledge"
                            // is queued.
                            map.npcs[1].event_group = 2;
                            map.npcs[2].event_group = 0; map.npcs[3].event_group = 0;
                            scene = new Scene("Sharing Knowledge");
                        }
                        if (scene.handle == "Grand Confrontation" && scene.end)
                        {
                            // event_handle[86] stops the cathedral mini-game from starting again.
                            event_handle[86] = 1;
                            sound.PlayMusic("Impending Doom");
                            LoadBattle(true, map.tex_path, map.bkg_path);
                            scene = new Scene("I Am A God");
                        }
                        if (scene.handle == "Final Battle" && scene.end)
                        {
                            // The final battle and the secret boss use the LoadBattle overload
                            // with a leading 1.
                            LoadBattle(1, true, map.tex_path, map.bkg_path);
                            scene = new Scene("A Dying God");
                            // A new NPC is added at (192, 0, 592) for the ending, and "A Dying
                            // God" is queued.
                            map.npcs.Add(new Npc("Barte004", device, new Vector3(192, 0, 592), new Vector3(16, 16, 16)));
                            LoadNpc();
                        }
                        if (scene.handle == "Secret Boss" && scene.end)
                        {
                            map.npcs[0].is_hidden = true;
                            LoadBattle(1, true, map.tex_path, map.bkg_path);
                            scene = new Scene("The Destroyer Destroyed");
                            // event_handle[95] set here keeps the container's boss NPC hidden on
                            // later visits.
                            event_handle[95] = 1;
                        }

                        //INN
                        if (scene.handle == "Inn001")
                        {
                            // Inn stays restore every member in players to full hp and mp, clear
                            // bad_status and mark all status effects unused, under a 2-second
                            // black transition. Members in players_holding are left unchanged.
                            sound.PlayMusic("Love In The Air");
                            current_state = GameState.Transition;
                            transition = new Transition(2000, Color.Black, "Rest");
                            foreach(Player p in players)
                            {
                                p.hp = p.max_hp;
                                p.mp = p.max_mp;
                                p.bad_status = null;
                                foreach(StatusEffect s in p.statuses)
                                {
                                    s.isInUse = false;
                                }
                            }
                            // Inn001 also adds a party member with a magick and a tech, hides the
                            // lead player and queues "A Curious Avian". That handler, above, shows
                            // the player again.
                            players.Add(new Player("Angel", device, players));
                            LoadPlayer();
                            magicks.Add(new Magick("Healing Breeze", device));
                            LoadMagicks();
                            techs.Add(new Tech("Armor Boost", device));
                            LoadTechs();
                            players[0].is_hidden = true;
                            players[0].Set(new Vector3(192, 0, 384));
                            players[0].camera_angle = 0.9f;
                            map.npcs[2].is_hidden = false;
                            foreach (Equip e in equips)
                            {
                                // The new member's gear goes to list index 1, so the party must
                                // hold at least two members here.
                                if (e.name == "Foil Scythe")
                                    players[1].weapon = new Equip(e.name);
                                if (e.name == "Cotton Dress")
                                    players[1].armor = new Equip(e.name);
                            }
                            scene = new Scene("A Curious Avian");
                        }
                        if (scene.handle == "Inn002")
                        {
                            current_state = GameState.Transition;
                            transition = new Transition(2000, Color.Black, "Rest");
                            foreach (Player p in players)
                            {
                                p.hp = p.max_hp;
                                p.mp = p.max_mp;
                                p.bad_status = null;
                                foreach (StatusEffect s in p.statuses)
                                {
                                    s.isInUse = false;
                                }
                            }
                        }
                        if (scene.handle == "Inn003")
                        {
                            current_state = GameState.Transition;
                            transition = new Transition(2000, Color.Black, "Rest");
                            foreach (Player p in players)
                            {
                                p.hp = p.max_hp;
                                p.mp = p.max_mp;
                                p.bad_status = null;
                                foreach (StatusEffect s in p.statuses)
                                {
                                    s.isInUse = false;
                                }
                            }
                            // Inn003 advances whichever story chain is waiting on a rest: 37 → 38
                            // ("Hearing Things"), 39 → 40 ("Brand New Day"), 61 from 2 → 3 and 4 →
                            // 5, and 71 from 2 → 3 and 4 → 5. Each moves the player to the plaza
                            // at (400, 0, 176). If several match, the last scene wins.
                            if (event_handle[37] == 1)
                            {
                                event_handle[37] = 0;
                                LoadMap("AncientCity_Plaza", false);
                                players[0].Set(new Vector3(400, 0, 176));
                                scene = new Scene("Hearing Things");
                                event_handle[38] = 1;
                                sound.PlayMusic("Restful");
                            }
                            if (event_handle[39] == 1)
                            {
                                event_handle[39] = 0;
                                LoadMap("AncientCity_Plaza", false);
                                players[0].Set(new Vector3(400, 0, 176));
                                scene = new Scene("Brand New Day");
                                event_handle[40] = 1;
                            }
                            if (event_handle[61] == 2)
                            {
                                event_handle[61] = 3;
                                LoadMap("AncientCity_Plaza", false);
                                players[0].Set(new Vector3(400, 0, 176));
                                scene = new Scene("Wheres Rinch");
                            }
                            if (event_handle[61] == 4)
                            {
                                event_handle[61] = 5;
                                LoadMap("AncientCity_Plaza", false);
                                players[0].Set(new Vector3(400, 0, 176));
                                scene = new Scene("Somethings Amiss");
                            }
                            if (event_handle[71] == 2)
                            {
                                event_handle[71] = 3;
                                LoadMap("AncientCity_Plaza", false);
                                players[0].Set(new Vector3(400, 0, 176));
                                scene = new Scene("Troubled Woman");
                            }
                            if (event_handle[71] == 4)
                            {
                                event_handle[71] = 5;
                                LoadMap("AncientCity_Plaza", false);
                                players[0].Set(new Vector3(400, 0, 176));
                                scene = new Scene("Last Chance");
                            }
                        }
                        if (scene.handle == "Troubling Times")
                        {
                            current_state = GameState.Transition;
                            transition = new Transition(2000, Color.Black, "Rest");
                            foreach (Player p in players)
                            {
                                p.hp = p.max_hp;
                                p.mp = p.max_mp;
                                p.bad_status = null;
                                foreach (StatusEffect s in p.statuses)
                                {
                                    s.isInUse = false;
                                }
                            }
                        }
                        if (scene.handle == "EndlessAbyssInn")
                        {
                            current_state = GameState.Transition;
                            transition = new Transition(2000, Color.Black, "Rest");
                            foreach (Player p in players)
                            {
                                p.hp = p.max_hp;
                                p.mp = p.max_mp;
                                p.bad_status = null;
                                foreach (StatusEffect s in p.statuses)
                                {
                                    s.isInUse = false;
                                }
                            }
                        }
                        if (scene.handle == "Best Wishes")
                        {
                            current_state = GameState.Transition;
                            transition = new Transition(2000, Color.Black, "Rest");
                            foreach (Player p in players)
                            {
                                p.hp = p.max_hp;
                                p.mp = p.max_mp;
                                p.bad_status = null;
                                foreach (StatusEffect s in p.statuses)
                                {
                                    s.isInUse = false;
                                }
                            }
                        }

                        //SHOP
                        if (scene.handle == "ItemShop001")
                        {
                            // Shop(0, ...) lists items by name, and Shop(1, ...) lists equipment.
                            // The Shop state hands control to shop.Update until Back or B returns
                            // to explore mode.
                            shop = new Shop(0, "Herbal Leaf", "Ginseng Leaf", "Elixir", "Fire Cracker");
                            current_state = GameState.Shop;
                        }
                        if (scene.handle == "WeaponShop001")
                        {
                            shop = new Shop(1, "Light Blade", "Leather Coat", "Corn Scythe", "Avian Dress");
                            current_state = GameState.Shop;
                        }
                        if (scene.handle == "ItemShop002")
                        {
                            shop = new Shop(0, "Herbal Leaf", "Ginseng Leaf", "Elixir", "Antidote");
                            current_state = GameState.Shop;
                        }
                        if (scene.handle == "ItemShop003")
                        {
                            shop = new Shop(0, "Herbal Leaf", "Ginseng Leaf", "Elixir", "Warm Gel", "Anti-Venom");
                            current_state = GameState.Shop;
                        }
                        if (scene.handle == "ItemShop004")
                        {
                            shop = new Shop(0, "Herbal Leaf", "Herbal Root", "Ginseng Leaf", "Ginseng Root", "Elixir", "Warm Gel", "Anti-Venom", "Antidote");
                            current_state = GameState.Shop;
                        }
                        if (scene.handle == "EquipShop002")
                        {
                            shop = new Shop(1, "Stone Blade", "Chain Coat", "Quartz Ring", "Quartz Necklace", "Work Scythe", "White Dress", "White Ring", "White Pendant", "Wooden Staff", "Thick Robes", "Bright Ring");
                            current_state = GameState.Shop;
                        }
                        if (scene.handle == "ItemShop004")
                        {
                            // event_handle[60], set when "My New Pet" ends, chooses between the
                            // shorter list and the longer one, which adds the plus and stim items.
                            if (event_handle[60] == 0)
                            {
                                shop = new Shop(0, "Herbal Leaf", "Herbal Root", "Ginseng Leaf", "Ginseng Root", "Elixir", "Super Elixir", "Warm Gel", "Anti-Venom", "Antidote");
                                current_state = GameState.Shop;
                            }
                            if (event_handle[60] == 1)
                            {
                                shop = new Shop(0, "Herbal Leaf", "Herbal Root", "Ginseng Leaf", "Ginseng Root", "Elixir", "Super Elixir", "Warm Gel", "Anti-Venom", "Antidote", "Antidote+", "Mental Stim", "Mental Stim+", "Phys Stim", "Phys Stim+");
                                current_state = GameState.Shop;
                            }
                        }
                        if (scene.handle == "ItemShop005")
                        {
                            shop = new Shop(0, "Herbal Leaf", "Herbal Root", "Ginseng Leaf", "Ginseng Root", "Elixir", "Super Elixir", "Warm Gel", "Anti-Venom", "Antidote");
                            current_state = GameState.Shop;
                        }
                        if (scene.handle == "ItemShop006")
                        {
                            shop = new Shop(0, "Herbal Leaf", "Herbal Root", "Herbal Extract", "Ginseng Leaf", "Ginseng Root", "Ginseng Extract", "Elixir", "Super Elixir", "Mega Elixir", "Warm Gel", "Anti-Venom", "Antidote", "Antidote+", "Mental Stim", "Mental Stim+", "Phys Stim", "Phys Stim+");
                            current_state = GameState.Shop;
                        }
                        if (scene.handle == "ItemShop007")
                        {
                            shop = new Shop(0, "Herbal Leaf", "Herbal Root", "Herbal Extract", "Ginseng Leaf", "Ginseng Root", "Ginseng Extract", "Elixir", "Super Elixir", "Mega Elixir", "Warm Gel", "Anti-Venom", "Antidote", "Antidote+", "Mental Stim", "Mental Stim+", "Phys Stim", "Phys Stim+", "High Explosive");
                            current_state = GameState.Shop;
                        }
                        if (scene.handle == "EquipShop003")
                        {
                            if (event_handle[60] == 0)
                            {
                                shop = new Shop(1, "Heavy Blade", "Amethyst Ring", "Thin Scythe", "Light Ring", "Heavy Staff", "Ruby Ring", "Heavy Whip", "Tin Ring");
                                current_state = GameState.Shop;
                            }
                            if (event_handle[60] == 1)
                            {
                                shop = new Shop(1, "Heavy Blade", "Amethyst Ring", "Thin Scythe", "Light Ring", "Heavy Staff", "Ruby Ring", "Heavy Whip", "Tin Ring");
                                current_state = GameState.Shop;
                            }
                        }
                        if (scene.handle == "EquipShop004")
                        {
                            if (event_handle[60] == 0)
                            {
                                shop = new Shop(1, "Heavy Coat", "Amethyst Necklace", "Light Dress", "Light Pendant", "Heavy Robes", "Ruby Necklace", "Heavy Tunic", "Tin Necklace");
                                current_state = GameState.Shop;
                            }
                            if (event_handle[60] == 1)
                            {
                                shop = new Shop(1, "Heavy Coat", "Amethyst Necklace", "Light Dress", "Light Pendant", "Heavy Robes", "Ruby Necklace", "Heavy Tunic", "Tin Necklace");
                                current_state = GameState.Shop;
                            }
                        }
                        if (scene.handle == "EquipShop005")
                        {
                            shop = new Shop(1, "Heavy Coat", "Amethyst Necklace", "Light Dress", "Light Pendant", "Heavy Robes", "Ruby Necklace", "Heavy Tunic", "Tin Necklace");
                            current_state = GameState.Shop;
                        }
                        if (scene.handle == "EquipShop006")
                        {
                            shop = new Shop(1, "Hard Blade", "Hard Coat", "Rock Ring", "Rock Necklace", "Hard Scythe", "Hard Dress", "Pearl Ring", "Pearl Pendant", "Hard Staff", "Hard Robes", "Shine Ring", "Shine Necklace", "Hard Whip", "Hard Tunic", "Copper Ring", "Copper Necklace");
                            current_state = GameState.Shop;
                        }
                        if (scene.handle == "EquipShop007")
                        {
                            shop = new Shop(1, "Legend Blade", "Legend Coat", "Onyx Ring", "Onyx Necklace", "Legend Scythe", "Legend Dress", "Aqua Ring", "Aqua Pendant", "Legend Staff", "Legend Robes", "Lumina Ring", "Lumina Necklace", "Legend Whip", "Legend Tunic", "Silver Ring", "Silver Necklace");
                            current_state = GameState.Shop;
                        }
                        if (scene.handle == "Guild Quests")
                        {
                            // Guild quest lists grow with menu.guildRank: 0–5 gives one quest,
                            // 6–10 gives four, and 11 or more gives thirteen. Example: rank 7
                            // gives the four-quest list. A negative rank matches no branch, so the
                            // state stays Explore.
                            if (menu.guildRank >= 0 && menu.guildRank <= 5)
                            {
                                // Quest shops take quests by ref, so the shop gets the game's own
                                // quest list field.
                                shop = new Shop(ref quests, "Scorpion Hunt");
                                current_state = GameState.Shop;
                            }
                            if (menu.guildRank > 5 && menu.guildRank <= 10)
                            {
                                shop = new Shop(ref quests, "Scorpion Hunt", "Snake Hunt", "Junk Hunt", "Puff Hunt");
                                current_state = GameState.Shop;
                            }
                            if (menu.guildRank > 10 && menu.guildRank <= 20)
                            {
                                shop = new Shop(ref quests, "Scorpion Hunt", "Snake Hunt", "Junk Hunt", "Puff Hunt", "Spider Hunt", "Crab Hunt", "Aqua Hunt", "Scorpion Ravage", "Snake Ravage", "Junk Ravage", "Puff Ravage", "Spider Ravage", "Crab Ravage");
                                current_state = GameState.Shop;
                            }
                            if (menu.guildRank > 20)
                            {
                                shop = new Shop(ref quests, "Scorpion Hunt", "Snake Hunt", "Junk Hunt", "Puff Hunt", "Spider Hunt", "Crab Hunt", "Aqua Hunt", "Scorpion Ravage", "Snake Ravage", "Junk Ravage", "Puff Ravage", "Spider Ravage", "Crab Ravage");
                                current_state = GameState.Shop;
                            }
                        }
                        if (scene.handle == "Lets Gather")
                        {
                            // Gathering lists follow the same rank bands: 0–5 gives two, 6–10
                            // gives five, and 11 or more gives ten.
                            if (menu.guildRank >= 0 && menu.guildRank <= 5)
                            {
                                shop = new Shop(ref quests, "2 for 1 Herbs", "Barter Scales");
                                current_state = GameState.Shop;
                            }
                            if (menu.guildRank > 5 && menu.guildRank <= 10)
                            {
                                shop = new Shop(ref quests, "2 for 1 Herbs", "Barter Scales", "4 for 1 Herbs", "Barter Fangs", "Barter Scraps");
                                current_state = GameState.Shop;
                            }
                            if (menu.guildRank > 10 && menu.guildRank <= 20)
                            {
                                shop = new Shop(ref quests, "2 for 1 Herbs", "Barter Scales", "4 for 1 Herbs", "Barter Fangs", "Barter Scraps", "Barter Proc. Metal", "Barter Silk", "Barter Copper", "Barter Aqua", "Barter Needles");
                                current_state = GameState.Shop;
                            }
                            if (menu.guildRank > 20)
                            {
                                shop = new Shop(ref quests, "2 for 1 Herbs", "Barter Scales", "4 for 1 Herbs", "Barter Fangs", "Barter Scraps", "Barter Proc. Metal", "Barter Silk", "Barter Copper", "Barter Aqua", "Barter Needles");
                                current_state = GameState.Shop;
                            }
                        }
                        if (scene.handle == "Lets Smith")
                        {
                            // The smithing list does not depend on guild rank.
                            shop = new Shop(ref quests, "Thorn Bld Whip", "Blinding Staff", "Voltiac Blade", "Shadow Scythe", "Thorn Tunic", "Blinding Robes", "Voltiac Coat", "Shadow Dress", "Gold Ring", "Photon Ring", "Grav Ring", "Diamond Ring", "Gold Necklace", "Photon Necklace", "Grav Necklace", "Diamond Pendant");
                            current_state = GameState.Shop;
                        }
                        if (scene.handle == "Gloopa Quests")
                        {
                            // These are the four quests that "I Am Hopeful" counts to open the
                            // proving ground.
                            shop = new Shop(ref quests, "Arrow Hunt", "Fang Need", "Herb Donate", "Ginseng Donate");
                            current_state = GameState.Shop;
                        }
                        if (scene.handle == "We Are In Need" && scene.end)
                        { event_handle[54] = 1; }

                        if (scene.handle == "Lv1Seal001")
                        {
                            // Breaking the level-one seal hides structures[4] under a 500 ms white
                            // transition and records event_handle[21].
                            map.structures[4].isHidden = true;
                            event_handle[21] = 1;
                            current_state = GameState.Transition;
                            transition = new Transition(500, Color.White, "Rest");
                            scene = new Scene("Broken Seal");
                        }
                        if (scene.handle == "Seal Ruins001")
                        {
                            transition = new Transition(500, Color.White, "");
                            current_state = GameState.Transition;
                            // The first ruins seal hides npcs[4] and structures[0] and queues
                            // "Strange Similarity".
                            map.npcs[4].is_hidden = true;
                            map.structures[0].isHidden = true;
                            scene = new Scene("Strange Similarity");
                        }
                        if (scene.handle == "Seal Ruins002")
                        {
                            // event_handle[70], set when "Strong Ambitions" ends, decides whether
                            // this seal lifts. The "The Red Seal Lifted" end handler then hides
                            // structures[0] and npcs[1].
                            if (event_handle[70] == 0)
                                scene = new Scene("I Cant Break It");
                            if (event_handle[70] == 1)
                                scene = new Scene("The Red Seal Lifted");
                        }
                        if (scene.handle == "Seal Sanctuary001" && event_handle[83] == 1)
                        {
                            // The seal can be lowered only after the conduit switch has set
                            // event_handle[83] to 1.
                            scene = new Scene("Lowered Just Enough");
                        }
                        if (scene.handle == "Switch Conduit001" && event_handle[83] == 0)
                        {
                            // The conduit switch can be thrown only once, as event_handle[83] goes
                            // from 0 to 1. It shows npcs[1] and queues "Not So Fast". From then on
                            // the inner-conduit warp stops hiding its NPCs.
                            transition = new Transition(1000, Color.Black, "");
                            current_state = GameState.Transition;
                            scene = new Scene("Not So Fast");
                            map.npcs[1].is_hidden = false;
                            event_handle[83] = 1;
                        }
                        if (scene.handle == "The Red Seal Lifted" && scene.end)
                        {
                            map.structures[0].isHidden = true;
                            map.npcs[1].is_hidden = true;
                            transition = new Transition(1000, Color.Red, "");
                            current_state = GameState.Transition;
                        }
                        if (scene.handle == "Talk To Sarah")
                        {
                            // The reply depends on flags. Flag 25 is 0 before "Have You Decided"
                            // ends, which leads to "Daku Escape". At 1, flag 66 picks "Its
                            // Missing" (1), "We Have To Find It" (2 or more) or the world map
                            // (anything else).
                            if (event_handle[25] == 0)
                            {
                                scene = new Scene("Daku Escape");
                                map.npcs[1].event_group = 1;
                            }
                            if (event_handle[25] == 1)
                            {
                                if (event_handle[66] == 1)
                                    scene = new Scene("Its Missing");
                                else if (event_handle[66] > 1)
                                    scene = new Scene("We Have To Find It");
                                else
                                    scene = new Scene("World Map Selection");
                            }

                        }
                        if(scene.handle == "Rinch Done" && event_handle[66] == 2)
                        {
                            // Only while event_handle[66] is 2 does this handle start "Plan Of
                            // Deception", which sets 66 to 3.
                            scene = new Scene("Plan Of Deception");
                        }
                        if (scene.handle == "Talk To Rinch")
                        {
                            // Flag 26 moves 0 → 1 ("Have You Decided") → 2 ("See Beyond The
                            // Stars"). npcs[2] gets group 1 whatever the value. The angel handler
                            // below follows the same pattern with flag 27 and npcs[3].
                            if (event_handle[26] == 0)
                                scene = new Scene("I Dont Trust Her");
                            if (event_handle[26] == 1)
                                scene = new Scene("I Dont Like Her");
                            if (event_handle[26] == 2)
                                scene = new Scene("Going Against Fate");
                            map.npcs[2].event_group = 1;
                        }
                        if (scene.handle == "Talk To Angel")
                        {
                            if (event_handle[27] == 0)
                                scene = new Scene("So Vast");
                            if (event_handle[27] == 1)
                                scene = new Scene("Renewed Hope");
                            if (event_handle[27] == 2)
                                scene = new Scene("True Love");
                            map.npcs[3].event_group = 1;
                        }
                        if (scene.handle == "Elevator EndlessAbyss")
                        {
                            // The elevator is built from event_handle[91], the deepest-floor
                            // record, and the game switches to its screen.
                            elevator = new Elevator(event_handle[91], "--The Endless Abyss Holo-Field--", "Room -- ");
                            current_state = GameState.Elevator;
                        }
                        
                        // oldPosition holds a saved lead-player position, with Vector3.Zero
                        // meaning none. When one is set, it overrides any Set above in this pass
                        // and is then cleared.
                        if (oldPosition != Vector3.Zero)
                        {
                            players[0].pos = oldPosition;
                            oldPosition = Vector3.Zero;
                        }
                        // end is cleared on whatever scene is current at this point, which may be
                        // a scene a handler above has just created.
                        scene.end = false;
                    }
                }
                if (current_state == GameState.Battle)
                {
                    // The explore track is recorded once per battle, on its first frame. Teardown
                    // plays it again and the next battle records a new one.
                    if (battle.old_music == null)
                        battle.old_music = sound.bgm.Name;
                    // Setup runs while the enemy list is empty, which is the first battle frame.
                    // The body adds enemies for the current map, ending the loop. Teardown clears
                    // the list so the next battle sets up again.
                    while (enemies.Count == 0)
                    {
                        // Music follows escapability: one track for escapable fights, another for
                        // non-escapable ones. musicType 1 then overrides the non-escapable track,
                        // since that call comes last.
                        if (!battle.non_escapable)
                            sound.PlayMusic("RushingWater");
                        if (battle.non_escapable)
                            sound.PlayMusic("Raging Typhoon");
                        if (battle.non_escapable && battle.musicType == 1)
                            sound.PlayMusic("Against Fate");
                        // All battle assets come from battle_content, so one Unload at teardown
                        // releases them together. The model's effect is switched to the current
                        // effect with the background texture.
                        battle.model = battle_content.Load<Model>("Models/Battle");
                        battle.bk_tex = battle_content.Load<Texture2D>(battle.bk_path);
                        render.ChangeEffectUsedByModel(battle.model, battle.bk_tex, current_effect);
                        battle.sky = battle_content.Load<Sky>(battle.scenery_path);
                        battle.win_tex = battle_content.Load<Texture2D>(battle.win_path);
                        battle.menu_tex = battle_content.Load<Texture2D>(battle.menu_string);
                        battle.battle_cursor_tex = battle_content.Load<Texture2D>(battle.battle_cursor_path);
                        
                        foreach(Player p in players)
                        {
                            // Party members stand 64 units apart by slot: slot 0 at x -64, slot 1
                            // at 0, slot 2 at 64 and slot 3 at 128, all at z 64.
                            p.battle_pos = new Vector3(-64 + 64 * p.party_slot, 0, 64);
                        }

                        Random random = new Random();
                        // selection from 0 to 3 picks one of four random groups. Fixed groups
                        // ignore it.
                        int selection = random.Next(4);

                        // The current map name chooses the enemy table. Most tables have four
                        // random groups for escapable fights and one fixed group for non-escapable
                        // ones. The opening forest maps fight the lake boss when non-escapable.
                        if (map.name == "MountainForest_Start" || map.name == "MountainForest_SunlitPath" || map.name == "MountainForest_EveningPath" || map.name == "MountainForest_QuietLake")
                        {
                            if (!battle.non_escapable)
                            {
                                if (selection == 0)
                                { enemies.Add(new Enemy("Entling", enemies, device)); }
                                if(selection == 1)
                                { enemies.Add(new Enemy("Entling", enemies, device)); }
                                if(selection == 2)
                                { enemies.Add(new Enemy("Two Tails", enemies, device)); }
                                if(selection == 3)
                                { enemies.Add(new Enemy("Entling", enemies, device));
                                enemies.Add(new Enemy("Two Tails", enemies, device)); }
                            }
                            if (battle.non_escapable)
                            { enemies.Add(new Enemy("Lake Guardian", enemies, device)); }
                        }//Mountain Enemies
                        // The morning road and forked crossing use the same two creatures as the
                        // opening forest but in pairs, and their boss is also the lake boss.
                        if (map.name == "MountainForest_MorningRoad" || map.name == "MountainForest_ForkedCrossing")
                        {
                            if (!battle.non_escapable)
                            {
                                if (selection == 0)
                                { enemies.Add(new Enemy("Entling", enemies, device)); }
                                if (selection == 1)
                                { 
                                    enemies.Add(new Enemy("Entling", enemies, device));
                                    enemies.Add(new Enemy("Entling", enemies, device)); 
                                }
                                if (selection == 2)
                                {
                                    enemies.Add(new Enemy("Entling", enemies, device));
                                    enemies.Add(new Enemy("Two Tails", enemies, device)); 
                                }
                                if (selection == 3)
                                {
                                    enemies.Add(new Enemy("Two Tails", enemies, device)); 
                                    enemies.Add(new Enemy("Two Tails", enemies, device));
                                }
                            }
                            if (battle.non_escapable)
                            { enemies.Add(new Enemy("Lake Guardian", enemies, device)); }
                        }//Mountain Enemies
                        // HardTrail has no non-escapable branch, so its random groups are used
                        // either way.
                        if (map.name == "MountainForest_HardTrail")
                        {
                            if (selection == 0)
                            { enemies.Add(new Enemy("Entling", enemies, device)); }
                            if (selection == 1)
                            {
                                enemies.Add(new Enemy("Entling", enemies, device));
                                enemies.Add(new Enemy("Entling", enemies, device));
                            }
                            if (selection == 2)
                            {
                                enemies.Add(new Enemy("Entling", enemies, device));
                                enemies.Add(new Enemy("Two Tails", enemies, device));
                            }
                            if (selection == 3)
                            {
                                enemies.Add(new Enemy("Two Tails", enemies, device));
                                enemies.Add(new Enemy("Two Tails", enemies, device));
                            }
                        }//Mountain Enemies

                        if (map.name == "AvianVillage")
                        {
                            if (!battle.non_escapable)
                            {
                                if (selection == 0)
                                { enemies.Add(new Enemy("Entling", enemies, device)); }
                                if (selection == 1)
                                {
                                    enemies.Add(new Enemy("Entling", enemies, device));
                                    enemies.Add(new Enemy("Entling", enemies, device));
                                }
                                if (selection == 2)
                                {
                                    enemies.Add(new Enemy("Entling", enemies, device));
                                    enemies.Add(new Enemy("Two Tails", enemies, device));
                                }
                                if (selection == 3)
                                {
                                    enemies.Add(new Enemy("Two Tails", enemies, device));
                                    enemies.Add(new Enemy("Two Tails", enemies, device));
                                }
                            }
                            // The village's non-escapable fight is the three-enemy group with a
                            // Priar between two guns, started by "Sudden Choice".
                            if (battle.non_escapable)
                            {
                                enemies.Add(new Enemy("Holy Gun", enemies, device));
                                enemies.Add(new Enemy("Priar", enemies, device));
                                enemies.Add(new Enemy("Holy Gun", enemies, device));
                            }
                        }//AvianVillage Enemies
                        if (map.name == "Wilderness_SnowyPath")
                        {
                            if (!battle.non_escapable)
                            {
                                if (selection == 0)
                                {
                                    enemies.Add(new Enemy("Frost Bear", enemies, device));
                                    enemies.Add(new Enemy("Pillow Rat", enemies, device));
                                }
                                if (selection == 1)
                                {
                                    enemies.Add(new Enemy("Pillow Rat", enemies, device));
                                    enemies.Add(new Enemy("Frost Bear", enemies, device));
                                    enemies.Add(new Enemy("Pillow Rat", enemies, device));
                                }
                                if (selection == 2)
                                {
                                    enemies.Add(new Enemy("Pillow Rat", enemies, device));
                                    enemies.Add(new Enemy("Pillow Rat", enemies, device));
                                    enemies.Add(new Enemy("Pillow Rat", enemies, device));
                                }
                                if (selection == 3)
                                {
                                    enemies.Add(new Enemy("Frost Bear", enemies, device));
                                    enemies.Add(new Enemy("Frost Bear", enemies, device));
                                }
                            }
                            if (battle.non_escapable)
                            {
                                enemies.Add(new Enemy("Bounty Hunter", enemies, device));
                            }
                        }//Wilderness Enemies

                        // All six mine maps share one table; the non-escapable fight is a single
                        // boss.
                        if (map.name == "Wilderness_Mines" || map.name == "Mines_Junction" || map.name == "Mines_EasternPath" || map.name == "Mines_WesternPath" || map.name == "Mines_CrystalClearing" || map.name == "Mines_CrystalChamber")
                        {
                            if (!battle.non_escapable)
                            {
                                if (selection == 0)
                                {
                                    enemies.Add(new Enemy("Tunnel Worm", enemies, device));
                                    enemies.Add(new Enemy("Cave Bat", enemies, device));
                                }
                                if (selection == 1)
                                {
                                    enemies.Add(new Enemy("Cave Bat", enemies, device));
                                    enemies.Add(new Enemy("Tunnel Worm", enemies, device));
                                    enemies.Add(new Enemy("Cave Bat", enemies, device));
                                }
                                if (selection == 2)
                                {
                                    enemies.Add(new Enemy("Cave Bat", enemies, device));
                                    enemies.Add(new Enemy("Cave Bat", enemies, device));
                                    enemies.Add(new Enemy("Cave Bat", enemies, device));
                                }
                                if (selection == 3)
                                {
                                    enemies.Add(new Enemy("Tunnel Worm", enemies, device));
                                    enemies.Add(new Enemy("Tunnel Worm", enemies, device));
                                }
                            }
                            if (battle.non_escapable)
                            {
                                enemies.Add(new Enemy("Kriss", enemies, device));
                            }
                        }//Mines Enemies

                        // The three Luxon maps share a viper and scorpion table; groups 1–3 field
                        // three or four enemies.
                        if (map.name == "Luxon_Expanse" || map.name == "Luxon_Range" || map.name == "Luxon_Craig")
                        {
                            if (!battle.non_escapable)
                            {
                                if (selection == 0)
                                {
                                    enemies.Add(new Enemy("Sand Viper", enemies, device));
                                    enemies.Add(new Enemy("Red Scorpion", enemies, device));
                                }
                                if (selection == 1)
                                {
                                    enemies.Add(new Enemy("Sand Viper", enemies, device));
                                    enemies.Add(new Enemy("Red Scorpion", enemies, device));
                                    enemies.Add(new Enemy("Sand Viper", enemies, device));
                                }
                                if (selection == 2)
                                {
                                    enemies.Add(new Enemy("Red Scorpion", enemies, device));
                                    enemies.Add(new Enemy("Sand Viper", enemies, device));
                                    enemies.Add(new Enemy("Red Scorpion", enemies, device));
                                }
                                if (selection == 3)
                                {
                                    enemies.Add(new Enemy("Red Scorpion", enemies, device));
                                    enemies.Add(new Enemy("Sand Viper", enemies, device));
                                    enemies.Add(new Enemy("Red Scorpion", enemies, device));
                                    enemies.Add(new Enemy("Sand Viper", enemies, device));
                                }
                            }
                            if (battle.non_escapable)
                            {
                                enemies.Add(new Enemy("Kriss", enemies, device));
                            }
                        }//Luxon1 Enemies

                        // The four Kragin cave maps share one table. Random groups hold three or
                        // four of crab, snake and puff ball.
                        if (map.name == "Kragin_Caverns" || map.name == "Kragin_InnerCaverns" || map.name == "Kragin_Stream" || map.name == "Kragin_DeepCaverns")
                        {
                            if (!battle.non_escapable)
                            {
                                if (selection == 0)
                                {
                                    enemies.Add(new Enemy("Rock Crab", enemies, device));
                                    enemies.Add(new Enemy("Pale Snake", enemies, device));
                                    enemies.Add(new Enemy("Puff Ball", enemies, device));
                                }
                                if (selection == 1)
                                {
                                    enemies.Add(new Enemy("Rock Crab", enemies, device));
                                    enemies.Add(new Enemy("Puff Ball", enemies, device));
                                    enemies.Add(new Enemy("Rock Crab", enemies, device));
                                }
                                if (selection == 2)
                                {
                                    enemies.Add(new Enemy("Puff Ball", enemies, device));
                                    enemies.Add(new Enemy("Pale Snake", enemies, device));
                                    enemies.Add(new Enemy("Puff Ball", enemies, device));
                                    enemies.Add(new Enemy("Rock Crab", enemies, device));
                                }
                                if (selection == 3)
                                {
                                    enemies.Add(new Enemy("Rock Crab", enemies, device));
                                    enemies.Add(new Enemy("Pale Snake", enemies, device));
                                    enemies.Add(new Enemy("Rock Crab", enemies, device));
                                    enemies.Add(new Enemy("Puff Ball", enemies, device));
                                }
                            }
                            if (battle.non_escapable)
                            {
                                enemies.Add(new Enemy("Kriss", enemies, device));
                            }
                        }//Kragin Enemies

                        // All six proving-ground maps share one table; the non-escapable fight is
                        // the dragon.
                        if (map.name == "ProvingGround_SpiralPath" || map.name == "ProvingGround_Bridge" || map.name == "ProvingGround_Nexus" || map.name == "ProvingGround_EmeraldChamber" || map.name == "ProvingGround_Depths" || map.name == "ProvingGround_LavaLake")
                        {
                            if (!battle.non_escapable)
                            {
                                if (selection == 0)
                                {
                                    enemies.Add(new Enemy("Rust Crab", enemies, device));
                                    enemies.Add(new Enemy("Horned Lizard", enemies, device));
                                    enemies.Add(new Enemy("Rust Crab", enemies, device));
                                }
                                if (selection == 1)
                                {
                                    enemies.Add(new Enemy("Horned Lizard", enemies, device));
                                    enemies.Add(new Enemy("Rust Crab", enemies, device));
                                    enemies.Add(new Enemy("Horned Lizard", enemies, device));
                                }
                                if (selection == 2)
                                {
                                    enemies.Add(new Enemy("Rust Crab", enemies, device));
                                    enemies.Add(new Enemy("Horned Lizard", enemies, device));
                                    enemies.Add(new Enemy("Rust Crab", enemies, device));
                                    enemies.Add(new Enemy("Rust Crab", enemies, device));
                                }
                                if (selection == 3)
                                {
                                    enemies.Add(new Enemy("Horned Lizard", enemies, device));
                                    enemies.Add(new Enemy("Horned Lizard", enemies, device));
                                    enemies.Add(new Enemy("Rust Crab", enemies, device));
                                    enemies.Add(new Enemy("Horned Lizard", enemies, device));
                                }
                            }
                            if (battle.non_escapable)
                            {
                                enemies.Add(new Enemy("Kragin Dragon", enemies, device));
                            }
                        }//ProvingGround Enemies

                        if (map.name == "Rukas_Shores" || map.name == "Rukas_SunnySide")
                        {
                            if (!battle.non_escapable)
                            {
                                if (selection == 0)
                                {
                                    enemies.Add(new Enemy("Big Lizard", enemies, device));
                                    enemies.Add(new Enemy("Sand Crab", enemies, device));
                                    enemies.Add(new Enemy("Big Lizard", enemies, device));
                                }
                                if (selection == 1)
                                {
                                    enemies.Add(new Enemy("Sand Crab", enemies, device));
                                    enemies.Add(new Enemy("Big Lizard", enemies, device));
                                    enemies.Add(new Enemy("Ent Trunk", enemies, device));
                                }
                                if (selection == 2)
                                {
                                    enemies.Add(new Enemy("Sand Crab", enemies, device));
                                    enemies.Add(new Enemy("Ent Trunk", enemies, device));
                                    enemies.Add(new Enemy("Big Lizard", enemies, device));
                                    enemies.Add(new Enemy("Ent Trunk", enemies, device));
                                }
                                if (selection == 3)
                                {
                                    enemies.Add(new Enemy("Big Lizard", enemies, device));
                                    enemies.Add(new Enemy("Ent Trunk", enemies, device));
                                    enemies.Add(new Enemy("Big Lizard", enemies, device));
                                    enemies.Add(new Enemy("Sand Crab", enemies, device));
                                }
                            }
                            if (battle.non_escapable)
                            {
                                enemies.Add(new Enemy("Kragin Dragon", enemies, device));
                            }
                        }//Rukas2 Enemies

                        // Both the jungle-side maps and the village circle share this table. The
                        // non-escapable fight has two enemies.
                        if (map.name == "Rukas_Jungles" || map.name == "Ruins_Entrance" || map.name == "Rukas_Clearing" || map.name == "CyphanVillage_Circle")
                        {
                            if (!battle.non_escapable)
                            {
                                if (selection == 0)
                                {
                                    enemies.Add(new Enemy("Big Lizard", enemies, device));
                                    enemies.Add(new Enemy("Ent Trunk", enemies, device));
                                    enemies.Add(new Enemy("Big Lizard", enemies, device));
                                }
                                if (selection == 1)
                                {
                                    enemies.Add(new Enemy("Ent Trunk", enemies, device));
                                    enemies.Add(new Enemy("Big Lizard", enemies, device));
                                    enemies.Add(new Enemy("Ent Trunk", enemies, device));
                                }
                                if (selection == 2)
                                {
                                    enemies.Add(new Enemy("Big Lizard", enemies, device));
                                    enemies.Add(new Enemy("Ent Trunk", enemies, device));
                                    enemies.Add(new Enemy("Big Lizard", enemies, device));
                                    enemies.Add(new Enemy("Ent Trunk", enemies, device));
                                }
                                if (selection == 3)
                                {
                                    enemies.Add(new Enemy("Ent Trunk", enemies, device));
                                    enemies.Add(new Enemy("Big Lizard", enemies, device));
                                    enemies.Add(new Enemy("Big Lizard", enemies, device));
                                    enemies.Add(new Enemy("Ent Trunk", enemies, device));
                                }
                            }
                            if (battle.non_escapable)
                            {
                                enemies.Add(new Enemy("Rukan Warrior", enemies, device));
                                enemies.Add(new Enemy("Rukan Mage", enemies, device));
                            }
                        }//Rukas3 Enemies

                        // All eight ruins maps share one table, and the non-escapable trio has a
                        // lord between two drone birds.
                        if (map.name == "Ruins_Stairway" || map.name == "Ruins_LitStairway" || map.name == "Ruins_Nexus" || map.name == "Ruins_Catacombs"
                            || map.name == "Ruins_AncientSeal" || map.name == "Ruins_AncientHalls" || map.name == "Ruins_Library" || map.name == "Ruins_KnowledgeChamber")
                        {
                            if (!battle.non_escapable)
                            {
                                if (selection == 0)
                                {
                                    enemies.Add(new Enemy("Ice Lizard", enemies, device));
                                    enemies.Add(new Enemy("Huge Spider", enemies, device));
                                    enemies.Add(new Enemy("Ice Lizard", enemies, device));
                                }
                                if (selection == 1)
                                {
                                    enemies.Add(new Enemy("Huge Spider", enemies, device));
                                    enemies.Add(new Enemy("Ice Lizard", enemies, device));
                                    enemies.Add(new Enemy("Huge Spider", enemies, device));
                                }
                                if (selection == 2)
                                {
                                    enemies.Add(new Enemy("Ice Lizard", enemies, device));
                                    enemies.Add(new Enemy("Huge Spider", enemies, device));
                                    enemies.Add(new Enemy("Ice Lizard", enemies, device));
                                    enemies.Add(new Enemy("Huge Spider", enemies, device));
                                }
                                if (selection == 3)
                                {
                                    enemies.Add(new Enemy("Huge Spider", enemies, device));
                                    enemies.Add(new Enemy("Ice Lizard", enemies, device));
                                    enemies.Add(new Enemy("Ice Lizard", enemies, device));
                                    enemies.Add(new Enemy("Huge Spider", enemies, device));
                                }
                            }
                            if (battle.non_escapable)
                            {
                                enemies.Add(new Enemy("Krux Drone Bird", enemies, device));
                                enemies.Add(new Enemy("Lord Tipaz", enemies, device));
                                enemies.Add(new Enemy("Krux Drone Bird", enemies, device));
                            }
                        }//Ruins Enemies

                        // The Krux wasteland, cracks and sanctuary entrance share one table. They
                        // use the same non-escapable trio as the ruins.
                        if (map.name == "Krux_Wasteland" || map.name == "Krux_Cracks" || map.name == "Sanctuary_Entrance")
                        {
                            if (!battle.non_escapable)
                            {
                                if (selection == 0)
                                {
                                    enemies.Add(new Enemy("Red Dust Bat", enemies, device));
                                    enemies.Add(new Enemy("Moon Liger", enemies, device));
                                    enemies.Add(new Enemy("Red Dust Bat", enemies, device));
                                }
                                if (selection == 1)
                                {
                                    enemies.Add(new Enemy("Moon Liger", enemies, device));
                                    enemies.Add(new Enemy("Red Dust Bat", enemies, device));
                                    enemies.Add(new Enemy("Moon Liger", enemies, device));
                                }
                                if (selection == 2)
                                {
                                    enemies.Add(new Enemy("Red Dust Bat", enemies, device));
                                    enemies.Add(new Enemy("Red Dust Bat", enemies, device));
                                    enemies.Add(new Enemy("Moon Liger", enemies, device));
                                    enemies.Add(new Enemy("Moon Liger", enemies, device));
                                }
                                if (selection == 3)
                                {
                                    enemies.Add(new Enemy("Moon Liger", enemies, device));
                                    enemies.Add(new Enemy("Red Dust Bat", enemies, device));
                                    enemies.Add(new Enemy("Moon Liger", enemies, device));
                                    enemies.Add(new Enemy("Red Dust Bat", enemies, device));
                                }
                            }
                            if (battle.non_escapable)
                            {
                                enemies.Add(new Enemy("Krux Drone Bird", enemies, device));
                                enemies.Add(new Enemy("Lord Tipaz", enemies, device));
                                enemies.Add(new Enemy("Krux Drone Bird", enemies, device));
                            }
                        }//Wasteland Enemies

                        // The eight inner sanctuary maps share one table, and the non-escapable
                        // trio is a demigod between two crystals.
                        if (map.name == "Sanctuary_Stairway" || map.name == "Sanctuary_Nexus" || map.name == "Sanctuary_ConduitPath" || map.name == "Sanctuary_Conduit" || map.name == "Sanctuary_Maze"
                            || map.name == "Sanctuary_DownwardStairs" || map.name == "Sanctuary_Depths" || map.name == "Sanctuary_Cathedral")
                        {
                            if (!battle.non_escapable)
                            {
                                if (selection == 0)
                                {
                                    enemies.Add(new Enemy("Krux Sentry", enemies, device));
                                    enemies.Add(new Enemy("Robot Rat", enemies, device));
                                    enemies.Add(new Enemy("Krux Sentry", enemies, device));
                                }
                                if (selection == 1)
                                {
                                    enemies.Add(new Enemy("Robot Rat", enemies, device));
                                    enemies.Add(new Enemy("Krux Sentry", enemies, device));
                                    enemies.Add(new Enemy("Robot Rat", enemies, device));
                                }
                                if (selection == 2)
                                {
                                    enemies.Add(new Enemy("Krux Sentry", enemies, device));
                                    enemies.Add(new Enemy("Robot Rat", enemies, device));
                                    enemies.Add(new Enemy("Krux Sentry", enemies, device));
                                    enemies.Add(new Enemy("Robot Rat", enemies, device));
                                }
                                if (selection == 3)
                                {
                                    enemies.Add(new Enemy("Robot Rat", enemies, device));
                                    enemies.Add(new Enemy("Krux Sentry", enemies, device));
                                    enemies.Add(new Enemy("Krux Sentry", enemies, device));
                                    enemies.Add(new Enemy("Robot Rat", enemies, device));
                                }
                            }
                            if (battle.non_escapable)
                            {
                                enemies.Add(new Enemy("Krux Crystal", enemies, device));
                                enemies.Add(new Enemy("Demigod Kriss", enemies, device));
                                enemies.Add(new Enemy("Krux Crystal", enemies, device));
                            }
                        }//Sanctuary Enemies

                        // The falling cathedral always fields this trio, regardless of selection
                        // or escapability.
                        if (map.name == "Sanctuary_FallingCathedral")
                        {
                                enemies.Add(new Enemy("Left God Hand", enemies, device));
                                enemies.Add(new Enemy("God Kriss", enemies, device));
                                enemies.Add(new Enemy("Right God Hand", enemies, device));
                        }//Sanctuary2 Enemies

                        // Each abyss band checks names 001 to 004, with random groups only. A
                        // non-escapable battle on these maps adds nothing in this branch.
                        if (map.name == "EndlessAbyss_Avia001" || map.name == "EndlessAbyss_Avia002" || map.name == "EndlessAbyss_Avia003" || map.name == "EndlessAbyss_Avia004")
                        {
                            if (!battle.non_escapable)
                            {
                                if (selection == 0)
                                {
                                    enemies.Add(new Enemy("Slithe Entling", enemies, device));
                                    enemies.Add(new Enemy("Fiery Two Tails", enemies, device));
                                    enemies.Add(new Enemy("Slithe Entling", enemies, device));
                                }
                                if (selection == 1)
                                {
                                    enemies.Add(new Enemy("Fiery Two Tails", enemies, device));
                                    enemies.Add(new Enemy("Slithe Entling", enemies, device));
                                    enemies.Add(new Enemy("Fiery Two Tails", enemies, device));
                                }
                                if (selection == 2)
                                {
                                    enemies.Add(new Enemy("Slithe Entling", enemies, device));
                                    enemies.Add(new Enemy("Fiery Two Tails", enemies, device));
                                    enemies.Add(new Enemy("Slithe Entling", enemies, device));
                                    enemies.Add(new Enemy("Fiery Two Tails", enemies, device));
                                }
                                if (selection == 3)
                                {
                                    enemies.Add(new Enemy("Fiery Two Tails", enemies, device));
                                    enemies.Add(new Enemy("Slithe Entling", enemies, device));
                                    enemies.Add(new Enemy("Fiery Two Tails", enemies, device));
                                    enemies.Add(new Enemy("Slithe Entling", enemies, device));
                                }
                            }
                        }//EndlessAbyss Natural Enemies 1
                        if (map.name == "EndlessAbyss_Daku001" || map.name == "EndlessAbyss_Daku002" || map.name == "EndlessAbyss_Daku003" || map.name == "EndlessAbyss_Daku004")
                        {
                            if (!battle.non_escapable)
                            {
                                if (selection == 0)
                                {
                                    enemies.Add(new Enemy("Freeze Bear", enemies, device));
                                    enemies.Add(new Enemy("Blur Rat", enemies, device));
                                    enemies.Add(new Enemy("Freeze Bear", enemies, device));
                                }
                                if (selection == 1)
                                {
                                    enemies.Add(new Enemy("Blur Rat", enemies, device));
                                    enemies.Add(new Enemy("Freeze Bear", enemies, device));
                                    enemies.Add(new Enemy("Blur Rat", enemies, device));
                                }
                                if (selection == 2)
                                {
                                    enemies.Add(new Enemy("Blur Rat", enemies, device));
                                    enemies.Add(new Enemy("Freeze Bear", enemies, device));
                                    enemies.Add(new Enemy("Blur Rat", enemies, device));
                                    enemies.Add(new Enemy("Freeze Bear", enemies, device));
                                }
                                if (selection == 3)
                                {
                                    enemies.Add(new Enemy("Freeze Bear", enemies, device));
                                    enemies.Add(new Enemy("Blur Rat", enemies, device));
                                    enemies.Add(new Enemy("Freeze Bear", enemies, device));
                                    enemies.Add(new Enemy("Blur Rat", enemies, device));
                                }
                            }
                        }//EndlessAbyss Natural Enemies 2
                        if (map.name == "EndlessAbyss_Luxon001" || map.name == "EndlessAbyss_Luxon002" || map.name == "EndlessAbyss_Luxon003" || map.name == "EndlessAbyss_Luxon004")
                        {
                            if (!battle.non_escapable)
                            {
                                if (selection == 0)
                                {
                                    enemies.Add(new Enemy("Waste Viper", enemies, device));
                                    enemies.Add(new Enemy("Venom Scorpion", enemies, device));
                                }
                                if (selection == 1)
                                {
                                    enemies.Add(new Enemy("Waste Viper", enemies, device));
                                    enemies.Add(new Enemy("Venom Scorpion", enemies, device));
                                    enemies.Add(new Enemy("Waste Viper", enemies, device));
                                }
                                if (selection == 2)
                                {
                                    enemies.Add(new Enemy("Waste Viper", enemies, device));
                                    enemies.Add(new Enemy("Venom Scorpion", enemies, device));
                                    enemies.Add(new Enemy("Waste Viper", enemies, device));
                                    enemies.Add(new Enemy("Venom Scorpion", enemies, device));
                                }
                                if (selection == 3)
                                {
                                    enemies.Add(new Enemy("Venom Scorpion", enemies, device));
                                    enemies.Add(new Enemy("Waste Viper", enemies, device));
                                    enemies.Add(new Enemy("Venom Scorpion", enemies, device));
                                    enemies.Add(new Enemy("Waste Viper", enemies, device));
                                }
                            }
                        }//EndlessAbyss Natural Enemies 3
                        if (map.name == "EndlessAbyss_Rukas001" || map.name == "EndlessAbyss_Rukas002" || map.name == "EndlessAbyss_Rukas003" || map.name == "EndlessAbyss_Rukas004")
                        {
                            if (!battle.non_escapable)
                            {
                                if (selection == 0)
                                {
                                    enemies.Add(new Enemy("Spine Lizard", enemies, device));
                                    enemies.Add(new Enemy("Ent Redwood", enemies, device));
                                    enemies.Add(new Enemy("Spine Lizard", enemies, device));
                                }
                                if (selection == 1)
                                {
                                    enemies.Add(new Enemy("Ent Redwood", enemies, device));
                                    enemies.Add(new Enemy("Spine Lizard", enemies, device));
                                    enemies.Add(new Enemy("Ent Redwood", enemies, device));
                                }
                                if (selection == 2)
                                {
                                    enemies.Add(new Enemy("Spine Lizard", enemies, device));
                                    enemies.Add(new Enemy("Ent Redwood", enemies, device));
                                    enemies.Add(new Enemy("Spine Lizard", enemies, device));
                                    enemies.Add(new Enemy("Ent Redwood", enemies, device));
                                }
                                if (selection == 3)
                                {
                                    enemies.Add(new Enemy("Ent Redwood", enemies, device));
                                    enemies.Add(new Enemy("Spine Lizard", enemies, device));
                                    enemies.Add(new Enemy("Spine Lizard", enemies, device));
                                    enemies.Add(new Enemy("Ent Redwood", enemies, device));
                                }
                            }
                        }//EndlessAbyss Natural Enemies 4
                        if (map.name == "EndlessAbyss_Krux001" || map.name == "EndlessAbyss_Krux002" || map.name == "EndlessAbyss_Krux003" || map.name == "EndlessAbyss_Krux004")
                        {
                            if (!battle.non_escapable)
                            {
                                if (selection == 0)
                                {
                                    enemies.Add(new Enemy("Crimson Bat", enemies, device));
                                    enemies.Add(new Enemy("Luna Liger", enemies, device));
                                    enemies.Add(new Enemy("Crimson Bat", enemies, device));
                                }
                                if (selection == 1)
                                {
                                    enemies.Add(new Enemy("Luna Liger", enemies, device));
                                    enemies.Add(new Enemy("Crimson Bat", enemies, device));
                                    enemies.Add(new Enemy("Luna Liger", enemies, device));
                                }
                                if (selection == 2)
                                {
                                    enemies.Add(new Enemy("Crimson Bat", enemies, device));
                                    enemies.Add(new Enemy("Crimson Bat", enemies, device));
                                    enemies.Add(new Enemy("Luna Liger", enemies, device));
                                    enemies.Add(new Enemy("Luna Liger", enemies, device));
                                }
                                if (selection == 3)
                                {
                                    enemies.Add(new Enemy("Luna Liger", enemies, device));
                                    enemies.Add(new Enemy("Crimson Bat", enemies, device));
                                    enemies.Add(new Enemy("Luna Liger", enemies, device));
                                    enemies.Add(new Enemy("Crimson Bat", enemies, device));
                                }
                            }
                        }//EndlessAbyss Natural Enemies 5
                        // The container room always fields the secret boss with a claw on each
                        // side.
                        if (map.name == "EndlessAbyss_Container")
                        {
                            enemies.Add(new Enemy("Destroyer Claw", enemies, device));
                            enemies.Add(new Enemy("The Destroyer", enemies, device));
                            enemies.Add(new Enemy("Destroyer Claw", enemies, device));
                        }

                        // LoadEnemy and SetBattle run only after the enemy list is filled.
                        LoadEnemy();
                        SetBattle();
                    }
                    // battle.Update gets current_state by ref, so the battle can change the game
                    // state itself. It also gets the shared lists and menu, so item use and
                    // rewards change game data directly.
                    battle.Update(gametime, pIndex, players, enemies, items, techs, magicks, statusEffects, item_handler, ref current_state, menu, sound, device);

                    foreach (Player p in players)
                    {
                        // Each party member advances its current animation. current_tex is
                        // reassigned only when the frame's texture differs.
                        p.animation_frame = p.animations[p.animation_handle].Update(gametime);
                        if (p.animations[p.animation_handle].textures[p.animation_frame] != p.current_tex)
                        {
                            p.current_tex = p.animations[p.animation_handle].textures[p.animation_frame];
                        }
                    }
                    foreach (Enemy m in enemies)
                    {
                        m.animation_frame = m.animations[m.animation_handle].Update(gametime);
                        if (m.animations[m.animation_handle].textures[m.animation_frame] != m.current_tex)
                        {
                            m.current_tex = m.animations[m.animation_handle].textures[m.animation_frame];
                        }
                        // Enemy skills, magicks and techs animate only while in use. Each uses the
                        // animation keyed "Main".
                        foreach (EnemySkill e in m.skills)
                        {
                            if (e.is_in_use)
                            {
                                e.animation_frame = e.animations["Main"].Update(gametime);
                                if (e.animations["Main"].textures[e.animation_frame] != e.current_tex)
                                {
                                    e.current_tex = e.animations["Main"].textures[e.animation_frame];
                                }
                            }
                        }
                    }
                    foreach (Magick m in magicks)
                    {
                        if (m.is_in_use)
                        {
                            m.animation_frame = m.animations["Main"].Update(gametime);
                            if (m.animations["Main"].textures[m.animation_frame] != m.current_tex)
                            {
                                m.current_tex = m.animations["Main"].textures[m.animation_frame];
                            }
                        }
                    }
                    foreach (Tech t in techs)
                    {
                        if (t.is_in_use)
                        {
                            t.animation_frame = t.animations["Main"].Update(gametime);
                            if (t.animations["Main"].textures[t.animation_frame] != t.current_tex)
                            {
                                t.current_tex = t.animations["Main"].textures[t.animation_frame];
                            }
                        }
                    }
                    // On teardown, every encounter counter is reset and the recorded track
                    // resumes. The battle content manager is unloaded, disposed and replaced with
                    // a new one rooted at "Content", because a disposed manager cannot load again.
                    if (battle.done)
                    {
                        foreach (Player p in players)
                            p.encounter_bingo = 0;
                        sound.PlayMusic(battle.old_music);
                        battle_content.Unload();
                        battle_content.Dispose();
                        battle_content = new ContentManager(Content.ServiceProvider, "Content");
                        // Every enemy's current texture and animation textures are disposed. The
                        // list is then cleared, which also lets the setup loop run for the next
                        // fight.
                        foreach (Enemy e in enemies)
                        {
                            e.current_tex.Dispose();
                            foreach (KeyValuePair<string, Animation> anim in e.animations)
                                foreach (Texture2D t in anim.Value.textures)
                                    t.Dispose();
                        }
                        enemies.Clear();
                        // LoadTechs and LoadMagicks run again after the battle content has been
                        // replaced.
                        LoadTechs();
                        LoadMagicks();
                        current_state = GameState.Explore;

                    }
                } 
                if (current_state == GameState.Credits)
                {
                    credits.Update(gametime);
                    // Credits end once they scroll past -(lines × 32 + 480), or when Back or B is
                    // pressed. Example: 10 lines end below -800. The previous track resumes and
                    // credit_content is released.
                    if (credits.pos.Y < (credits.lines.Count * 32 + 480) * -1 ||
                        Keyboard.GetState().IsKeyDown(Keys.Back) ||
                        GamePad.GetState(pIndex).Buttons.B == ButtonState.Pressed)
                    {
                        sound.PlayMusic(credits.oldMusic);
                        credit_content.Unload();
                        credit_content.Dispose();
                        current_state = GameState.Explore;
                    } 
                }
                if (current_state == GameState.GameOver)
                {
                    // Game over and finish share the same restart. Content is reloaded, the camera
                    // is reset, the opening track plays and the game returns to Start.
                    if (Keyboard.GetState().IsKeyDown(Keys.Escape) ||
                        GamePad.GetState(pIndex).Buttons.Back == ButtonState.Pressed)
                    { LoadContent(); players[0].camera_angle = 0; sound.PlayMusic("Opening"); current_state = GameState.Start; }
                }
                if (current_state == GameState.Finish)
                {
                    if (Keyboard.GetState().IsKeyDown(Keys.Escape) ||
                        GamePad.GetState(pIndex).Buttons.Back == ButtonState.Pressed)
                    { LoadContent(); players[0].camera_angle = 0; sound.PlayMusic("Opening"); current_state = GameState.Start; }
                }
                if (current_state == GameState.MiniGame)
                {
                    // In the MiniGame state the scene still updates. The mini-game runs only while
                    // no scene is on.
                    scene.Update(gametime, pIndex, event_handle);
                    if (scene.on == false)
                    {
                        if (currentGame == CurrentGame.StarShip)
                        {
                            // The mini-game gets scene, magicks, techs and current_state by ref,
                            // so it can start scenes, change lists and change state itself.
                            miniGameStarShip.Update(gametime, pIndex, sound, device, ref scene, players, ref magicks, ref techs, menu, ref current_state);
                            if (miniGameStarShip.done)
                            {
                                // When the mini-game is finished, its content is released, its
                                // recorded track resumes and explore mode returns.
                                minigame_content.Unload();
                                minigame_content.Dispose();
                                sound.PlayMusic(miniGameStarShip.oldMusic);
                                LoadTechs();
                                LoadMagicks();
                                current_state = GameState.Explore;
                            }
                        }
                    }
                    // An ended scene whose guard flag is below 1 is switched off, so the mini-game
                    // runs again from the next frame.
                    if (scene.end && event_handle[scene.event_handle_switch] < 1)
                    {
                        scene.on = false;
                    }
                        
                }
            // The framework's base Update runs last, after every state change of the frame.
            base.Update(gametime);
        }
    }
}
