/*
 * Runs the in-game pause menu: Update reads keyboard and gamepad input each frame, moves a
 * per-layer cursor and applies choices such as using items, techs or magicks, attaching equipment,
 * saving to one of four slots and nudging the screen rectangle, while Draw renders whatever
 * current_state and layer select. Both methods share pos, layer and current_state, and both
 * re-filter the passed lists the same way, so cursor indices in Update point at the rows Draw
 * shows. UpdateTimer feeds the play-time counters read by Draw and the save step, and
 * LoadSaveFiles rebuilds the slot summaries drawn on the save screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using StarCross;
using Microsoft.Xna.Framework.GamerServices;

namespace TEA
{
    /// <summary>
    /// A two-level state machine: current_state picks the screen, layer picks whether the cursor is
    /// on the first list (0) or on the second choice, such as a target player or an equipment row
    /// (1), and pos holds one cursor per layer. Input is taken only when timer has counted down to
    /// zero, which gives the fixed repeat delay between cursor steps.
    /// </summary>
    public class Menu
    {
        /// <summary>
        /// Hub rows 0 to 6 open, in order, Status, Items, Equip, Techs, Magicks, Save and Config;
        /// the seven labels drawn on the Hub and the Hub down limit of 6 match that count.
        /// </summary>
        public enum MenuState { Hub, Status, Items, Equip, Techs, Magicks, Save, Config };
        /// <summary>
        /// Index into pos of the cursor that the arrow keys move; in this class it moves between 0
        /// and 1, though pos has room for three.
        /// </summary>
        protected int layer;
        /// <summary>
        /// Input cooldown in milliseconds: Update subtracts elapsed time, floors it at zero and
        /// reads keys only at zero. Each handled press sets it to 150 (arrows) or 250 (Enter,
        /// Back); the 300 set after attaching equipment only matters within that same press,
        /// because Enter's closing step replaces it with 250.
        /// </summary>
        public int timer;
        /// <summary>
        /// Currency total shown on the Hub and written as the first line of the slot's events file.
        /// </summary>
        public int gold;
        public int guildRank;
        /// <summary>
        /// hours_played, minutes_played and seconds_played all hold raw elapsed milliseconds, not
        /// units; Draw divides them by 3,600,000, 60,000 and 1,000 to show h:m:s.
        /// </summary>
        public int hours_played;
        public int minutes_played;
        public int seconds_played;
        public int milleseconds_played;
        /// <summary>
        /// Set by the constructor; tex itself is not loaded in this class and must be assigned
        /// before Draw, which paints it as the menu background.
        /// </summary>
        public string tex_path;
        public Texture2D tex;
        /// <summary>
        /// One cursor per layer, X for the horizontal choice (party member or config page) and Y
        /// for the row; the values are floats but are cast to int when used as list indices, and
        /// every change in Update is a step of one or a reset to 0 or 1, so they stay whole
        /// numbers.
        /// </summary>
        public Vector2[] pos = new Vector2[3];
        public bool saveFailed;
        public bool isSaving;

        /// <summary>
        /// The screen Update acts on and Draw renders; it starts at Hub and returns there on Back
        /// from any first layer or when a save step throws.
        /// </summary>
        public MenuState current_state;
        public List<Equip> fullEquips;

        /// <summary>
        /// Cue names handed to sound.PlaySfx for cursor moves, confirmation and Back.
        /// </summary>
        public string sound_cursor = "cursor";    public string sound_yes = "decision";    public string sound_no = "cancel";
        /// <summary>
        /// Called per frame to add the frame's elapsed milliseconds to each play-time counter; the
        /// counters are independent, so minutes_played is not derived from seconds_played.
        /// </summary>
        public void UpdateTimer(GameTime gametime)
        {
            // Wrap the seconds counter after 60,000 milleseconds
            this.seconds_played += gametime.ElapsedGameTime.Milliseconds;
            // The test runs after adding, so a counter at 59,990 that gains 16 reaches 60,006 and
            // is reset to 0, dropping the 6 ms overshoot; a value of exactly 60,000 survives one
            // more frame.
            if (this.seconds_played > 60000)
                this.seconds_played = 0;

            // Wrap the minutes counter after 3,600,000 milleseconds
            this.minutes_played += gametime.ElapsedGameTime.Milliseconds;
            // Same pattern with an hour's worth of milliseconds, so Draw's minutes_played / 60000
            // reads 0 to 60; hours_played below never wraps.
            if (this.minutes_played > 3600000)
                this.minutes_played = 0;

            // The hours counter keeps accumulating milleseconds
            this.hours_played += gametime.ElapsedGameTime.Milliseconds;
        }
        /// <summary>
        /// Handles one frame of menu input. The filtered lists built at its start are local to this
        /// call, because the list parameters are reassigned and not passed by ref, so callers keep
        /// their full lists; screen and container are by ref, so resizing and storage changes reach
        /// the caller. Branches index players with pos[0].X and the filtered lists with pos[0].Y or
        /// pos[1].Y, so those cursors must stay inside the bounds clamped below.
        /// </summary>
        public void Update(GameTime gametime, PlayerIndex pIndex, Map map, Map_Handler map_handler, Sound sound, Sound_Handler sound_handler, List<Item> items, List<Player> players, List<Player> side_players, Item_Handler item_handler, List<Equip> equips, Equipment_Handler equipment_handler, List<Tech> techs, List<Magick> magicks, List<StatusEffect> statusEffects, Player_Handler player_handler, Tech_Handler tech_handler, Magick_Handler magick_handler, List<Enemy> enemies, List<Quest> quests, QuestHandler quest_handler, List<Location> locations, LocationHandler location_handler, int[] event_handles, StorageDeviceManager deviceManager, GraphicsDevice device, SaveFile[] files, ref Rectangle screen, ref StorageContainer container)
        {
            // Keyboard and the pad of pIndex are polled together, so either device drives every
            // action; the save path still opens the device selector for PlayerIndex.One.
            KeyboardState keys = Keyboard.GetState();
            GamePadState pad = GamePad.GetState(pIndex);
            // Counts the cooldown down by this frame's elapsed time and floors it at zero, which
            // the timer == 0 test below needs exactly.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
                timer = 0;

            // ITEMS STATE
            if (current_state == Menu.MenuState.Items)
            {
                // Only items with quantity above zero stay. Hub drawing sorts the full list by
                // descending quantity, so after that sort the kept items hold the same positions
                // they had in the full list, and pos[0].Y means the same row here, in Draw and in
                // item_handler.Use.
                items = items.FindAll(delegate(Item i1) { return i1.quantity > 0; }); // Filter items
            }
            
            // EQUIP STATE
            if (current_state == Menu.MenuState.Equip)
            {
                // Store the equips the selected player has in their list
                if (pos[0].Y == 0)
                    equips = equips.FindAll(delegate(Equip e1) { return e1.type == "Weapon" && e1.who_can_use == players[(int)pos[0].X].name; });
                // pos[0].Y is the equipment slot row (0 weapon, 1 armor, 2 ring, 3 necklace) and
                // pos[0].X the party member; only equips of that type whose who_can_use matches
                // the member's name remain, then the sort puts the highest quantity first so
                // zero-quantity rows fall to the end. Draw repeats this exact filter, so Attach's
                // index pos[1].Y lines up with the row shown.
                if (pos[0].Y == 1)
                    equips = equips.FindAll(delegate(Equip e1) { return e1.type == "Armor" && e1.who_can_use == players[(int)pos[0].X].name; });
                if (pos[0].Y == 2)
                    equips = equips.FindAll(delegate(Equip e1) { return e1.type == "Ring" && e1.who_can_use == players[(int)pos[0].X].name; });
                if (pos[0].Y == 3)
                    equips = equips.FindAll(delegate(Equip e1) { return e1.type == "Necklace" && e1.who_can_use == players[(int)pos[0].X].name; });

                // Sort by quantity
                equips.Sort(delegate(Equip e1, Equip e2) { return e2.quantity.CompareTo(e1.quantity); });
            }
            
            // TECHS STATE
            if (current_state == Menu.MenuState.Techs)
                techs = techs.FindAll(delegate(Tech t1) { return t1.player == players[(int)pos[0].X].name; });

            // MAGICKS STATE
            if (current_state == Menu.MenuState.Magicks)
                magicks = magicks.FindAll(delegate(Magick m1) { return m1.level_required <= players[(int)pos[0].X].level; });

            // Calculate the position we are selecting
            if (timer == 0)
            {
                // DOWN
                if (keys.IsKeyDown(Keys.Down) || pad.DPad.Down == ButtonState.Pressed || pad.ThumbSticks.Left.Y < -0.5f)
                {
                    // Each direction is a separate if, so two keys held, or a stick pushed
                    // diagonally, can move both axes in the same frame.
                    sound.PlaySfx(sound_cursor);
                    // Limits work by stepping first and undoing the step if it overshoots, so each
                    // check compares against the last valid index, Count - 1.
                    pos[layer].Y++;
                    timer = 150;
                    // HUB DOWN LIMIT
                    if (current_state == MenuState.Hub && pos[layer].Y > 6)
                        pos[layer].Y--;
                    // ITEMS DOWN LIMITS
                    if (current_state == MenuState.Items && layer == 0 && pos[layer].Y > items.Count-1)
                        pos[layer].Y--;
                    // On the Items second layer Y picks the target party member, so it is bounded
                    // by players.Count rather than items.Count.
                    if (current_state == MenuState.Items && layer == 1 && pos[layer].Y > players.Count - 1)
                        pos[layer].Y--;
                    // EQUIP DOWN LIMITS
                    if (current_state == MenuState.Equip && layer == 0 && pos[layer].Y > 3)
                        pos[layer].Y--;
                    // The || short-circuits, so equips[...] is only read when the new index is
                    // inside the list; a move onto a zero-quantity row is also undone, and since
                    // those rows sort last the cursor stops on the last piece in stock.
                    if (current_state == MenuState.Equip && layer == 1)
                    { if (pos[layer].Y > equips.Count-1 || equips[(int)pos[layer].Y].quantity <= 0)
                            pos[layer].Y--;
                    }
                    // TECH DOWN LIMITS
                    if (current_state == MenuState.Techs && layer == 1 && pos[layer].Y > players.Count - 1)
                        pos[layer].Y--;
                    // In Techs and Magicks, layer 0 Y walks the filtered skill list while layer 1
                    // Y picks the target member; the Save screen below has rows 0 to 3, one per
                    // slot.
                    if (current_state == MenuState.Techs && layer == 0 && pos[layer].Y > techs.Count - 1)
                        pos[layer].Y--;
                    // MAGICK DOWN LIMITS
                    if (current_state == MenuState.Magicks && layer == 0 && pos[layer].Y > magicks.Count - 1)
                        pos[layer].Y--;
                    // The Config branches just below change screen instead of a visible cursor: on
                    // layer 1, page 0 (pos[0].X) nudges screen.Y by one and page 1 nudges
                    // screen.Height. The bound is checked before the change, so screen.Y can reach
                    // 241 and Height 481.
                    if (current_state == MenuState.Magicks && layer == 1 && pos[layer].Y > players.Count - 1)
                        pos[layer].Y--;
                    // SAVE DOWN LIMITS
                    if (current_state == MenuState.Save && pos[layer].Y > 3)
                        pos[layer].Y--;
                    // CONFIG MENU --resizing
                    if (current_state == MenuState.Config && layer == 1 && pos[0].X == 0 && screen.Y <= 240)
                    { screen.Y += 1; }
                    // CONFIG MENU --resizing
                    if (current_state == MenuState.Config && layer == 1 && pos[0].X == 1 && screen.Height <= 480)
                    { screen.Height += 1; }
                }
                // UP
                if (keys.IsKeyDown(Keys.Up) || pad.DPad.Up == ButtonState.Pressed || pad.ThumbSticks.Left.Y > 0.5f)
                {
                    // Up shares one floor at zero for every state. Its Config branches mirror Down
                    // and also test before changing, so screen.Y can fall to -1 and Height to 239.
                    sound.PlaySfx(sound_cursor);
                    pos[layer].Y--;
                    timer = 150;
                    // UP LIMIT
                    if (pos[layer].Y < 0)
                        pos[layer].Y = 0;
                    // CONFIG MENU --resizing
                    if (current_state == MenuState.Config && layer == 1 && pos[0].X == 0 && screen.Y >= 0)
                    { screen.Y -= 1; }
                    // CONFIG MENU --resizing
                    if (current_state == MenuState.Config && layer == 1 && pos[0].X == 1 && screen.Height >= 240)
                    { screen.Height -= 1; }
                }
                // RIGHT
                if (keys.IsKeyDown(Keys.Right) || pad.DPad.Right == ButtonState.Pressed || pad.ThumbSticks.Left.X > 0.5f)
                {
                    // Right chooses among party members through pos[layer].X in Status, Equip,
                    // Techs and Magicks, capped at players.Count - 1, and the single-column Hub
                    // pins X to 0. On Config layer 1, page 0 raises screen.X while it is at most
                    // 320 (reaching 321) and page 1 raises Width while at most 640 (reaching 641);
                    // on layer 0, X chooses between pages 0 and 1.
                    sound.PlaySfx(sound_cursor);
                    pos[layer].X++;
                    timer = 150;
                    // HUB RIGHT LIMIT
                    if (current_state == MenuState.Hub && pos[layer].X > 0)
                        pos[layer].X = 0;
                    // RIGHT LIMITS
                    if (current_state == MenuState.Status && pos[layer].X > players.Count - 1)
                        pos[layer].X--;
                    if (current_state == MenuState.Items && layer == 1 && pos[layer].X > players.Count - 1)
                        pos[layer].X--;
                    // EQUIP RIGHT LIMITS
                    if (current_state == MenuState.Equip && layer == 0 && pos[layer].X > players.Count - 1)
                        pos[layer].X--;
                    // TECHS RIGHT LIMITS
                    if (current_state == MenuState.Techs && layer == 0 && pos[layer].X > players.Count - 1)
                        pos[layer].X--;
                    // MAGICK RIGHT LIMITS
                    if (current_state == MenuState.Magicks && layer == 0 && pos[layer].X > players.Count - 1)
                        pos[layer].X--;
                    // CONFIG MENU --resizing
                    if (current_state == MenuState.Config && layer == 1 && pos[0].X == 0 && screen.X <= 320)
                    { screen.X += 1; }
                    // CONFIG MENU --resizing
                    if (current_state == MenuState.Config && layer == 1 && pos[0].X == 1 && screen.Width <= 640)
                    { screen.Width += 1; }
                    // CONFIG MENU layer SWITCH
                    if (current_state == MenuState.Config && layer == 0 && pos[layer].X > 1)
                        pos[layer].X = 1;   
                }
                // LEFT
                if (keys.IsKeyDown(Keys.Left) || pad.DPad.Left == ButtonState.Pressed || pad.ThumbSticks.Left.X < -0.5f)
                {
                    // The shared zero floor also bounds the Config page choice on layer 0; the
                    // Config branches here can take screen.X to -1 and Width to 319, since they
                    // test before subtracting.
                    sound.PlaySfx(sound_cursor);
                    pos[layer].X--;
                    timer = 150;
                    // LEFT LIMIT
                    if (pos[layer].X < 0)
                        pos[layer].X = 0;
                    // CONFIG MENU --resizing
                    if (current_state == MenuState.Config && layer == 1 && pos[0].X == 0 && screen.X >= 0)
                    { screen.X -= 1; }
                    // CONFIG MENU --resizing
                    if (current_state == MenuState.Config && layer == 1 && pos[0].X == 1 && screen.Width >= 320)
                    { screen.Width -= 1; }
                }
                

                // Enter
                if (keys.IsKeyDown(Keys.Enter) || pad.Buttons.A == ButtonState.Pressed)
                {
                    // Enter runs a chain of independent ifs in a fixed order; several branches
                    // change layer or current_state, so a later check sees an earlier change
                    // within the same press. The order keeps one press from doing two steps, for
                    // example the use-on-layer-1 test coming before the enter-layer-1 test.
                    sound.PlaySfx(sound_yes);
                    // USING ITEMS
                    if (current_state == Menu.MenuState.Items && layer == 1 && pos[0].Y <= items.Count-1)
                    { item_handler.Use(1, (int)pos[0].Y, (int)pos[1].Y, items, players, enemies, sound);
                        // Uses item pos[0].Y on the member at pos[1].Y; when that use empties the
                        // stack the menu drops back to the item list, and the layer 0 test below
                        // then fails on quantity 0, so it does not reopen the target layer.
                        if (items[(int)pos[0].Y].quantity == 0) { layer = 0; }
                    }
                    // Opens the target layer only for an item that is still in stock and flagged
                    // for_menu; items without the flag stay selectable but Enter does nothing,
                    // matching the gray text Draw gives them.
                    if (current_state == Menu.MenuState.Items && layer == 0 && pos[0].Y <= items.Count-1 && items[(int)pos[layer].Y].quantity > 0 && items[(int)pos[layer].Y].for_menu == true)
                        layer++;
                    // ATTACHING EQUIPS
                    if (current_state == Menu.MenuState.Equip && layer == 1 && pos[1].Y <= equips.Count - 1 && equips[(int)pos[1].Y].quantity > 0 )
                    { equipment_handler.Attach((int)pos[1].Y, (int)pos[0].Y, (int)pos[0].X, equips, players);
                    // After attaching, the cursor returns to the slot row, and the 300 ms timer
                    // makes the timer == 0 test just below fail, so this same press does not
                    // reopen the equipment list.
                    layer = 0;
                    timer = 300; }
                    // ENTERING THE EQUIP LIST
                    if (current_state == Menu.MenuState.Equip && layer == 0 && timer == 0)
                        layer++;
                    // USING TECHS
                    if (current_state == Menu.MenuState.Techs && layer == 1 && players[(int)pos[0].X].mp >= techs[(int)pos[0].Y].sp_consumption)
                        techs[(int)pos[0].Y].Use(1, (int)pos[0].X, (int)pos[1].Y, ref players, ref enemies, sound);
                    // Techs and Magicks use the same two-step pattern: on layer 1 the skill is
                    // used only when the caster's mp covers sp_consumption, with caster pos[0].X
                    // and target pos[1].Y; on layer 0 only skills flagged for_menu open the target
                    // layer. The menu stays on layer 1 after a use, so repeated presses use the
                    // skill again.
                    if (current_state == Menu.MenuState.Techs && layer == 0 && pos[0].Y <= techs.Count - 1 && techs[(int)pos[0].Y].for_menu == true)
                        layer++;
                    // USING MAGICK
                    if (current_state == Menu.MenuState.Magicks && layer == 1 && players[(int)pos[0].X].mp >= magicks[(int)pos[0].Y].sp_consumption)
                        magicks[(int)pos[0].Y].Use(1, (int)pos[0].X, (int)pos[1].Y, ref players, ref enemies, statusEffects, sound);
                    if (current_state == Menu.MenuState.Magicks && layer == 0 && pos[0].Y <= magicks.Count - 1 && magicks[(int)pos[0].Y].for_menu == true)
                       layer++;
                    // CONFIG MENU
                    if (current_state == Menu.MenuState.Config && layer == 0)
                        layer = 1;
                    
                    // SAVING
                    if (current_state == Menu.MenuState.Save)
                    {
                       // Any exception from the selector, the file work or a handler's Save lands
                       // in the catch, which returns to the Hub with a 250 ms delay; the Hub
                       // selection test later in this press then sees a nonzero timer and does not
                       // open a screen.
                       try
                       {
                          // The End call is made straight after Begin with its result, so the
                          // device choice is settled here before any file is touched.
                          IAsyncResult ar = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);
                          StorageDevice storageDevice = Guide.EndShowStorageDeviceSelector(ar);
                          // The using block disposes container when it ends; the handlers after it
                          // receive the same variable by ref along with the slot number.
                          using (container = storageDevice.OpenContainer(Main.storagePath))
                          {
                             // Save files sit in Data/SavedGames/ under the container path and are
                             // named prefix_slot.tea, so slot 2 produces names such as
                             // events_2.tea; the slot is the Save cursor row pos[0].Y, 0 to 3.
                             string saveDirectory = Path.Combine(container.Path, "Data/SavedGames/");
                             if (!Directory.Exists(saveDirectory))
                                Directory.CreateDirectory(saveDirectory);
                             // Deletes each of the twelve per-slot files an earlier save in this
                             // slot may have left, before any new file for the slot is written.
                             if (File.Exists(saveDirectory + "Saves_" + (int)pos[0].Y + ".tea"))
                                File.Delete(saveDirectory + "Saves_" + (int)pos[0].Y + ".tea");
                             if (File.Exists(saveDirectory + "players_" + (int)pos[0].Y + ".tea"))
                                File.Delete(saveDirectory + "players_" + (int)pos[0].Y + ".tea");
                             if (File.Exists(saveDirectory + "equips_" + (int)pos[0].Y + ".tea"))
                                File.Delete(saveDirectory + "equips_" + (int)pos[0].Y + ".tea");
                             if (File.Exists(saveDirectory + "events_" + (int)pos[0].Y + ".tea"))
                                File.Delete(saveDirectory + "events_" + (int)pos[0].Y + ".tea");
                             if (File.Exists(saveDirectory + "items_" + (int)pos[0].Y + ".tea"))
                                File.Delete(saveDirectory + "items_" + (int)pos[0].Y + ".tea");
                             if (File.Exists(saveDirectory + "locations_" + (int)pos[0].Y + ".tea"))
                                File.Delete(saveDirectory + "locations_" + (int)pos[0].Y + ".tea");
                             if (File.Exists(saveDirectory + "magicks_" + (int)pos[0].Y + ".tea"))
                                File.Delete(saveDirectory + "magicks_" + (int)pos[0].Y + ".tea");
                             if (File.Exists(saveDirectory + "maps_" + (int)pos[0].Y + ".tea"))
                                File.Delete(saveDirectory + "maps_" + (int)pos[0].Y + ".tea");
                             if (File.Exists(saveDirectory + "SidePlayers_" + (int)pos[0].Y + ".tea"))
                                File.Delete(saveDirectory + "SidePlayers_" + (int)pos[0].Y + ".tea");
                             if (File.Exists(saveDirectory + "Sounds_" + (int)pos[0].Y + ".tea"))
                                File.Delete(saveDirectory + "Sounds_" + (int)pos[0].Y + ".tea");
                             if (File.Exists(saveDirectory + "Structures_" + (int)pos[0].Y + ".tea"))
                                File.Delete(saveDirectory + "Structures_" + (int)pos[0].Y + ".tea");
                             if (File.Exists(saveDirectory + "Techs_" + (int)pos[0].Y + ".tea"))
                                File.Delete(saveDirectory + "Techs_" + (int)pos[0].Y + ".tea");
                             // The events file is written line by line in a fixed order: gold,
                             // guildRank, the three play-time counters, screen X, Y, Width and
                             // Height, then every event handle; anything reading it back depends
                             // on that order and on event_handles.Length.
                             StreamWriter output = new StreamWriter(saveDirectory + "events_" + (int)pos[0].Y + ".tea");
                             output.WriteLine(gold);
                             output.WriteLine(guildRank);
                             output.WriteLine(hours_played);
                             output.WriteLine(minutes_played);
                             output.WriteLine(seconds_played);
                             output.WriteLine(screen.X);
                             output.WriteLine(screen.Y);
                             output.WriteLine(screen.Width);
                             output.WriteLine(screen.Height);
                             // WRITING EVENT HANDLES
                             for (int i = 0; i < event_handles.Length; i++)
                                output.WriteLine(event_handles[i]);
                             output.Close();
                             // Refreshes Main.filenames from the directory as it stands now, after
                             // this slot's old files were deleted and only its new events file has
                             // been written.
                             Main.filenames = Directory.GetFiles(saveDirectory);
                             container.Dispose();
                          }

                          // Each handler then saves its own data for the same slot with the device
                          // manager and the shared container reference, and finally the slot
                          // summary in files is saved with this menu and the party passed in.
                          equipment_handler.Save(equips, (int)pos[0].Y, deviceManager, ref container);
                          item_handler.Save(items, (int)pos[0].Y, deviceManager, ref container);
                          tech_handler.Save(techs, (int)pos[0].Y, deviceManager, ref container);
                          magick_handler.Save(magicks, (int)pos[0].Y, deviceManager, ref container);
                          map_handler.Save(map, (int)pos[0].Y, deviceManager, ref container);
                          sound_handler.Save(sound, (int)pos[0].Y, deviceManager, ref container);
                          quest_handler.Save(quests, (int)pos[0].Y, deviceManager, ref container);
                          location_handler.Save(locations, (int)pos[0].Y, deviceManager, ref container);
                          player_handler.Save(players, side_players, (int)pos[0].Y, deviceManager, ref container);
                          files[(int)pos[0].Y].Save((int)pos[0].Y, deviceManager, this, players, ref container);
                          // Rebuilds every slot summary in files so the save screen shows the new
                          // slot at once; the 250 ms timer then blocks input while current_state
                          // stays Save.
                          LoadSaveFiles(files, players, device, deviceManager, ref container);
                          container.Dispose();
                          timer = 250;
                       }
                       catch {current_state = MenuState.Hub; timer = 250; }
                    }

                    // HUB MENU STATE
                    if (current_state == MenuState.Hub && timer == 0)
                    {
                        // Runs only when timer is still 0, so a failed save earlier in this press,
                        // which sets 250, does not also trigger a new selection.
                        if (pos[layer].Y == 0)
                            current_state = Menu.MenuState.Status;
                        if (pos[layer].Y == 1)
                            current_state = Menu.MenuState.Items;
                        if (pos[layer].Y == 2)
                            current_state = Menu.MenuState.Equip;
                        if (pos[layer].Y == 3)
                            current_state = Menu.MenuState.Techs;
                        if (pos[layer].Y == 4)
                            current_state = Menu.MenuState.Magicks;
                        if (pos[layer].Y == 5)
                        {
                            // Entering Save reloads the slot summaries first; if that throws, the
                            // menu stays on the Hub.
                            current_state = Menu.MenuState.Save;
                            try { LoadSaveFiles(files, players, device, deviceManager, ref container); }
                            catch { current_state = MenuState.Hub; timer = 250; }
                        }
                        if (pos[layer].Y == 6)
                            current_state = Menu.MenuState.Config;

                        // RESET ALL LAYER POSITIONS
                        for (int i = 0; i <= 2; i++)
                        {
                            // Every screen starts with both cursors at zero and on layer 0, since
                            // pos values from the previous screen could index past the new
                            // screen's lists.
                            pos[i].Y = 0;
                            pos[i].X = 0;
                        }
                        layer = 0;
                    }

                    // Applies to every Enter press, replacing any value set above, so the next
                    // input is read 250 ms later.
                    timer = 250;
                }

                // Back
                if (keys.IsKeyDown(Keys.Back) || pad.Buttons.B == ButtonState.Pressed)
                {
                    // The current layer's cursor is reset before any layer change below, so
                    // leaving a second layer clears that layer's cursor and keeps the first
                    // layer's position.
                    sound.PlaySfx(sound_no);
                    pos[layer].Y = 0;
                    pos[layer].X = 0;
                    timer = 250;

                    // 2nd Layer to lyaer 1
                    if (current_state == Menu.MenuState.Status)
                        current_state = Menu.MenuState.Hub;
                    // CONFIG MENU
                    if (current_state == Menu.MenuState.Config && layer == 0)
                        current_state = Menu.MenuState.Hub;
                    // In each pair the layer 0 test comes before the layer 1 test, so one Back
                    // from layer 1 only drops to layer 0; in the other order the same press would
                    // fall through to the Hub.
                    if (current_state == Menu.MenuState.Config && layer == 1)
                        layer = 0;

                    // ITEMS STATE
                    if (current_state == Menu.MenuState.Items && layer == 0)
                        current_state = Menu.MenuState.Hub;
                    if (current_state == Menu.MenuState.Items && layer == 1)
                        layer = 0;

                    // EQUIP STATE
                    if (current_state == Menu.MenuState.Equip && layer == 0)
                        current_state = Menu.MenuState.Hub;
                    if (current_state == Menu.MenuState.Equip && layer == 1)
                        layer = 0;

                    // TECHS STATE
                    if (current_state == Menu.MenuState.Techs && layer == 0)
                        current_state = Menu.MenuState.Hub;
                    if (current_state == Menu.MenuState.Techs && layer == 1)
                        layer = 0;

                    // MAGICKS STATE
                    if (current_state == Menu.MenuState.Magicks && layer == 0)
                        current_state = Menu.MenuState.Hub;
                    if (current_state == Menu.MenuState.Magicks && layer == 1)
                        layer = 0;
                    
                    // SAVE STATE
                    if (current_state == Menu.MenuState.Save)
                        current_state = Menu.MenuState.Hub;
                }
            }
        }

        /// <summary>
        /// Builds a menu on the Hub screen and stores the background texture path; the counters,
        /// gold and cursors start at their default zero.
        /// </summary>
        public Menu(string path)
        {
            tex_path = path;
            current_state = MenuState.Hub;
        }
        /// <summary>
        /// Replaces every entry of files with a new SaveFile built for its index, passing the
        /// party, graphics device, storage manager and container through; an exception from a
        /// constructor propagates to the caller, which in Update falls back to the Hub.
        /// </summary>
        public void LoadSaveFiles(SaveFile[] files, List<Player> players, GraphicsDevice device, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = new SaveFile(i, players, device, deviceManager, ref container);
            }
        }

        /// <summary>
        /// Draws the menu for the current state and layer over the background texture drawn at
        /// alpha 180. Several branches filter or sort the lists the same way Update does, so rows
        /// drawn here and indices used there agree; the sorts in the Hub branch act on the caller's
        /// players and items lists in place.
        /// </summary>
        public void Draw(SpriteBatch batch, Window window, Font font, Cursor cursor, List<Player> players, List<Item> items, List<Equip> equips, List<Tech> techs, List<Magick> magicks, Player_Handler player_handler, SaveFile[] files, int[] event_handle)
        {
            // Draw menu background
            batch.Draw(tex, new Vector2(0, 0), new Color(255, 255, 255, 180));
            // Draw Menu States
            if (current_state == MenuState.Hub)
            {
                font.Draw(batch, font.large, 64, 32, "BIOS", font.color);
                font.Draw(batch, font.large, 64, 64, "ITEMS", font.color);
                font.Draw(batch, font.large, 64, 96, "EQUIP", font.color);
                font.Draw(batch, font.large, 64, 128, "MELEE", font.color);
                font.Draw(batch, font.large, 64, 160, "CHAKRA", font.color);
                font.Draw(batch, font.large, 64, 192, "SAVE", font.color);
                // Seven labels 32 pixels apart match Hub rows 0 to 6 and the cursor drawn at 32 +
                // 32 * Y; the time line below turns the raw millisecond counters into h:m:s by
                // integer division, so 5,400,000 in hours_played shows as 1.
                font.Draw(batch, font.large, 64, 224, "CONFIG", font.color);
                // Total Time
                font.Draw(batch, font.medium, 32, 256, "Time: " + hours_played/3600000 + ":" + minutes_played/60000 + ":" + seconds_played/1000, font.color);
                font.Draw(batch, font.medium, 32, 288, "Currency: " + gold, font.color);
                // When event handle 92 equals 1, two extra lines are drawn, the first showing the
                // value at event handle 89 plus one.
                if (event_handle[92] == 1)
                {
                    font.Draw(batch, font.medium, "Room-- " + (event_handle[89] + 1), new Vector2(32, 352));
                    font.Draw(batch, font.medium, "Press Esc to Exit", new Vector2(32, 384));
                }
                // Party Members
                players.Sort(delegate(Player p1, Player p2) { return p1.party_slot.CompareTo(p2.party_slot); });
                // Both sorts change the caller's lists in place: players by party_slot, so list
                // index follows slot order and pos[0].X picks members in that order on other
                // screens, and items by descending quantity, so empty stacks sit at the end.
                items.Sort(delegate(Item i1, Item i2) { return i2.quantity.CompareTo(i1.quantity); });

                for (int i = 0; i <= players.Count - 1; i++)
                {
                    // Members are laid out in columns of four: i / 4 picks the column 192 pixels
                    // apart, and subtracting 384 per column restarts the rows. For i = 5 that
                    // gives x = 256 + 192 = 448 and y = 64 + 480 - 384 = 160, the second row of
                    // the second column.
                    batch.Draw(window.face_tex, new Rectangle(256+192*(i/4), 64 + 96 * i - 384 *(i/4), 64, 64), window.face_source[players[i].name], Color.White);
                    font.Draw(batch, font.small, 320 + 192 * (i/4), 64 + 96 * i - 384 * (i / 4), players[i].name, font.color);
                    font.Draw(batch, font.small, 320 + 192 * (i/4), 80 + 96 * i - 384 * (i / 4), "Vp: " + players[i].hp + " / " + players[i].max_hp, font.color);
                    font.Draw(batch, font.small, 320 + 192 * (i/4), 96 + 96 * i - 384 * (i / 4), "Sp: " + players[i].mp + " / " + players[i].max_mp, font.color);
                    font.Draw(batch, font.small, 320 + 192 * (i/4), 112 + 96 * i - 384 * (i / 4), "Lv: " + players[i].level, font.color);

                    // Only statuses with isInUse are drawn, packed left to right 32 pixels apart
                    // below the member's level line.
                    int x = 0;
                    foreach (StatusEffect s in players[i].statuses)
                    {
                        if (s.isInUse)
                        {
                            s.Draw(batch, s.animation_tex_walk, new Vector2(320 + 192 * (i/4) + 32 * x, 128 + 96 * i - 384 * (i / 4)));
                            x++;
                        }
                    }
                }

                // The Hub uses pos[layer].Y, which is pos[0] here because no Hub action raises
                // layer.
                cursor.Draw(batch, 128, 32, new Vector2(56, 32 + 32 * pos[layer].Y));
            }
            // Status shows the member whose party_slot equals the Right/Left choice pos[layer].X;
            // each combat stat adds the equipped piece's stat_bonus to the base value, so
            // base_attack 12 with a weapon bonus of 5 shows Atk: 17.
            if (current_state == MenuState.Status)
            {
                foreach (Player p in players)
                {
                   if (p.party_slot == pos[layer].X)
                   {
                        batch.Draw(window.face_tex, new Rectangle(352, 160, 128, 128), window.face_source[p.name], Color.White);

                        font.Draw(batch, font.medium, 32, 64, p.name, font.color);
                        font.Draw(batch, font.medium, 32, 128, "Vp: " + p.hp + " / " + p.max_hp, font.color);
                        font.Draw(batch, font.medium, 32, 160, "Sp: " + p.mp + " / " + p.max_mp, font.color);
                        font.Draw(batch, font.medium, 32, 208, "Atk: " + (p.base_attack + p.weapon.stat_bonus), font.color);
                        font.Draw(batch, font.medium, 32, 240, "Def: " + (p.base_defense + p.armor.stat_bonus), font.color);
                        font.Draw(batch, font.medium, 32, 272, "S-Atk: " + (p.s_attack + p.ring.stat_bonus), font.color);
                        font.Draw(batch, font.medium, 32, 304, "S-Def: " + (p.s_defense + p.necklace.stat_bonus), font.color);

                        font.Draw(batch, font.medium, 32, 352, "Lv: " + p.level, font.color);
                        font.Draw(batch, font.medium, 32, 384, "Xp: " + p.current_experience, font.color);
                        font.Draw(batch, font.medium, 32, 416, "Nl: " + p.needed_experience, font.color);

                        font.Draw(batch, font.medium, 320, 320, "Weapon: " + p.weapon.name, font.color);
                        font.Draw(batch, font.medium, 320, 352, "Armor: " + p.armor.name, font.color);
                        font.Draw(batch, font.medium, 320, 384, "Ring: " + p.ring.name, font.color);
                        font.Draw(batch, font.medium, 320, 416, "Necklace: " + p.necklace.name, font.color);
                   }
                }
            }
            // Items draws the party on the right, placed by party_slot in the same four-per-column
            // grid, then an 11-row page of the item list on the left.
            if (current_state == MenuState.Items)
            {
                foreach (Player p in players)
                {
                    batch.Draw(window.face_tex, new Rectangle(256 + 192 * (p.party_slot / 4), 64 + 96 * (p.party_slot) - 384 * (p.party_slot / 4), 64, 64), window.face_source[players[(p.party_slot)].name], Color.White);
                    font.Draw(batch, font.small, 320 + 192 * (p.party_slot / 4), 64 + 96 * (p.party_slot) - 384 * (p.party_slot / 4), p.name, font.color);
                    font.Draw(batch, font.small, 320 + 192 * (p.party_slot / 4), 80 + 96 * (p.party_slot) - 384 * (p.party_slot / 4), "Vp: " + p.hp + " / " + p.max_hp, font.color);
                    font.Draw(batch, font.small, 320 + 192 * (p.party_slot / 4), 96 + 96 * (p.party_slot) - 384 * (p.party_slot / 4), "Sp: " + p.mp + " / " + p.max_mp, font.color);
                    font.Draw(batch, font.small, 320 + 192 * (p.party_slot / 4), 112 + 96 * (p.party_slot) - 384 * (p.party_slot / 4), "Lv: " + p.level, font.color);

                    int x = 0;
                    foreach (StatusEffect s in p.statuses)
                    {
                        if (s.isInUse)
                        {
                            s.Draw(batch, s.animation_tex_walk, new Vector2(320 + 192 * (p.party_slot / 4) + 32 * x, 128 + 96 * p.party_slot - 384 * (p.party_slot / 4)));
                            x++;
                        }
                    }
                }

                // Repeats Update's quantity filter on this call's local list, so row z here is the
                // same item as index z in Update.
                items = items.FindAll(delegate(Item i1) { return i1.quantity > 0; }); // Filter items
                int z = 0;
                // Sort item page based on item list pos and using grids of 11
                int round_y = 0;
                // Pages hold 11 rows: the thresholds 10, 21 and 32 give page 0 for rows 0 to 10,
                // page 1 for 11 to 21, and so on up to page 3, which rows past 43 also stay on.
                if (pos[0].Y > 10)
                    round_y = 1;
                if (pos[0].Y > 21)
                    round_y = 2;
                if (pos[0].Y > 32)
                    round_y = 3;
                int round_y_page = 11 * round_y;

                // For cursor row 15, round_y is 1, so rows 11 to 21 are drawn and row 15 lands at
                // y = 96 + 32 * 4 = 224; the extra - 384 * (pos[1].Y / 11) term stays zero while
                // pos[1].Y is below 11.
                for (z = round_y_page; z <= round_y_page + 10; z++)
                    {
                        if (z < items.Count && items[z].quantity > 0)
                        {
                            if (items[z].for_menu == true)
                            {
                                // Items usable from the menu are drawn in the normal color and
                                // others through DrawGray, matching which items Enter will open.
                                font.Draw(batch, font.medium, items[z].name, new Vector2(32, 96 + 32 * (z-(11*(round_y)))-384*(int)(pos[1].Y/11)), 13);
                                font.Draw(batch, font.medium, "x" + items[z].quantity, new Vector2(160, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)));
                            }
                            if (items[z].for_menu == false)
                            {
                                font.DrawGray(batch, font.medium, items[z].name, new Vector2(32, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), 13);
                                font.DrawGray(batch, font.medium, "x" + items[z].quantity, new Vector2(160, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)));
                            }
                        }
                }
                // The selected item's description shows at the top only when the cursor is on an
                // existing row with stock.
                if (pos[0].Y <= items.Count-1  && items[(int)pos[0].Y].quantity > 0)
                { batch.DrawString(font.large, items[(int)pos[0].Y].description, new Vector2(32, 32), font.color); }
                // The cursor subtracts 352 = 11 * 32 per page, so row 15 gives 96 + 480 - 352 =
                // 224, the same place as the row drawn above.
                cursor.Draw(batch, 128, 32, new Vector2(24, 96 + 32 * pos[0].Y-352*(int)(pos[0].Y/11)));

                if (layer == 1)
                {
                    // On the target layer a 64-by-64 cursor frames the chosen member's face, using
                    // the same four-per-column grid as the portraits.
                    cursor.Draw(batch, 64, 64, new Vector2(256+192*(int)(pos[1].Y/4), 64 + 96 * (pos[1].Y) - 384 * (int)(pos[1].Y/4)));
                }
            }
            // Equip re-runs Update's slot-and-owner filter and quantity sort, so equips[pos[1].Y]
            // here is the piece Attach would receive.
            if (current_state == MenuState.Equip)
            {
                // Store the equips the selected player has in their list
                if (pos[0].Y == 0)
                    equips = equips.FindAll(delegate(Equip e1) { return e1.type == "Weapon" && e1.who_can_use == players[(int)pos[0].X].name; });
                if (pos[0].Y == 1)
                    equips = equips.FindAll(delegate(Equip e1) { return e1.type == "Armor" && e1.who_can_use == players[(int)pos[0].X].name; });
                if (pos[0].Y == 2)
                    equips = equips.FindAll(delegate(Equip e1) { return e1.type == "Ring" && e1.who_can_use == players[(int)pos[0].X].name; });
                if (pos[0].Y == 3)
                    equips = equips.FindAll(delegate(Equip e1) { return e1.type == "Necklace" && e1.who_can_use == players[(int)pos[0].X].name; });

                // Sort by quantity
                equips.Sort(delegate(Equip e1, Equip e2) { return e2.quantity.CompareTo(e1.quantity); });

                // The right column shows the selected member and the current piece in each of the
                // four slots, 64 pixels apart, so the cursor at 192 + 64 * Y sits on the slot
                // chosen by Y 0 to 3.
                font.Draw(batch, font.medium, 416, 32, players[(int)pos[0].X].name, font.color);
                font.Draw(batch, font.medium, 416, 192, "Weapon:\n " + players[(int)pos[0].X].weapon.name, font.color);
                font.Draw(batch, font.medium, 416, 256, "Armor:\n " + players[(int)pos[0].X].armor.name, font.color);
                font.Draw(batch, font.medium, 416, 320, "Ring:\n " + players[(int)pos[0].X].ring.name, font.color);
                font.Draw(batch, font.medium, 416, 384, "Necklace:\n " + players[(int)pos[0].X].necklace.name, font.color);
                cursor.Draw(batch, 128, 48, new Vector2(408, 192 + 64 * pos[0].Y));

                if (layer == 1)
                {
                    // Zero-quantity rows are skipped, and since the sort puts them last they leave
                    // no gaps in the list.
                    for (int i = 0; i <= equips.Count-1; i++)
                    {
                        if (equips[i].quantity > 0)
                        {
                            font.Draw(batch, font.medium, equips[i].name, new Vector2(32, 96 + 32 * i - 384 * (int)(pos[1].Y / 11)), 15);
                            font.Draw(batch, font.medium, "x" + equips[i].quantity, new Vector2(192, 96 + 32 * i - 384 * (int)(pos[1].Y / 11)));
                            font.Draw(batch, font.medium, "+ " + equips[i].stat_bonus, new Vector2(256, 96 + 32 * i - 384 * (int)(pos[1].Y / 11)));
                        }
                    }

                    // As with items, the description is drawn only when the cursor row exists and
                    // has stock.
                    if (pos[1].Y <= equips.Count-1 && equips[(int)pos[1].Y].quantity > 0)
                    { font.Draw(batch, font.medium, equips[(int)pos[1].Y].description, new Vector2(32, 32)); }
                    cursor.Draw(batch, 128, 32, new Vector2(24, 96 + 32 * pos[1].Y-384*(int)(pos[1].Y/11)));
                }
            }
            // Techs shows the caster's stats on layer 0, a table of that member's techs paged by
            // 11 rows as in Items, and on layer 1 the party as targets.
            if (current_state == Menu.MenuState.Techs)
            {
                if (layer == 0)
                {
                    font.Draw(batch, font.medium, 448, 64, players[(int)pos[0].X].name, font.color);
                    font.Draw(batch, font.medium, 448, 96, "Vp: " + players[(int)pos[0].X].hp + " / " + players[(int)pos[0].X].max_hp, font.color);
                    font.Draw(batch, font.medium, 448, 128, "Sp: " + players[(int)pos[0].X].mp + " / " + players[(int)pos[0].X].max_mp, font.color);
                    font.Draw(batch, font.medium, 448, 160, "Lv: " + players[(int)pos[0].X].level, font.color);
                }

                // FILTER TECHS BASED ON PLAYER
                techs = techs.FindAll(delegate(Tech t1) { return t1.player == players[(int)pos[0].X].name; });

                // List names
                font.Draw(batch, font.medium, "Name", new Vector2(32, 64), font.color);
                // Column headers; the row loop below writes each field under the matching x
                // position (32, 160, 192, 240, 304, 368).
                font.Draw(batch, font.medium, "Sp", new Vector2(160, 64), font.color);
                font.Draw(batch, font.medium, "Attk", new Vector2(192, 64), font.color);
                font.Draw(batch, font.medium, "Type", new Vector2(240, 64), font.color);
                font.Draw(batch, font.medium, "Lvl", new Vector2(304, 64), font.color);
                font.Draw(batch, font.medium, "Use/Nl", new Vector2(368, 64), font.color);

                int z = 0;
                Color color = new Color(100, 100, 100);
                // Sort item page based on item list pos and using grids of 11
                int round_y = 0;
                if (pos[0].Y > 10)
                    round_y = 1;
                if (pos[0].Y > 21)
                    round_y = 2;
                if (pos[0].Y > 32)
                    round_y = 3;
                int round_y_page = 11 * round_y;

                // Same paging as Items; each drawn row uses normal or gray text by for_menu,
                // matching which techs Enter lets open the target layer.
                for (z = round_y_page; z <= round_y_page + 10; z++)
                {
                    if (z < techs.Count)
                    {
                        color = font.color;
                        if (techs[z].for_menu == true)
                        {
                            font.Draw(batch, font.medium, techs[z].name, new Vector2(32, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color, 13);
                            font.Draw(batch, font.medium, "" + techs[z].sp_consumption, new Vector2(160, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color);
                            font.Draw(batch, font.medium, "+" + techs[z].attack_bonus, new Vector2(192, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color);
                            font.Draw(batch, font.medium, techs[z].element, new Vector2(240, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color);
                            font.Draw(batch, font.medium, "" + techs[z].level, new Vector2(304, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color);
                        }
                        if (techs[z].for_menu == false)
                        {
                            font.DrawGray(batch, font.medium, techs[z].name, new Vector2(32, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color, 13);
                            font.DrawGray(batch, font.medium, "" + techs[z].sp_consumption, new Vector2(160, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color);
                            font.DrawGray(batch, font.medium, "+" + techs[z].attack_bonus, new Vector2(192, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color);
                            font.DrawGray(batch, font.medium, techs[z].element, new Vector2(240, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color);
                            font.DrawGray(batch, font.medium, "" + techs[z].level, new Vector2(304, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color);
                        }
                        // The last column shows progress as current_xp / needed_xp below level 6
                        // and MAX from level 6 up.
                        if (techs[z].level < 6)
                        { batch.DrawString(font.medium, techs[z].current_xp + "/" + techs[z].needed_xp, new Vector2(368, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color); }
                        else
                        { batch.DrawString(font.medium, techs[z].current_xp + "/MAX", new Vector2(368, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color); }
                    }
                }

                // The description reads from the filtered list, so the cursor must not pass its
                // count, which the Down limit in Update enforces.
                if (pos[0].Y <= techs.Count-1)
                { batch.DrawString(font.medium, techs[(int)pos[0].Y].description, new Vector2(32, 32), font.color); }
                cursor.Draw(batch, 128, 32, new Vector2(24, 96 + 32 * pos[0].Y-352*(int)(pos[0].Y/11)));

                if (layer == 1)
                {
                    foreach (Player p in players)
                    {
                        font.Draw(batch, font.small, 448+192*(p.party_slot/4), 64 + 96 * p.party_slot-384*(p.party_slot/4), p.name, font.color);
                        font.Draw(batch, font.small, 448 + 192 * (p.party_slot / 4), 80 + 96 * p.party_slot - 384 * (p.party_slot / 4), "Vp: " + p.hp + " / " + p.max_hp, font.color);
                        font.Draw(batch, font.small, 448 + 192 * (p.party_slot / 4), 96 + 96 * p.party_slot - 384 * (p.party_slot / 4), "Sp: " + p.mp + " / " + p.max_mp, font.color);
                        font.Draw(batch, font.small, 448 + 192 * (p.party_slot / 4), 112 + 96 * p.party_slot - 384 * (p.party_slot / 4), "Lv: " + p.level, font.color);

                        int i = 0;
                        foreach (StatusEffect s in p.statuses)
                        {
                            if (s.isInUse)
                            {
                                s.Draw(batch, s.animation_tex_walk, new Vector2(448 + 192 * (p.party_slot / 4) + 32 * i, 128 + 96 * p.party_slot - 384 * (p.party_slot / 4)));
                                i++;
                            }
                        }
                    }
                    // Target cursor over the party grid drawn from x = 448, indexed by pos[1].Y.
                    cursor.Draw(batch, 128, 64, new Vector2(448 + 192 * (int)(pos[1].Y / 4), 64 + 96 * (pos[1].Y) - 384 * (int)(pos[1].Y / 4)));
                }
            }
            // Magicks follows the Techs layout but filters by level: only magicks whose
            // level_required is at most the caster's level are listed, the same filter Update
            // applies before using magicks[pos[0].Y]. For a caster at level 7, a magick needing 8
            // is hidden and the rows after it move up.
            if (current_state == Menu.MenuState.Magicks)
            {
                if (layer == 0)
                {
                    font.Draw(batch, font.medium, 320, 64, players[(int)pos[0].X].name, font.color);
                    font.Draw(batch, font.medium, 320, 96, "Vp: " + players[(int)pos[0].X].hp + " / " + players[(int)pos[0].X].max_hp, font.color);
                    font.Draw(batch, font.medium, 320, 128, "Sp: " + players[(int)pos[0].X].mp + " / " + players[(int)pos[0].X].max_mp, font.color);
                    font.Draw(batch, font.medium, 320, 160, "Lv: " + players[(int)pos[0].X].level, font.color);
                }

                // FILTER MAGICKS BASED ON PLAYER LEVEL
                magicks = magicks.FindAll(delegate(Magick m1) { return m1.level_required <= players[(int)pos[0].X].level; });

                int z = 0;
                Color color = new Color(100, 100, 100);
                // Sort item page based on item list pos and using grids of 11
                int round_y = 0;
                if (pos[0].Y > 10)
                    round_y = 1;
                if (pos[0].Y > 21)
                    round_y = 2;
                if (pos[0].Y > 32)
                    round_y = 3;
                int round_y_page = 11 * round_y;

                // Rows are drawn like Techs, without the level and experience columns.
                for (z = round_y_page; z <= round_y_page + 10; z++)
                {
                    if (z < magicks.Count)
                    {
                        color = font.color;
                        if (magicks[z].for_menu == true)
                        {
                            font.Draw(batch, font.medium, magicks[z].name, new Vector2(32, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color, 13);
                            font.Draw(batch, font.medium, "" + magicks[z].sp_consumption, new Vector2(160, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color);
                            font.Draw(batch, font.medium, "+" + magicks[z].attack_bonus, new Vector2(192, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color);
                            font.Draw(batch, font.medium, magicks[z].element, new Vector2(240, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color);
                        }
                        if (magicks[z].for_menu == false)
                        {
                            font.DrawGray(batch, font.medium, magicks[z].name, new Vector2(32, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color, 13);
                            font.DrawGray(batch, font.medium, "" + magicks[z].sp_consumption, new Vector2(160, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color);
                            font.DrawGray(batch, font.medium, "+" + magicks[z].attack_bonus, new Vector2(192, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color);
                            font.DrawGray(batch, font.medium, magicks[z].element, new Vector2(240, 96 + 32 * (z - (11 * (round_y))) - 384 * (int)(pos[1].Y / 11)), color);
                        }
                    }
                }

                // Description of the selected magick, bounded by the filtered count.
                if (pos[0].Y <= magicks.Count-1)
                { batch.DrawString(font.medium, magicks[(int)pos[0].Y].description, new Vector2(32, 32), font.color); }
                cursor.Draw(batch, 128, 32, new Vector2(24, 96 + 32 * pos[0].Y-352*(int)(pos[0].Y/11)));

                if (layer == 1)
                {
                    foreach (Player p in players)
                    {
                        font.Draw(batch, font.small, 320 + 192 * (p.party_slot / 4), 64 + 96 * p.party_slot - 384 * (p.party_slot / 4), p.name, font.color);
                        font.Draw(batch, font.small, 320 + 192 * (p.party_slot / 4), 80 + 96 * p.party_slot - 384 * (p.party_slot / 4), "Vp: " + p.hp + " / " + p.max_hp, font.color);
                        font.Draw(batch, font.small, 320 + 192 * (p.party_slot / 4), 96 + 96 * p.party_slot - 384 * (p.party_slot / 4), "Sp: " + p.mp + " / " + p.max_mp, font.color);
                        font.Draw(batch, font.small, 320 + 192 * (p.party_slot / 4), 112 + 96 * p.party_slot - 384 * (p.party_slot / 4), "Lv: " + p.level, font.color);

                        int i = 0;
                        foreach (StatusEffect s in p.statuses)
                        {
                            if (s.isInUse)
                            {
                                s.Draw(batch, s.animation_tex_walk, new Vector2(320 + 192 * (p.party_slot/4) + 32 * i, 128 + 96 * p.party_slot - 384 * (p.party_slot / 4)));
                                i++;
                            }
                        }
                    }
                    // Target cursor for the layer 1 member choice, stepping through the same
                    // four-per-column grid.
                    cursor.Draw(batch, 128, 64, new Vector2(304+192*(int)(pos[1].Y / 4), 64 + 96 * pos[1].Y - 384 * (int)(pos[1].Y / 4)));
                }
            }
            // The save screen lists four slots 96 pixels apart, matching Update's Save limit of 3
            // and the cursor at 64 + 96 * Y.
            if (current_state == MenuState.Save)
            {
                // Draw Save Files
                for (int i = 0; i <= 3; i++)
                {
                    // A slot counts as filled only when its SaveFile exists and has at least one
                    // player; otherwise it shows an empty label and 0:0:0.
                    if (files[i] != null && files[i].players != null && files[i].players.Count > 0)
                    {
                        // Draw players with faces
                        int x = 0;
                        // Faces of the saved party run left to right 64 pixels apart; the saved
                        // time uses the same millisecond division as the Hub clock.
                        foreach (Player p in files[i].players)
                        {
                            batch.Draw(window.face_tex, new Rectangle(64 + 64 * x, 64 + 96 * i, 64, 64), window.face_source[p.name], Color.White);
                            x++;
                        }
                        // Draw total time played
                        font.Draw(batch, font.large, 352, 64 + 96 * i, files[i].hoursSaved / 3600000 + ":" + files[i].minutesSaved / 60000 + ":" + files[i].secondsSaved/1000, font.color);
                    }
                    else
                    {
                        font.Draw(batch, font.large, "--Empty File--", new Vector2(64, 64 + 96 * i));
                        font.Draw(batch, font.large, 352, 64 + 96 * i, "0:0:0", font.color);
                    }
                }
                cursor.Draw(batch, 400, 64, new Vector2(56, 64 + 96 * pos[0].Y));
            }
            // Config shows which page pos[0].X selects (0 position, 1 size) and whether layer 1,
            // where the arrows change screen, is active.
            if (current_state == MenuState.Config)
            {
                // SCREEN POS CONFIG
                if (pos[0].X == 0)
                {
                    if (layer == 0)
                    {
                        font.Draw(batch, font.xLarge, "Screen Pos", new Vector2(128, 160));
                        font.Draw(batch, font.large, "Press Enter to Activate", new Vector2(192, 256));
                    }
                    if (layer == 1)
                    {
                        font.Draw(batch, font.xLarge, "Screen Pos", new Vector2(128, 160));
                        font.Draw(batch, font.large, "Adjust With Directionals", new Vector2(192, 256));
                    }
                }
                // SCREEN SIZE CONFIG
                if (pos[0].X == 1)
                {
                    if (layer == 0)
                    {
                        font.Draw(batch, font.xLarge, "Screen Size", new Vector2(128, 160));
                        font.Draw(batch, font.large, "Press Enter to Activate", new Vector2(192, 256));
                    }
                    if (layer == 1)
                    {
                        font.Draw(batch, font.xLarge, "Screen Size", new Vector2(128, 160));
                        font.Draw(batch, font.large, "Adjust With Directionals", new Vector2(192, 256));
                    }
                }
            }
        }
    }
}
