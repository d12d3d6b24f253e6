/*
 * Runs one in-game shop screen of three kinds: an item store, an equipment store, or a guild board
 * where quests are turned in. Each constructor fills only the list for its kind, and the guild
 * constructor also registers new quest names in the game's main quest list. Each frame, Update
 * reads keyboard and gamepad input behind a millisecond cooldown. It moves the row cursor in
 * pos.Y, switches between buying and selling, and on confirm calls Buy, Sell, or Complete and then
 * ResolveItems to change the caller's inventory and gold. Draw shows the same lists in pages of
 * eleven rows, with a cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using StarCross;

namespace TEA
{
    public class Shop
    {
        /// <summary>
        /// Left or right switches between these two states, but only for item and equipment shops.
        /// A guild stays at the default, Buying.
        /// </summary>
        public enum GameState { Buying, Selling }
        public string[] item_handles;
        /// <summary>
        /// Filled only when sell_type is 0. It holds the shop's stock, which is separate from the
        /// player's inventory passed into Update and Draw.
        /// </summary>
        public List<Item> items;
        public string[] equip_handles;
        /// <summary>
        /// Filled only when sell_type is 1.
        /// </summary>
        public List<Equip> equips;
        public string[] quest_handles;
        /// <summary>
        /// Filled only by the guild constructor. These Quest objects are separate from the main
        /// quest list, and Update copies their isDone flags from it.
        /// </summary>
        public List<Quest> quests;
        /// <summary>
        /// Chooses which list is filled and which branch Update and Draw take. Lists for the other
        /// kinds stay null.
        /// </summary>
        public int sell_type;
        /// <summary>
        /// Only Y is used. It is the index of the highlighted row in whichever list is active.
        /// </summary>
        public Vector2 pos;
        /// <summary>
        /// Input cooldown in milliseconds. No input is read until it reaches 0. It is set to 150
        /// after a cursor move and to 250 after a state switch or a transaction.
        /// </summary>
        public int timer;
        public string sell_sound;
        public string buy_sound;
        public GameState current_state;

        /// <summary>
        /// Builds one Item (type 0) or one Equip (type 1) for each handle in supplies. Any other
        /// type creates no list.
        /// </summary>
        public Shop(int type, params string[] supplies)
        {
            sell_type = type;
            // For the first 300 ms after construction, Update reads no input.
            timer = 300;
            if (type == 0)
            {
                items = new List<Item>();
                foreach (string item_handle in supplies)
                {
                    items.Add(new Item(item_handle));
                }
            }
            if (type == 1)
            {
                equips = new List<Equip>();
                foreach (string equip_handle in supplies)
                {
                    equips.Add(new Equip(equip_handle));
                }
            }
            //sell_type == 2 is Guild. See below

            pos = new Vector2(); // sets position to cursor position (0, 0);
        }

        /// <summary>
        /// Guild constructor. Every handle becomes a local Quest, and handles whose name is not yet
        /// in main_quests are also appended there. If supplies repeats a handle, the first copy is
        /// added to main_quests and the second is then found, so the main list gets only one. The
        /// local list still gets both.
        /// </summary>
        public Shop(ref List<Quest> main_quests, params string[] supplies)
        {
            sell_type = 2; // uses the Guild constructor
            timer = 300;
            quests = new List<Quest>();

            // pos is not set in this constructor, so it stays at its default of (0, 0).
            bool exists;
            //adds unique Quest handles to the main list
            foreach (string quest_handle in supplies)
            {
                quests.Add(new Quest(quest_handle));
                exists = false;

                // checks for any exisitng quest in the main list
                // keeps it out of a save file or new game
                foreach(Quest q in main_quests)
                {
                    // Compares each existing quest's name with the raw handle string.
                    if(q.name == quest_handle)
                    {
                        exists = true;
                    }
                }
                if(!exists)
                    main_quests.Add(new Quest(quest_handle));
            }
        }

        public void Update(GameTime gametime, PlayerIndex pIndex, Sound sound, List<Item> main_items, List<Equip> main_equips, List<Quest> main_quests, Item_Handler item_handler, Equipment_Handler equip_handler, QuestHandler quest_handler, Menu menu, List<Player> players)
        {
            //handles controls and other stuff for Shops
            // sell_type
            //0 = regular items
            //1 = equips
            //2 = Guild/Quests

            // current_state
            //0 = buying
            //1 = selling

            KeyboardState ks = Keyboard.GetState();
            GamePadState gps = GamePad.GetState(pIndex);

            // Completion is recorded on the main list's Quest objects (see Complete). Copying
            // isDone by name each frame lets the guild's own copies show it from the next frame
            // on.
            if(sell_type == 2)
            {
                // updates quest completion status
                foreach(Quest q in quests)
                {
                    foreach(Quest m in main_quests)
                    {
                        if(q.name == m.name)
                        {
                            q.isDone = m.isDone;
                        }
                    }
                }
            }

            // limits selling list to current inventory
            if (current_state == GameState.Selling)
            {
                // FindAll returns a new list holding the same objects. The selling cursor indexes
                // this filtered view, while quantity changes made through it still reach the
                // caller's inventory. Reassigning the parameter changes only this call's view.
                main_items = main_items.FindAll((Item i1) => i1.quantity > 0 && !i1.key_item);
                main_equips = main_equips.FindAll((Equip i1) => i1.quantity > 0);
            }

            timer -= gametime.ElapsedGameTime.Milliseconds;
            // Clamping at 0 is what allows the timer == 0 check below to pass.
            if (timer <= 0)
                timer = 0;

            //only update if timer is 0
            if (timer == 0)
            {
                // Moving up stops at row 0 and does not wrap.
                if (ks.IsKeyDown(Keys.Up) || gps.DPad.Up == ButtonState.Pressed || gps.ThumbSticks.Left.Y > 0.5f)
                {
                    pos.Y--;
                    timer = 150;

                    if (pos.Y < 0)
                    {
                        pos.Y = 0;
                    }

                    sound.PlaySfx("cursor");
                    timer = 150;
                }
                // Moving down wraps to the top after the last row. For example, with 5 entries,
                // pos.Y goes 4 → 5 → 0. Each kind and state checks against its own list.
                if (ks.IsKeyDown(Keys.Down) || gps.DPad.Down == ButtonState.Pressed || gps.ThumbSticks.Left.Y < -0.5f)
                {
                    pos.Y++;
                    timer = 150;
                    // the end of a list check

                    //items
                    if (sell_type == 0)
                    {
                        if(current_state == GameState.Buying && pos.Y >= items.Count)
                        {
                            pos.Y = 0;
                        }

                        if (current_state == GameState.Selling && pos.Y >= main_items.Count)
                        {
                            pos.Y = 0;
                        }
                    }
                    //equips
                    if (sell_type == 1)
                    {
                        if (current_state == GameState.Buying && pos.Y >= equips.Count)
                        {
                            pos.Y = 0;
                        }

                        if (current_state == GameState.Selling && pos.Y >= main_equips.Count)
                        {
                            pos.Y = 0;
                        }
                    }
                    //quests
                    if (sell_type == 2 && pos.Y >= quests.Count)
                    {
                        pos.Y = 0;
                    }

                    sound.PlaySfx("cursor");
                    timer = 150;
                }
                // Left and right do the same thing: switch between Buying and Selling. pos.Y goes
                // back to 0 because the two lists can differ in length.
                if (ks.IsKeyDown(Keys.Right) || gps.DPad.Right == ButtonState.Pressed || ks.IsKeyDown(Keys.Left) || gps.DPad.Left == ButtonState.Pressed)
                {
                    if (sell_type == 0 || sell_type == 1)
                    {
                        bool state_change = false;

                        // state_change stops the second check from switching straight back in the
                        // same frame. Without it, Buying would become Selling and then Buying
                        // again.
                        if (current_state == GameState.Buying && !state_change)
                        {
                            current_state = GameState.Selling;
                            state_change = true;
                            pos.Y = 0;
                        }
                        if (current_state == GameState.Selling && !state_change)
                        {
                            current_state = GameState.Buying;
                            state_change = true;
                            pos.Y = 0;
                        }
                        timer = 250;
                        sound.PlaySfx("cursor");
                    }
                }

                if (ks.IsKeyDown(Keys.Enter) || gps.Buttons.A == ButtonState.Pressed)
                {
                    if (sell_type == 0)
                    {
                        // Buying needs the price to be no more than the current gold. Buy itself
                        // does not check this.
                        if (current_state == GameState.Buying && items[(int)pos.Y].price_buy <= menu.gold)
                        {
                            main_items = Buy(items[(int)pos.Y].name, (int)pos.Y, main_items, item_handler, ref menu.gold);
                            sound.PlaySfx("decision");
                            timer = 250;
                        }
                        // These checks protect the filtered inventory index: the list must be
                        // non-empty, pos.Y must be inside it, and there must be stock left.
                        if (current_state == GameState.Selling && main_items.Count > 0 && pos.Y < main_items.Count && main_items[(int)pos.Y].quantity > 0)
                        {
                            main_items = Sell("", (int)pos.Y, main_items, item_handler, ref menu.gold);
                            sound.PlaySfx("decision");
                            timer = 250;
                        }
                    }
                    if (sell_type == 1)
                    {
                        if (current_state == GameState.Buying && equips[(int)pos.Y].price_buy <= menu.gold)
                        {
                            main_equips = Buy(equips[(int)pos.Y].name, (int)pos.Y, main_equips, equip_handler, ref menu.gold);
                            sound.PlaySfx("decision");
                            timer = 250;
                        }
                        if (current_state == GameState.Selling && main_equips.Count > 0 && pos.Y < main_equips.Count && main_equips[(int)pos.Y].quantity > 0)
                        {
                            main_equips = Sell("", (int)pos.Y, main_equips, equip_handler, ref menu.gold);
                            sound.PlaySfx("decision");
                            timer = 250;
                        }
                    }
                    // Tries every inventory item against the selected quest. A quest is turned in
                    // when an item with the required name has at least numRequired units.
                    if(sell_type == 2)
                    {
                        foreach (Item i in main_items)
                        {
                            if (quests[(int)pos.Y].itemRequired == i.name && quests[(int)pos.Y].numRequired <= i.quantity)
                            {
                                // A quest can be turned in if it is still open, or at any time if
                                // it is repeatable.
                                if (!quests[(int)pos.Y].isDone || quests[(int)pos.Y].repeatable)
                                {
                                    // Guild rank goes up only the first time a quest is finished.
                                    // Repeating a finished quest gives rewards but no rank.
                                    if(!quests[(int)pos.Y].isDone)
                                        menu.guildRank++;
                                    main_quests = Complete(quests[(int)pos.Y].name, (int)pos.Y, main_quests, menu);
                                    // Runs after Complete. It takes the required units away and
                                    // then adds the quest's rewards.
                                    main_items = ResolveItems(quests[(int)pos.Y].itemRequired, quests[(int)pos.Y], (int)pos.Y, main_items, main_equips, item_handler, equip_handler, quests[(int)pos.Y].numRequired);
                                    sound.PlaySfx("decision");
                                    timer = 250;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the list for the current kind and state. Selling views are filtered the same way
        /// Update filters them, so each drawn row matches the index Sell uses.
        /// </summary>
        public void Draw(SpriteBatch batch, GameTime gametime, Font font, Menu menu, Cursor cursor, List<Item> main_items, List<Equip> main_equips, List<Player> players)
        {
            //menu.tex = item description BG
            //cursor.tex = cursor

            //sets page based on how far down the player is in the items
            int page = 0;
            // Each page holds 11 rows, indexes 0–10, 11–21, and so on. The thresholds give page =
            // pos.Y / 11 up to page 8. For example, pos.Y = 23 gives page 2.
            if (pos.Y > 10)
                page = 1;
            if (pos.Y > 21)
                page = 2;
            if (pos.Y > 32)
                page = 3;
            if (pos.Y > 43)
                page = 4;
            if (pos.Y > 54)
                page = 5;
            if (pos.Y > 65)
                page = 6;
            if (pos.Y > 76)
                page = 7;
            if (pos.Y > 87)
                page = 8;
            // spot is the first index shown on the page, for example 22 on page 2. The loop draws
            // spot to spot + 10, and row x is drawn at y = 96 + 32 * (x - spot).
            int spot = 11 * page;
            if (sell_type == 0)
            {
                batch.Draw(menu.tex, new Rectangle(0, 0, 640, 480), Color.White);
                font.Draw(batch, font.medium, "Currency: " + menu.gold, new Vector2(416, 48));
                if (current_state == GameState.Buying)
                {
                    font.Draw(batch, font.medium, "BUY", new Vector2(32, 32));

                    if (pos.Y < items.Count)
                    {
                        font.Draw(batch, font.medium, items[(int)pos.Y].description ?? "", new Vector2(96, 32));
                    }

                    for (int x = spot; x <= spot + 10; x++)
                    {
                        if (x < items.Count)
                        {
                            font.Draw(batch, font.medium, items[x].name, new Vector2(32, 96 + (32 * (x - (11 * page)))), 15);

                            // Finds the player's entry with the same name and shows the first
                            // match's quantity. This requires every stocked item to have an entry
                            // in main_items, or temp_list[0] throws.
                            List<Item> temp_list = main_items.FindAll((Item i1) => i1.name == items[x].name);
                            font.Draw(batch, font.medium, "Owned: " + temp_list[0].quantity, new Vector2(192, 96 + (32 * (x - (11 * page)))));

                            font.Draw(batch, font.medium, "Price: " + items[x].price_buy, new Vector2(320, 96 + (32 * (x - (11 * page)))));
                        }
                    }
                }
                if (current_state == GameState.Selling)
                {
                    font.Draw(batch, font.medium, "SELL", new Vector2(32, 32));
                    // Applies the same filter as Update (stock above zero and not a key item), so
                    // the drawn rows match the index used when selling.
                    main_items = main_items.FindAll(i1 => i1.quantity > 0 && !i1.key_item);
                    if (main_items.Count > 0 && pos.Y < main_items.Count)
                        font.Draw(batch, font.medium, main_items[(int)pos.Y].description ?? "", new Vector2(96, 32));

                    for (int x = spot; x <= spot + 10; x++)
                    {
                        if (x < main_items.Count)
                        {
                            font.Draw(batch, font.medium, main_items[x].name, new Vector2(32, 96 + (32 * (x - (11 * page)))), 15);

                            List<Item> temp_list = main_items.FindAll((Item i1) => i1.name == main_items[x].name);
                            font.Draw(batch, font.medium, "Owned: " + temp_list[0].quantity, new Vector2(192, 96 + (32 * (x - (11 * page)))));

                            font.Draw(batch, font.medium, "Price: " + main_items[x].price_sell, new Vector2(320, 96 + (32 * (x - (11 * page)))));
                        }
                    }
                }
            }
            if (sell_type == 1)
            {
                batch.Draw(menu.tex, new Rectangle(0, 0, 640, 480), Color.White);
                font.Draw(batch, font.medium, "Currency: " + menu.gold, new Vector2(416, 48));
                if (current_state == GameState.Buying)
                {
                    font.Draw(batch, font.medium, "BUY", new Vector2(32, 32));

                    font.Draw(batch, font.medium, equips[(int)pos.Y].description ?? "", new Vector2(96, 32));

                    for (int x = spot; x <= spot + 10; x++)
                    {
                        if (x < equips.Count)
                        {
                            font.Draw(batch, font.medium, equips[x].name, new Vector2(32, 96 + (32 * (x - (11 * page)))), 15);

                            List<Equip> temp_list = main_equips.FindAll((Equip i1) => i1.name == equips[x].name);
                            font.Draw(batch, font.medium, "Owned: " + temp_list[0].quantity, new Vector2(192, 96 + (32 * (x - (11 * page)))));

                            // Equipment rows have an extra column, who_can_use, so the price moves
                            // to x = 480.
                            font.Draw(batch, font.medium, equips[x].who_can_use ?? "", new Vector2(320, 96 + (32 * (x - (11 * page)))));

                            font.Draw(batch, font.medium, "Price: " + equips[x].price_buy, new Vector2(480, 96 + (32 * (x - (11 * page)))));
                        }
                    }
                }
                if (current_state == GameState.Selling)
                {
                    font.Draw(batch, font.medium, "SELL", new Vector2(32, 32));

                    // Hides equipment the player has none of, matching Update's selling filter.
                    main_equips = main_equips.FindAll(i1 => i1.quantity > 0);

                    if (main_equips.Count > 0 && pos.Y < main_equips.Count)
                        font.Draw(batch, font.medium, main_equips[(int)pos.Y].description ?? "", new Vector2(96, 32));

                    for (int x = spot; x <= spot + 10; x++)
                    {
                        if (x < main_equips.Count)
                        {
                            font.Draw(batch, font.medium, main_equips[x].name, new Vector2(32, 96 + (32 * (x - (11 * page)))), 15);

                            List<Equip> temp_list = main_equips.FindAll((Equip i1) => i1.name == main_equips[x].name);
                            font.Draw(batch, font.medium, "Owned: " + temp_list[0].quantity, new Vector2(192, 96 + (32 * (x - (11 * page)))));

                            font.Draw(batch, font.medium, main_equips[x].who_can_use ?? "", new Vector2(320, 96 + (32 * (x - (11 * page)))));

                            font.Draw(batch, font.medium, "Price: " + main_equips[x].price_sell, new Vector2(480, 96 + (32 * (x - (11 * page)))));
                        }
                    }
                }
            }

            if (sell_type == 2)
            {
                //also draws the desc
                //use font.medium as default

                //frame the items
                batch.Draw(menu.tex, new Rectangle(0, 0, 640, 480), Color.White);
                font.Draw(batch, font.medium, "Rank: " + menu.guildRank, new Vector2(512, 432));
                // Shows the selected quest's description in the top line.
                font.Draw(batch, font.medium, quests[(int)pos.Y].description ?? "", new Vector2(32, 32));

                font.Draw(batch, font.medium, "Quest", new Vector2(32, 64));
                font.Draw(batch, font.medium, "Status", new Vector2(192, 64));
                font.Draw(batch, font.medium, "Objective", new Vector2(288, 64));
                font.Draw(batch, font.medium, "Reward", new Vector2(448, 64));

                for (int x = spot; x <= spot + 10; x++)
                {
                    if (x < quests.Count)
                    {
                        font.Draw(batch, font.medium, quests[x].name, new Vector2(32, 96 + (32 * (x - (11 * page)))));

                        // Open quests show "Progress". Finished repeatable quests show "Finished"
                        // normally, and finished one-time quests show it in gray.
                        if (!quests[x].isDone)
                        {
                            font.Draw(batch, font.medium, "Progress", new Vector2(192, 96 + (32 * (x - (11 * page)))));
                        }
                        if (quests[x].isDone)
                        {
                            if (quests[x].repeatable)
                                font.Draw(batch, font.medium, "Finished", new Vector2(192, 96 + (32 * (x - (11 * page)))));
                            else
                                font.DrawGray(batch, font.medium, "Finished", new Vector2(192, 96 + (32 * (x - (11 * page)))), Color.White);
                        }

                        // The objective is shown as the required item's name, then "x", then the
                        // count.
                        font.Draw(batch, font.medium, quests[x].itemRequired + "x" + quests[x].numRequired, new Vector2(288, 96 + (32 * (x - (11 * page)))));

                        // Item and equip rewards share the same reward column, so a quest with
                        // both draws them on top of each other.
                        if (quests[x].rewardItem != null && quests[x].rewardItem != "")
                            font.Draw(batch, font.medium, quests[x].rewardItem + "x" + quests[x].rewardQuantity, new Vector2(448, 96 + (32 * (x - (11 * page)))));
                        if (quests[x].rewardEquip != null && quests[x].rewardEquip != "")
                            font.Draw(batch, font.medium, quests[x].rewardEquip + "x" + quests[x].rewardQuantity, new Vector2(448, 96 + (32 * (x - (11 * page)))));
                    }
                }
            }
            // draw the cursor
            cursor.Draw(batch, 256, 32, new Vector2(30, 96 + (32 * pos.Y) - (((int)pos.Y / 11) * 352)));
        }
        //can't sell quest items
        public List<Item> Buy(string item_name, int x, List<Item> main_items, Item_Handler handler, ref int gems)
        {
            // x indexes the shop's stock list, which sets the price. One unit is added to the
            // player's inventory through the handler.
            handler.Add(item_name, 1, main_items);
            gems = gems - items[x].price_buy;
            return main_items;
        }

        public List<Item> Sell(string item_name, int x, List<Item> main_items, Item_Handler handler, ref int gems)
        {
            // x indexes the filtered inventory from Update. Taking one unit away and adding
            // price_sell to gold completes the sale.
            main_items[x].quantity--;
            gems = gems + main_items[x].price_sell;
            return main_items;
        }

        public List<Equip> Buy(string item_name, int x, List<Equip> main_equips, Equipment_Handler handler, ref int gems)
        {
            // Same as the item Buy, for equipment: one unit is added, and gold drops by the stock
            // entry's price_buy.
            handler.Add(main_equips, item_name, 1);
            gems = gems - equips[x].price_buy;
            return main_equips;
        }

        public List<Equip> Sell(string item_name, int x, List<Equip> main_equips, Equipment_Handler handler, ref int gems)
        {
            // x indexes the filtered equipment list. One unit is taken away and price_sell is
            // added to gold.
            main_equips[x].quantity--;
            gems = gems + main_equips[x].price_sell;
            return main_equips;
        }

        /// <summary>
        /// Sets isDone on every quest in the main list with that name that is still open. Quests
        /// already finished are left unchanged, and the same list is returned.
        /// </summary>
        public List<Quest> Complete(string quest_name, int x, List<Quest> main_quests, Menu menu)
        { 
            //assigns stuff
            // quest_name = what quest you are completing 
            // x = index of the quest; used for ResolveItems
            // main_quests = the quest list
            foreach(Quest q in main_quests)
            {
                if (q.name == quest_name && !q.isDone)
                {
                    q.isDone = true;
                }
            }
            return main_quests;
        }

        /// <summary>
        /// Takes take_away units from every inventory item named item_name, then adds any item or
        /// equip reward in rewardQuantity units. For example, a quest needing 3 units turns 5 owned
        /// into 2 before the reward is added.
        /// </summary>
        public List<Item> ResolveItems(string item_name, Quest quest, int x, List<Item> main_items, List<Equip> main_equips, Item_Handler item_handler, Equipment_Handler equipment_handler, int take_away)
        {
            //assigns items after checks have been done
            foreach (Item i in main_items)
            {
                if (i.name == item_name)
                {
                    i.quantity -= take_away;
                }
            }

            // checks to see if the quest rewards anything
            if (quest.rewardItem != "")
            {
                item_handler.Add(quest.rewardItem, quest.rewardQuantity, main_items);
            }
            if(quest.rewardEquip != "")
            {
                equipment_handler.Add(main_equips, quest.rewardEquip, quest.rewardQuantity);
            }

            return main_items;
        }
    }
}
