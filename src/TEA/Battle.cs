/*
 * Runs one turn-based fight between a party and a list of enemies. The caller drives it each frame
 * through Update and then Draw, passing the same lists to both. In transit, every fighter's gauge
 * fills by move speed; a full gauge first applies status hp or mp drift and then hands the turn to
 * the player menu or to a random enemy move. Player input walks a command menu, the item, tech and
 * magick lists and a target row, and the chosen action's Attack or Use returns the number later
 * drawn as damage. fight_scene_timer holds the animation window that blocks new turns, and timer
 * debounces input. Knocking out every enemy pays rewards once and pages through level results
 * until done is set, while a full party knockout moves the caller's state to game over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using StarCross;

namespace TEA
{
    /// <summary>
    /// Keeps all fight state in fields so it survives between frames: Update changes it and Draw
    /// only reads it back, so both must get the same players, enemies and lists each frame or the
    /// stored indexes point at different entries.
    /// </summary>
    public class Battle
    {
        public enum BattleType
        {
            boss,
            standard
        };

        /// <summary>
        /// Selects which panel takes input. main is the six-entry command menu, the three list
        /// states pick an entry, and target_select picks a row and a column, where row 0 is the
        /// enemies and row 1 the party.
        /// </summary>
        public enum MenuState
        {
            main,
            items,
            techs,
            magicks,
            target_select
        };

        /// <summary>
        /// transit fills gauges and applies status drift; player and enemy hold one fighter's turn,
        /// named by active_turn_slot; win and run show the result screen until Enter closes it; end
        /// switches the caller's state to game over.
        /// </summary>
        public enum BattleState
        {
            player,
            enemy,
            transit,
            end,
            win,
            run
        };

        /// <summary>
        /// Cursor positions. pos[0] is the live menu cursor, with Y as the menu row or list index
        /// and X as the target column. pos[2].Y keeps the list index picked before target selection
        /// overwrote pos[0].Y, and pos[2].X is the player page on the result screen. pos[1].Y only
        /// shifts drawing offsets.
        /// </summary>
        public Vector2[] pos = new Vector2[3];
        /// <summary>
        /// ground_pos is both where the scene model is placed and the point every fighter view
        /// looks at. rot.X is the X rotation, in radians, applied to the scene model in Draw.
        /// </summary>
        public Vector3 ground_pos, rot;
        public float aspect_ratio;
        /// <summary>
        /// Input cooldown in milliseconds, counted down each frame and floored at 0. Keys are read
        /// only when it is 0, and each accepted press sets it to 150, 300 or 400 so that a held key
        /// does not repeat on every frame.
        /// </summary>
        protected int timer;
        /// <summary>
        /// Animation window in milliseconds. While it is above 0, no gauge fills and no new action
        /// starts; Draw shows effects while it is above 500 and damage numbers once it is below
        /// 500.
        /// </summary>
        public int fight_scene_timer;
        /// <summary>
        /// Index into pos for the cursor that the arrow keys move; Draw adds a second cursor when
        /// it is 1.
        /// </summary>
        protected int layer;
        /// <summary>
        /// Tells which action the target choice belongs to: Main for a plain attack, Items, Techs
        /// or Magicks, or EnemySkill after an enemy used a skill. Draw reads it to pick which
        /// effect to show.
        /// </summary>
        protected string last_menu;
        /// <summary>
        /// Summed from the defeated enemies once per win and shown on the result screen.
        /// </summary>
        protected int total_exp, total_gold;
        /// <summary>
        /// Names of items dropped in this fight, listed on the result screen.
        /// </summary>
        protected List<string> total_items = new List<string>();
        /// <summary>
        /// Stays set after the first payout so experience, drops and gold are not paid a second
        /// time when the reward loop is reopened for further level-ups.
        /// </summary>
        public bool give_exp_done;
        /// <summary>
        /// Gates the reward loop; Enter clears it again when a player still has enough experience
        /// to level.
        /// </summary>
        protected bool give_rewards_done;
        /// <summary>
        /// Set when the result screen or run screen is closed; Unload has already run by then.
        /// </summary>
        public bool done;
        /// <summary>
        /// Taken from the boss flag; when set, the Run command does nothing.
        /// </summary>
        public bool non_escapable;
        public int type;
        /// <summary>
        /// Last hp or mp change or action result, drawn over each fighter whose animation is Hit or
        /// Helped. A value of 0 is never drawn.
        /// </summary>
        public int damage_header;
        public BattleType battle_type;
        public BattleState battle_state;
        public MenuState battle_menu_state;
        /// <summary>
        /// Each texture or model field pairs with a path field. The constructors only store the
        /// paths, while Draw uses bk_tex, win_tex, menu_tex, battle_cursor_tex, model and sky
        /// directly, so all of them must be set before the first Draw.
        /// </summary>
        public Texture2D bk_tex;
        public string bk_path;
        public Texture2D scenery_tex;
        public Sky sky;
        public string scenery_path;
        public Texture2D win_tex;
        public string win_path;
        public Texture2D menu_tex;
        public string menu_string;
        public Texture2D battle_cursor_tex ;
        public string battle_cursor_path;
        public Model model;
        public string scene_path;

        /// <summary>
        /// Eye position for every view matrix in Draw.
        /// </summary>
        public Vector3 camera_pos;

        /// <summary>
        /// party_slot of the fighter whose turn it is. It indexes players during a player turn and
        /// enemies during an enemy turn, so each slot must equal that fighter's position in its
        /// list.
        /// </summary>
        public int active_turn_slot;
        /// <summary>
        /// Makes the status countdown run only once per turn: it is cleared while in transit and
        /// set on the first frame of the next turn.
        /// </summary>
        public bool statusDone = false;
        /// <summary>
        /// Turn gauges indexed by party_slot, so slots must stay within 0..7. A fighter acts when
        /// its gauge reaches max_turn_timer, and the gauge goes back to 0 when the turn ends.
        /// </summary>
        public float[] player_turn_timer = new float[8];
        public float[] enemy_turn_timer = new float[8];
        public float max_turn_timer = 100.0f;

        public string old_music;

        public int musicType=0;

        /// <summary>
        /// Stores the asset paths and starts in transit so that gauges fill before anyone acts.
        /// aspect_ratio comes from the viewport; for example, 640 by 480 gives about 1.333. boss
        /// becomes non_escapable.
        /// </summary>
        public Battle(bool boss, string path, string scene_path, string win, string menu, string curs, GraphicsDevice device)
        {

            aspect_ratio = (float)device.Viewport.Width / device.Viewport.Height;
            rot.X = -1.575f;
            rot.Y = 0.0f;
            camera_pos = new Vector3(0f, 160f, 256f);
            bk_path = path;
            scenery_path = scene_path;
            win_path = win;
            menu_string = menu;
            battle_cursor_path = curs;
            battle_state = BattleState.transit;
            non_escapable = boss;
            // The result screen starts on the first player's page.
            pos[2].X = 0f;
            ground_pos = Vector3.Zero;
            done = false;
            total_exp = 0;
            total_gold = 0;
        }
        /// <summary>
        /// Same setup as the other constructor, plus musicType.
        /// </summary>
        public Battle(int music_type, bool boss, string path, string scene_path, string win, string menu, string curs, GraphicsDevice device)
        {

            aspect_ratio = (float)device.Viewport.Width / device.Viewport.Height;
            rot.X = -1.575f;
            rot.Y = 0.0f;
            camera_pos = new Vector3(0f, 160f, 256f);
            bk_path = path;
            scenery_path = scene_path;
            win_path = win;
            menu_string = menu;
            battle_cursor_path = curs;
            battle_state = BattleState.transit;
            non_escapable = boss;
            pos[2].X = 0f;
            ground_pos = Vector3.Zero;
            done = false;
            total_exp = 0;
            total_gold = 0;
            musicType = music_type;
        }

        /// <summary>
        /// Leaves every field at its default. battle_state then holds player, the first member of
        /// BattleState, and the field initializers still allocate pos and both gauge arrays.
        /// </summary>
        public Battle() { }

        ~Battle() { }

        public void Dispose() { }

        /// <summary>
        /// Advances the fight by one frame. The order matters: status totals are rebuilt, the lists
        /// are narrowed for the acting player, the timers count down, gauges fill in transit, the
        /// current side's input or AI runs, and last of all the end states pay rewards or switch to
        /// game over. Changes to players, enemies and list contents go to the caller's objects,
        /// while reassigning items, techs and magicks only narrows this method's own references.
        /// </summary>
        public void Update(GameTime gametime, PlayerIndex pIndex, List<Player> players, List<Enemy> enemies, List<Item> items, List<Tech> techs, List<Magick> magicks, List<StatusEffect> statusEffects, Item_Handler item_handler, ref Main.GameState current_state, Menu menu, Sound sound, GraphicsDevice device)
        {
            // Keyboard and the given pad are read once per frame; every command accepts either
            // one.
            KeyboardState km = Keyboard.GetState();
            GamePadState gp = GamePad.GetState(pIndex);
            // Cleared while gauges fill so that the next turn, on either side, counts its statuses
            // down exactly once.
            if (battle_state == BattleState.transit)
                statusDone = false;
            // Rebuilds each player's bonus and portion totals from zero every frame, so they
            // always match the statuses now in use. For example, two in-use statuses with
            // portionAttack 0.1 and -0.3 give -0.2, and a status switched off drops out on the
            // next frame.
            foreach (Player player in players)
                {
                player.bonusHp = 0;
                player.bonusMp = 0;
                player.bonusAttack = 0;
                player.bonusDefense = 0;
                player.bonusSattack = 0;
                player.bonusSdefense = 0;
                player.bonusMove = 0;
                player.portionHp = 0.0f;
                player.portionMp = 0.0f;
                player.portionAttack = 0.0f;
                player.portionDefense = 0.0f;
                player.portionSattack = 0.0f;
                player.portionSdefense = 0.0f;
                player.portionMove = 0.0f;
                foreach (StatusEffect st in player.statuses)
                                {
                    if (st.isInUse)
                    {
                        player.bonusHp += st.bonusHp;
                        player.bonusMp += st.bonusMp;
                        player.bonusAttack += st.bonusAttack;
                        player.bonusDefense += st.bonusDefense;
                        player.bonusSattack += st.bonusSattack;
                        player.bonusSdefense += st.bonusSdefense;
                        player.bonusMove += st.bonusMove;
                        player.portionHp += st.portionHp;
                        player.portionMp += st.portionMp;
                        player.portionAttack += st.portionAttack;
                        player.portionDefense += st.portionDefense;
                        player.portionSattack += st.portionSattack;
                        player.portionSdefense += st.portionSdefense;
                        player.portionMove += st.portionMove;
                    }
                }
            }
            // Same rebuild for enemies, from their own status lists.
            foreach (Enemy enemy in enemies)
            {
                enemy.bonusHp = 0;
                enemy.bonusMp = 0;
                enemy.bonusAttack = 0;
                enemy.bonusDefense = 0;
                enemy.bonusSattack = 0;
                enemy.bonusSdefense = 0;
                enemy.bonusMove = 0;
                enemy.portionHp = 0.0f;
                enemy.portionMp = 0.0f;
                enemy.portionAttack = 0.0f;
                enemy.portionDefense = 0.0f;
                enemy.portionSattack = 0.0f;
                enemy.portionSdefense = 0.0f;
                enemy.portionMove = 0.0f;
                foreach (StatusEffect st in enemy.statuses)
                {
                    if (st.isInUse)
                    {
                        enemy.bonusHp += st.bonusHp;
                        enemy.bonusMp += st.bonusMp;
                        enemy.bonusAttack += st.bonusAttack;
                        enemy.bonusDefense += st.bonusDefense;
                        enemy.bonusSattack += st.bonusSattack;
                        enemy.bonusSdefense += st.bonusSdefense;
                        enemy.bonusMove += st.bonusMove;
                        enemy.portionHp += st.portionHp;
                        enemy.portionMp += st.portionMp;
                        enemy.portionAttack += st.portionAttack;
                        enemy.portionDefense += st.portionDefense;
                        enemy.portionSattack += st.portionSattack;
                        enemy.portionSdefense += st.portionSdefense;
                        enemy.portionMove += st.portionMove;
                    }
                }
            }
            // Narrows the lists to what the acting player may pick: stocked items usable in
            // battle, techs whose player name matches, and magicks at or under the player's level.
            // Draw applies the same filters, so the index saved in pos[2].Y names the same entry
            // in both methods.
            if (battle_state == BattleState.player)
            {
                items = items.FindAll(i1 => i1.quantity > 0 && i1.for_battle == true);
                techs = techs.FindAll(t1 => t1.player == players[active_turn_slot].name);
                techs = techs.FindAll(t1 => t1.for_battle == true);
                magicks = magicks.FindAll(m1 => m1.level_required <= players[active_turn_slot].level);
                magicks = magicks.FindAll(m1 => m1.for_battle == true);
            }
            // Counts the cooldown down by the frame time and floors it at 0.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
                timer = 0;
            // When the animation window runs out, every tech, magick and enemy skill in these
            // lists is marked not in use, so Draw stops showing its effect.
            fight_scene_timer -= gametime.ElapsedGameTime.Milliseconds;
            if (fight_scene_timer < 0)
            {
                fight_scene_timer = 0;
                foreach (Tech tech in techs)
                    tech.is_in_use = false;
                foreach (Magick magick in magicks)
                    magick.is_in_use = false;
                foreach (Enemy enemy in enemies)
                    foreach (EnemySkill skill in enemy.skills)
                        skill.is_in_use = false;
            }
          
            // knocked_out counts knocked-out members. When it equals the party size, the battle
            // ends in game over. The same count is reused below for enemies, where all of them KO
            // gives a win.
            int knocked_out = 0;
            // New turns and status drift only happen outside an animation window.
            if (fight_scene_timer == 0)
            {
                foreach (Player player in players)
                {
                    // Each fighter falls back to Ready, or to KO if knocked out, before any new
                    // Hit is set this frame.
                    player.animation_handle = "Ready";
                    if (player.bad_status == "KO")
                    {
                        player.animation_handle = "KO";
                        knocked_out++;
                        if (knocked_out == players.Count)
                            battle_state = BattleState.end;
                    }
                    // fight_scene_timer and battle_state are checked again for each player because
                    // an earlier player in the list may already have started a hit animation or a
                    // turn this frame. Later players then wait, so list order breaks ties.
                    if (fight_scene_timer == 0 && battle_state == BattleState.transit && player.bad_status != "KO")
                    {
                        // The gauge gains move_speed + bonusMove + move_speed * portionMove per
                        // Update call, not per millisecond. For example, move_speed 4, bonusMove 1
                        // and portionMove 0.25 add 6 per call, so from 0 the gauge reaches 102 on
                        // the 17th call; it is not clamped at max_turn_timer.
                        if (player_turn_timer[player.party_slot] < max_turn_timer)
                        {
                            player_turn_timer[player.party_slot] += (player.move_speed + player.bonusMove + player.move_speed * player.portionMove);
                        }
                        // When the gauge fills, hp and mp modifiers from statuses are applied once
                        // as a per-turn effect. For example, max_hp 200 with portionHp -0.1 and
                        // bonusHp 0 takes 20 hp. That player is then set to KO if hp drops to zero
                        // or below.
                        if (player_turn_timer[player.party_slot] >= max_turn_timer)
                        {
                            damage_header = 0;
                            player.hp += (player.bonusHp+(int)(player.max_hp * player.portionHp));
                            damage_header = (player.bonusHp + (int)(player.max_hp * player.portionHp));
                            // A KO from drift also empties the gauge, so the turn check just below
                            // cannot open a turn for this player.
                            if (player.hp <= 0)
                            {
                                player.hp = 0;
                                player.bad_status = "KO";
                                player_turn_timer[player.party_slot] = 0.0f;
                            }
                            // Healing from statuses stops at max_hp.
                            if (player.hp > player.max_hp)
                                player.hp = player.max_hp;
                            // A nonzero hp change plays Hit and opens a 1000 ms window. The mp
                            // drift is applied only when hp did not change, so one gauge fill
                            // shows at most one of the two numbers.
                            if (damage_header != 0)
                            {
                                player.animation_handle = "Hit";
                                fight_scene_timer = 1000;
                            }
                            else
                            {
                                player.mp += (player.bonusMp + (int)(player.max_mp * player.portionMp));
                                damage_header = (player.bonusMp + (int)(player.max_mp * player.portionMp));
                                // mp is floored at 0 and capped at max_mp; running out of mp
                                // causes no KO.
                                if (player.mp < 0)
                                {
                                    player.mp = 0;
                                }
                                if (player.mp > player.max_mp)
                                    player.mp = player.max_mp;
                                if (damage_header != 0)
                                {
                                    player.animation_handle = "Hit";
                                    fight_scene_timer = 1000;
                                }
                            }
                        }
                        // A turn is handed over from inside the status loop, for an entry named
                        // Paralyze. If that status is in use, Next(4) gives 0 to 3 and the values
                        // 0, 1 and 2 open the turn, a 3 in 4 chance; otherwise the gauge empties
                        // and the turn is lost. If the status is present but not in use, the turn
                        // opens at once.
                        if (player_turn_timer[player.party_slot] >= max_turn_timer)
                        {
                            foreach (StatusEffect st in player.statuses)
                            {
                                if (st.isInUse && st.name == "Paralyze")
                                {
                                    Random random = new Random();
                                    int r = random.Next(4);
                                    if (r < 3)
                                    {
                                        // Opening a turn sets defend to 1, points active_turn_slot
                                        // at this player, opens the main menu on its first entry
                                        // and sets a 300 ms cooldown before input is read.
                                        player.defend = 1;
                                        battle_state = BattleState.player;
                                        active_turn_slot = player.party_slot;
                                        battle_menu_state = MenuState.main;
                                        last_menu = "Main";
                                        pos[0].Y = 0;
                                        timer = 300;
                                    }
                                    else
                                        player_turn_timer[player.party_slot] = 0.0f;
                                }
                                else if(!st.isInUse && st.name=="Paralyze")
                                {
                                    player.defend = 1;
                                    battle_state = BattleState.player;
                                    active_turn_slot = player.party_slot;
                                    battle_menu_state = MenuState.main;
                                    last_menu = "Main";
                                    pos[0].Y = 0;
                                    timer = 300;
                                }
                            }
                        }
                    }
                }
                knocked_out = 0;
                foreach (Enemy enemy in enemies)
                {
                    enemy.animation_handle = "Ready";
                    if (enemy.bad_status == "KO")
                    {
                        enemy.animation_handle = "KO";
                        knocked_out++;
                        if (knocked_out == enemies.Count)
                            battle_state = BattleState.win;
                    }
                    // Enemies fill their gauges only if no player started a turn or a hit earlier
                    // this frame, because the enemy loop runs after the player loop and checks the
                    // same two values.
                    if (fight_scene_timer == 0 && battle_state == BattleState.transit && enemy.bad_status != "KO")
                    {
                        if (enemy_turn_timer[enemy.party_slot] < max_turn_timer)
                        {
                            enemy_turn_timer[enemy.party_slot] += (enemy.move_speed + enemy.bonusMove + enemy.move_speed * enemy.portionMove);
                        }
                        // Enemy drift follows the same rules as the player drift above, including
                        // KO at 0 hp and the caps at max_hp and max_mp.
                        if (enemy_turn_timer[enemy.party_slot] >= max_turn_timer)
                        {
                            damage_header = 0;
                            enemy.hp += (enemy.bonusHp + (int)(enemy.max_hp * enemy.portionHp));
                            damage_header = (enemy.bonusHp + (int)(enemy.max_hp * enemy.portionHp));
                            if (enemy.hp <= 0)
                            {
                                enemy.hp = 0;
                                enemy.bad_status = "KO";
                                enemy_turn_timer[enemy.party_slot] = 0.0f;
                            }
                            if (enemy.hp > enemy.max_hp)
                                enemy.hp = enemy.max_hp;
                            if (damage_header != 0)
                            {
                                enemy.animation_handle = "Hit";
                                fight_scene_timer = 1000;
                            }
                            else
                            {
                                enemy.mp += (enemy.bonusMp +(int)(enemy.max_mp * enemy.portionMp));
                                damage_header = (enemy.bonusMp + (int)(enemy.max_mp * enemy.portionMp));
                                if (enemy.mp < 0)
                                {
                                    enemy.mp = 0;
                                }
                                if (enemy.mp > enemy.max_mp)
                                    enemy.mp = enemy.max_mp;
                                if (damage_header != 0)
                                {
                                    enemy.animation_handle = "Hit";
                                    fight_scene_timer = 1000;
                                }
                            }
                        }
                        // Enemies follow the same Paralyze rule but open no menu; the enemy branch
                        // below chooses the move. Unlike the player branch, battle_menu_state and
                        // defend are left as they are.
                        if (enemy_turn_timer[enemy.party_slot] >= max_turn_timer)
                        {
                            foreach (StatusEffect st in enemy.statuses)
                            {
                                if (st.isInUse && st.name == "Paralyze")
                                {
                                    Random random = new Random();
                                    int r = random.Next(4);
                                    if (r < 3)
                                    {
                                        battle_state = BattleState.enemy;
                                        active_turn_slot = enemy.party_slot;
                                        last_menu = "Main";
                                    }
                                    else
                                        enemy_turn_timer[enemy.party_slot] = 0.0f;
                                }
                                else if (!st.isInUse && st.name == "Paralyze")
                                {
                                    battle_state = BattleState.enemy;
                                    active_turn_slot = enemy.party_slot;
                                    last_menu = "Main";
                                }
                            }
                        }
                    }
                }
            }
            // On the first frame of a player turn, each in-use status of that player loses one
            // turn and switches off when it reaches 0. numTurns 3 lasts three of that player's
            // turns, a status already at 0 switches off at once, and a negative count never
            // reaches 0 here, so that status stays on.
            if (battle_state == BattleState.player)
            {
                if(statusDone==false)
                {
                    statusDone = true;
                    foreach(StatusEffect status in players[active_turn_slot].statuses)
                    {
                        if(status.isInUse)
                        {
                            if(status.numTurns > 0)
                            {
                                status.numTurns--;
                            }
                            if(status.numTurns == 0)
                                status.isInUse = false;
                        }
                    }
                }
            }
            // Input is read only after the cooldown has expired.
            if (battle_state == BattleState.player)
            {
                if (timer == 0)
                {
                    if (km.IsKeyDown(Keys.Down) || gp.DPad.Down == ButtonState.Pressed || gp.ThumbSticks.Left.Y < -0.5f)
                    {
                        // The cursor moves one step per 150 ms cooldown. Down is clamped to the
                        // current menu. The main menu has 0..5 (Attack, Items, Melee, Chakra,
                        // Guard, Run), target_select has rows 0 for enemies and 1 for the party,
                        // and list menus stop at their last entry. An empty list keeps it at 0.
                        pos[layer].Y++;
                        timer = 150;
                        if (battle_menu_state == MenuState.main && pos[layer].Y > 5)
                            pos[layer].Y = 5;
                        if (battle_menu_state == MenuState.target_select && pos[layer].Y > 1)
                            pos[layer].Y = 1;
                        if (battle_menu_state == MenuState.items && pos[layer].Y > items.Count - 1)
                            pos[layer].Y = items.Count - 1;
                        if (battle_menu_state == MenuState.techs && pos[layer].Y > techs.Count - 1)
                            pos[layer].Y = techs.Count - 1;
                        if (battle_menu_state == MenuState.magicks && pos[layer].Y > magicks.Count - 1)
                            pos[layer].Y = magicks.Count - 1;
                        if (pos[layer].Y < 0)
                            pos[layer].Y = 0;
                    }
                    // Up only needs the lower bound, since Down already keeps the row inside the
                    // current menu.
                    if (km.IsKeyDown(Keys.Up) || gp.DPad.Up == ButtonState.Pressed || gp.ThumbSticks.Left.Y > 0.5f)
                    {
                        pos[layer].Y--;
                        timer = 150;
                        if (pos[layer].Y < 0)
                            pos[layer].Y = 0;
                    }
                    // X selects the target column. It has no upper clamp here; the target_select
                    // block further down wraps it back to 0 past the last fighter.
                    if (km.IsKeyDown(Keys.Right) || gp.DPad.Right == ButtonState.Pressed || gp.ThumbSticks.Left.X > 0.5f)
                    {
                        pos[layer].X++;
                        timer = 150;
                    }
                    if (km.IsKeyDown(Keys.Left) || gp.DPad.Left == ButtonState.Pressed || gp.ThumbSticks.Left.X < -0.5f)
                    {
                        pos[layer].X--;
                        timer = 150;
                        if (pos[layer].X < 0)
                            pos[layer].X = 0;
                    }
                    // Back returns to the main menu from any panel, including target selection,
                    // without spending the turn.
                    if (km.IsKeyDown(Keys.Back) || gp.Buttons.B == ButtonState.Pressed)
                    {
                        battle_menu_state = MenuState.main;
                        pos[0].Y = 0;
                        pos[0].X = 0;
                        timer = 300;
                    }
                    // Enter is handled by a chain of if blocks that all run in the same frame.
                    // Each branch that fires changes battle_menu_state and sets timer above 0, so
                    // the later blocks see a different state or a nonzero timer and do not fire
                    // too. The main-menu block comes last and requires timer == 0 for this reason.
                    if (km.IsKeyDown(Keys.Enter) || gp.Buttons.A == ButtonState.Pressed)
                    {
                        if (battle_menu_state == MenuState.target_select)
                        {
                            // The chosen column must lie inside the chosen row's list, and no
                            // animation may still be running.
                            if ((pos[0].Y == 1 && pos[0].X < players.Count) || (pos[0].Y == 0 && pos[0].X < enemies.Count))
                            {
                                if (fight_scene_timer == 0)
                                {
                                    // A plain attack: the acting player's Attack gets the row, 0
                                    // for enemies and 1 for the party, and the column, and returns
                                    // the number shown as damage. A knocked-out target receives no
                                    // attack.
                                    if (last_menu == "Main")
                                    {
                                        // enemy targeted
                                        if (pos[0].Y == 0 && enemies[(int)pos[0].X].bad_status != "KO")
                                        {
                                            players[active_turn_slot].animation_handle = "Fight";
                                            enemies[(int)pos[0].X].animation_handle = "Hit";
                                            enemies[(int)pos[0].X].attack_timer = 500;
                                            fight_scene_timer = 1000;
                                            damage_header = players[active_turn_slot].Attack(active_turn_slot, pos[0].Y, pos[0].X, ref enemies, ref players);
                                            sound.PlaySfx(players[active_turn_slot].attack_sound);
                                        }
                                        // player targeted
                                        if (pos[0].Y == 1 && players[(int)pos[0].X].bad_status != "KO")
                                        {
                                            players[active_turn_slot].animation_handle = "Fight";
                                            players[(int)pos[0].X].animation_handle = "Hit";
                                            players[(int)pos[0].X].attack_timer = 500;
                                            fight_scene_timer = 1000;
                                            damage_header = players[active_turn_slot].Attack(active_turn_slot, pos[0].Y, pos[0].X, ref enemies, ref players);
                                            sound.PlaySfx(players[active_turn_slot].attack_sound);
                                        }
                                    }
                                    // Items, techs and magicks can target any party member but
                                    // only enemies that are not knocked out. pos[2].Y is the list
                                    // index saved when the entry was picked.
                                    if ((pos[0].Y == 1 && pos[0].X < players.Count) || (pos[0].Y == 0 && pos[0].X < enemies.Count))
                                    {
                                        if ((pos[0].Y == 1) || (pos[0].Y == 0 && enemies[(int)pos[0].X].bad_status != "KO"))
                                        {
                                            if (last_menu == "Items")
                                            {
                                                if(pos[0].Y==1)
                                                {
                                                    // A knocked-out party member only plays a reaction
                                                    // for an item whose status_cure is KO; the item
                                                    // handler is still called below either way.
                                                    if (players[(int)pos[0].X].bad_status != "KO" || items[(int)pos[2].Y].status_cure == "KO")
                                                    {
                                                        // The target's animation follows the item: any
                                                        // negative hp or mp change plays Hit, otherwise any
                                                        // positive change plays Helped, and an item that
                                                        // changes neither plays Hit.
                                                        if (items[(int)pos[2].Y].change_hp < 0 || items[(int)pos[2].Y].change_mp < 0)
                                                        {
                                                            players[(int)pos[0].X].animation_handle = "Hit";
                                                        }
                                                        else if (items[(int)pos[2].Y].change_hp > 0 || items[(int)pos[2].Y].change_mp > 0)
                                                        {
                                                            players[(int)pos[0].X].animation_handle = "Helped";
                                                        }
                                                        else
                                                        {
                                                            players[(int)pos[0].X].animation_handle = "Hit";
                                                        }
                                                        players[(int)pos[0].X].attack_timer = 500;
                                                    }
                                                }
                                                if(pos[0].Y==0)
                                                {
                                                    if (items[(int)pos[2].Y].change_hp < 0 || items[(int)pos[2].Y].change_mp < 0)
                                                    {
                                                        enemies[(int)pos[0].X].animation_handle = "Hit";
                                                    }
                                                    else if (items[(int)pos[2].Y].change_hp > 0 || items[(int)pos[2].Y].change_mp > 0)
                                                    {
                                                        enemies[(int)pos[0].X].animation_handle = "Helped";
                                                    }
                                                    else
                                                    {
                                                        enemies[(int)pos[0].X].animation_handle = "Hit";
                                                    }

                                                    enemies[(int)pos[0].X].attack_timer = 500;
                                                }
                                                // The item handler applies the item to the row and
                                                // column target and returns the number that is
                                                // shown.
                                                fight_scene_timer = 1000;
                                                damage_header = item_handler.Use((int)pos[0].Y, (int)pos[2].Y, (int)pos[0].X, items, players, enemies, sound);
                                            }
                                            // A tech with usage 1 plays Helped on its target;
                                            // usage 0 or any other value plays Hit. The window
                                            // length comes from the tech's scene_time, and
                                            // is_in_use lets Draw show the effect until the window
                                            // ends.
                                            if (last_menu == "Techs")
                                            {
                                                players[active_turn_slot].animation_handle = "Tech";
                                                string tech_handle = "Hit";
                                                if (techs[(int)pos[2].Y].usage == 0)
                                                    tech_handle = "Hit";
                                                if (techs[(int)pos[2].Y].usage == 1)
                                                    tech_handle = "Helped";
                                                if (pos[0].Y == 1 && players[(int)pos[0].X].bad_status != "KO")
                                                {
                                                    players[(int)pos[0].X].animation_handle = tech_handle;
                                                    players[(int)pos[0].X].attack_timer = 500;
                                                }
                                                if (pos[0].Y == 0)
                                                {
                                                    enemies[(int)pos[0].X].animation_handle = tech_handle;
                                                    enemies[(int)pos[0].X].attack_timer = 500;
                                                }
                                                fight_scene_timer = techs[(int)pos[2].Y].scene_time;
                                                damage_header = techs[(int)pos[2].Y].Use((int)pos[0].Y, active_turn_slot, (int)pos[0].X, ref players, ref enemies, sound);
                                                techs[(int)pos[2].Y].is_in_use = true;
                                            }
                                            // Same as techs, except that Use also receives the
                                            // statusEffects list so a magick can apply a status.
                                            if (last_menu == "Magicks")
                                            {
                                                players[active_turn_slot].animation_handle = "Magick";
                                                string magick_handle = "Hit";
                                                if (magicks[(int)pos[2].Y].usage == 0)
                                                    magick_handle = "Hit";
                                                if (magicks[(int)pos[2].Y].usage == 1)
                                                    magick_handle = "Helped";
                                                if (pos[0].Y == 1 && players[(int)pos[0].X].bad_status != "KO")
                                                {
                                                    players[(int)pos[0].X].animation_handle = magick_handle;
                                                    players[(int)pos[0].X].attack_timer = 500;
                                                }
                                                if (pos[0].Y == 0)
                                                {
                                                    enemies[(int)pos[0].X].animation_handle = magick_handle;
                                                    enemies[(int)pos[0].X].attack_timer = 500;
                                                }
                                                fight_scene_timer = magicks[(int)pos[2].Y].scene_time;
                                                damage_header = magicks[(int)pos[2].Y].Use((int)pos[0].Y, active_turn_slot,(int)pos[0].X, ref players, ref enemies, statusEffects, sound);
                                                magicks[(int)pos[2].Y].is_in_use = true;
                                            }



                                        }
                                        // Whatever the branch, the turn ends here: the actor's
                                        // current animation restarts, its gauge empties, the state
                                        // returns to transit and the menu to main. The 400 ms
                                        // cooldown also stops the later Enter blocks from firing
                                        // in this frame.
                                        players[active_turn_slot].animations[players[active_turn_slot].animation_handle].Reset();
                                        players[active_turn_slot].attack_timer = 700;
                                        battle_state = BattleState.transit;
                                        player_turn_timer[active_turn_slot] = 0.0f;
                                        battle_menu_state = MenuState.main;
                                        timer = 400;
                                    }
                                }
                            }
                        }
                        // Picking an item saves its index in pos[2].Y and moves the cursor to a
                        // default row: the enemies for an item that lowers hp, otherwise the
                        // party. With an empty list, Count - 1 is -1, so a cursor at 0 fails the
                        // check and nothing is picked.
                        if (battle_menu_state == MenuState.items && pos[0].Y <= items.Count - 1)
                        {
                            battle_menu_state = MenuState.target_select;
                            last_menu = "Items";
                            pos[2].Y = pos[0].Y;
                            if (items[(int)pos[0].Y].change_hp < 0)
                                pos[0].Y = 0;
                            else
                                pos[0].Y = 1;
                            pos[0].X = 0;
                            timer = 400;

                        }
                        // A tech is picked only when the player's mp covers its sp_consumption;
                        // otherwise Enter does nothing and the list stays open. The target row
                        // starts at the tech's usage, 0 for enemies and 1 for the party.
                        if (battle_menu_state == MenuState.techs && pos[0].Y <= techs.Count - 1 && techs.Count>0 && players[active_turn_slot].mp>=techs[(int)pos[0].Y].sp_consumption)
                        {
                            battle_menu_state = MenuState.target_select;
                            last_menu = "Techs";
                            pos[2].Y = pos[0].Y;
                            pos[0].Y = techs[(int)pos[0].Y].usage;
                            pos[0].X = 0;
                            timer = 400;

                        }
                        // Same rule as techs: the magick's sp_consumption must be covered by the
                        // player's mp, and its usage chooses the starting row.
                        if (battle_menu_state == MenuState.magicks && pos[0].Y <= magicks.Count - 1 && magicks.Count>0 && players[active_turn_slot].mp >= magicks[(int)pos[0].Y].sp_consumption)
                        {
                            battle_menu_state = MenuState.target_select;
                            last_menu = "Magicks";
                            pos[2].Y = pos[0].Y;
                            pos[0].Y = magicks[(int)pos[0].Y].usage;
                            pos[0].X = 0;
                            timer = 400;

                        }
                        // Main menu entries by row: 0 Attack goes to target selection with
                        // last_menu set to Main, 1 to 3 open the item, tech and magick lists, 4
                        // Guard sets defend to 2 and ends the turn at once, and 5 Run leaves the
                        // fight unless it is non_escapable. The cursor then returns to the top of
                        // the next panel.
                        if (timer == 0 && battle_menu_state == MenuState.main)
                        {
                            if (pos[0].Y == 0)
                            {
                                battle_menu_state = MenuState.target_select;
                                last_menu = "Main";
                                pos[0].X = 0;
                                pos[0].Y = 0;
                            }
                            if (pos[0].Y == 1)
                                battle_menu_state = MenuState.items;
                            if (pos[0].Y == 2)
                                battle_menu_state = MenuState.techs;
                            if (pos[0].Y == 3)
                                battle_menu_state = MenuState.magicks;
                            if (pos[0].Y == 4)
                            {
                                players[active_turn_slot].defend = 2;
                                battle_state = BattleState.transit;
                                player_turn_timer[active_turn_slot] = 0.0f;
                                battle_menu_state = MenuState.main;
                            }
                            if (pos[0].Y == 5 && !non_escapable)
                                battle_state = BattleState.run;
                            pos[0].Y = 0;
                            pos[0].X = 0;
                            timer = 400;
                        }
                    }
                }
                // Keeps the target valid on every frame. A party column past the end wraps to 0,
                // and an enemy column skips knocked-out enemies, wrapping at the end of the list,
                // so pressing Right past the last living enemy lands on the first living one.
                if (battle_menu_state == MenuState.target_select && battle_state==BattleState.player)
                {
                    if (pos[0].Y == 1 && pos[0].X >= players.Count)
                        pos[0].X = 0;
                    if (pos[0].Y == 0)
                    {
                        if (pos[0].X >= enemies.Count)
                            pos[0].X = 0;
                        while (enemies[(int)pos[0].X].bad_status == "KO")
                        {
                            pos[0].X++;
                            if (pos[0].X >= enemies.Count)
                                pos[0].X = 0;
                        }
                    }
                    
                }
            }
            // Enemy turns count their statuses down the same way, then act at once without input
            // as soon as no animation is running.
            if (battle_state == BattleState.enemy)
            {
                if (statusDone == false)
                {
                    statusDone = true;
                    foreach (StatusEffect status in enemies[active_turn_slot].statuses)
                    {
                        if (status.isInUse)
                        {
                            if (status.numTurns > 0)
                            {
                                status.numTurns--;
                            }
                            if (status.numTurns == 0)
                                status.isInUse = false;
                        }
                    }
                }
                if (fight_scene_timer == 0)
                {
                    // A move name is drawn at random from the enemy's moves. attack hits a random
                    // player who is not knocked out, redrawing until it finds one.
                    Random r = new Random();
                    int n = r.Next(enemies[active_turn_slot].moves.Length);
                    if (enemies[active_turn_slot].moves[n] == "attack")
                    {
                        pos[0].Y = r.Next(players.Count);
                        while (players[(int)pos[0].Y].bad_status == "KO")
                        {
                            pos[0].Y = r.Next(players.Count);
                        }
                        players[(int)pos[0].Y].animation_handle = "Hit";
                        players[(int)pos[0].Y].attack_timer = 500;
                        enemies[active_turn_slot].animation_handle = "Fight";
                        enemies[active_turn_slot].attack_timer = 500;
                        damage_header = enemies[active_turn_slot].Attack(active_turn_slot, 0, (int)pos[0].Y, ref enemies, ref players);
                        sound.PlaySfx(enemies[active_turn_slot].attack_sound);
                        fight_scene_timer = 1000;
                    }
                    else
                    {
                        // Any other name is looked up in the enemy's skills, and only the first
                        // skill with that name is used. usage 0 aims at a random living player and
                        // usage 1 at a random living enemy, which can be the user itself; the
                        // window length is the skill's scene_time. If no skill has that name,
                        // nothing is done but the turn still ends.
                        last_menu = "EnemySkill";
                        bool found = false;
                        foreach (EnemySkill skill in enemies[active_turn_slot].skills)
                        {
                            if (found == false)
                            {
                                if (skill.name == enemies[active_turn_slot].moves[n] && skill.usage == 0)
                                {
                                    pos[0].Y = r.Next(players.Count);
                                    while (players[(int)pos[0].Y].bad_status == "KO")
                                    {
                                        pos[0].Y = r.Next(players.Count);
                                    }
                                    players[(int)pos[0].Y].animation_handle = "Hit";
                                    players[(int)pos[0].Y].attack_timer = 500;
                                    enemies[active_turn_slot].animation_handle = "Fight";
                                    enemies[active_turn_slot].attack_timer = 500;
                                    damage_header = skill.Use(skill.usage, active_turn_slot, (int)pos[0].Y, ref players, ref enemies, statusEffects, sound);
                                    skill.is_in_use = true;
                                    fight_scene_timer = skill.scene_time;
                                    found = true;
                                }
                                if (skill.name == enemies[active_turn_slot].moves[n] && skill.usage == 1)
                                {
                                    pos[0].Y = r.Next(enemies.Count);
                                    while (enemies[(int)pos[0].Y].bad_status == "KO")
                                    {
                                        pos[0].Y = r.Next(enemies.Count);
                                    }
                                    enemies[active_turn_slot].animation_handle = "Fight";
                                    enemies[active_turn_slot].attack_timer = 500;
                                    enemies[(int)pos[0].Y].animation_handle = "Helped";
                                    enemies[(int)pos[0].Y].attack_timer = 500;
                                    damage_header = skill.Use(skill.usage, active_turn_slot, (int)pos[0].Y, ref players, ref enemies, statusEffects, sound);
                                    skill.is_in_use = true;
                                    fight_scene_timer = skill.scene_time;
                                    found = true;
                                }
                            }

                        }
                    }

                    // The enemy's gauge empties and gauges resume filling; statusDone is cleared
                    // again on the next frame in transit.
                    enemy_turn_timer[active_turn_slot] = 0.0f;
                    battle_state = BattleState.transit;
                }
            }
            // The win and run screens first switch off every player status that does not last
            // after battle. This repeats on each frame these screens are shown.
            if (battle_state == BattleState.win || battle_state == BattleState.run)
            {
                foreach (Player player in players)
                {
                    foreach (StatusEffect se in player.statuses)
                    {
                        if (se.afterBattle == false)
                            se.isInUse = false;
                    }
                }
                if(battle_state==BattleState.win)
                {
                    // Totals are summed only before anything has been paid. Both flags stay set
                    // afterwards, so reopening the reward loop never adds the enemies' rewards
                    // again.
                    if (give_rewards_done == false && give_exp_done == false)
                            {
                                foreach (Enemy enemy in enemies)
                                {
                                    total_exp += enemy.reward_xp;
                                    total_gold += enemy.reward_gold;
                                }
                            }
                    // This loop runs at most once, because give_rewards_done is set at its end.
                    // give_exp_done stops experience, drops and currency from being given again
                    // when rewards are reopened to show more levels.
                    while (give_rewards_done == false)
                    {
                        foreach (Player player in players)
                        {
                            if (give_exp_done == false)
                            {
                                player.current_experience += total_exp;
                            }
                            // LevelUp runs for each player whose experience is above
                            // needed_experience; an equal amount is not enough. It receives the
                            // full magick and tech lists, since lists are only narrowed during a
                            // player turn. Any other player has level_up cleared so their page
                            // shows no level-up.
                            if(player.current_experience>player.needed_experience)
                                player.LevelUp(magicks,techs,device);
                            else
                                player.level_up=false;
                        }

                        // Each enemy with a reward_item drops it when Next(100), which gives 0 to
                        // 99, is 25 or less: 26 of the 100 values, a 26 percent chance. Drops go
                        // into the caller's item list through the item handler and are listed on
                        // the result screen.
                        Random rand = new Random();
                        foreach (Enemy enemy in enemies)
                            {
                                if (give_exp_done == false && enemy.reward_item != null && enemy.reward_item != "")
                                {
                                    int get_item = rand.Next(100);
                                    if (get_item <= 25)
                                    {
                                        total_items.Add(enemy.reward_item);
                                        item_handler.Add(enemy.reward_item, 1, items);
                                    }
                                }
                            }
                            // Gold goes to the menu's purse only on the first pass.
                            if (give_exp_done == false)
                                menu.gold += total_gold;
                            give_rewards_done = true;
                    }
                    // Set after the loop as well, so experience counts as given even on frames
                    // where the loop was skipped.
                    give_exp_done = true;
                }
                // Enter pages through the players on the result screen, one per press, with a 300
                // ms cooldown.
                if (timer == 0)
                {
                    if (km.IsKeyDown(Keys.Enter) || gp.Buttons.A == ButtonState.Pressed)
                    {
                        pos[2].X ++;
                        // After the last player's page the party is checked again. Anyone still
                        // above needed_experience and under level 99 sends the screen back to the
                        // first page and clears give_rewards_done, so on the next frame the reward
                        // loop calls LevelUp again without adding experience. When every player is
                        // at or below the need or at level 99, Unload runs and done is set; on a
                        // win the caller's current_state is left unchanged.
                        if (pos[2].X > players.Count - 1)
                        {
                            int check_level = 0;
                            foreach (Player player in players)
                            {
                                if (player.current_experience > player.needed_experience && player.level<99)
                                {
                                    pos[2].X = 0;
                                    give_rewards_done = false;
                                }
                                if (player.current_experience <= player.needed_experience || player.level >= 99)
                                {
                                    check_level++;
                                    if (check_level == players.Count)
                                    {
                                        pos[2].X = 0;
                                        Unload(players, enemies);
                                        battle_state = BattleState.transit;
                                        done = true;
                                    }
                                }

                            }

                        }
                        // On the run screen, Enter unloads the fight and sets the caller's state
                        // to Explore.
                        if (battle_state == BattleState.run)
                        {
                            pos[2].X = 0;
                            Unload(players, enemies);
                            battle_state = BattleState.transit;
                            current_state = Main.GameState.Explore;
                            done = true;

                        }
                        timer = 300;
                    }
                }

            }
            // A full party knockout set end earlier in this frame; the caller's state is set to
            // GameOver on every frame while it lasts.
            if (battle_state == BattleState.end)
            {
                current_state = Main.GameState.GameOver;
            }
        }

        /// <summary>
        /// Draws one frame of the fight in a fixed order: sky, scene model, bottom panel, each
        /// player's model and status column, enemies, then whichever menu or result screen the
        /// state calls for. It reads the state that Update left, so it must get the same lists, and
        /// it expects sky, model and the textures to be loaded.
        /// </summary>
        public void Draw(SpriteBatch batch, Window window, Font font, List<Player> players, List<Enemy> enemies, List<Item> items, List<Tech> techs, List<Magick> magicks, List<StatusEffect> statusEffects, Cursor cursor)
        {
            // The sky uses a view toward the origin, while the scene and fighters use a view
            // toward ground_pos. Both share a 45 degree field of view with near plane 1 and far
            // plane 2000.
            sky.Draw(Matrix.CreateLookAt(camera_pos, Vector3.Zero, Vector3.Up), Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspect_ratio, 1.0f, 2000.0f));
            // Bone transforms are copied so each mesh is placed by its parent bone, then rotated
            // by rot.X and moved to ground_pos.
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * Matrix.CreateRotationX(rot.X) * Matrix.CreateTranslation(ground_pos));
                    effect.Parameters["View"].SetValue(Matrix.CreateLookAt(camera_pos, ground_pos, Vector3.Up));
                    effect.Parameters["Projection"].SetValue(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspect_ratio, 1.0f, 2000.0f));
                    effect.Parameters["Texture"].SetValue(bk_tex);

                }

                mesh.Draw();
            }

            // The bottom panel starts at y 320, behind the party columns drawn below.
            batch.Draw(win_tex, new Vector2(0.0f, 320.0f), Color.White);
            // Same narrowing as in Update, so techs[pos[2].Y] and magicks[pos[2].Y] name the entry
            // that was used. It also runs during transit, while the effect animation plays; the
            // bound on active_turn_slot keeps the player index inside the list when the slot came
            // from an enemy turn.
            if (battle_state == BattleState.player || (battle_state == BattleState.transit && active_turn_slot < players.Count))
            {
                items = items.FindAll(i1 => i1.quantity > 0 && i1.for_battle == true);
                techs = techs.FindAll(t1 => t1.player == players[active_turn_slot].name);
                techs = techs.FindAll(t1 => t1.for_battle == true);
                magicks = magicks.FindAll(m1 => m1.level_required <=players[active_turn_slot].level);
                magicks = magicks.FindAll(m1 => m1.for_battle == true);
            }
            foreach (Player player in players)
            {
                Matrix[] player_transforms = new Matrix[player.battle_model.Bones.Count];
                player.battle_model.CopyAbsoluteBoneTransformsTo(player_transforms);

                foreach (ModelMesh mesh in player.battle_model.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        // Fighters use the effect's Toon technique lit from straight up. The
                        // texture is only set when it differs from the one the effect already
                        // holds.
                        effect.CurrentTechnique = effect.Techniques["Toon"];
                        effect.Parameters["LightDirection"].SetValue(Vector3.Up); 
                        effect.Parameters["World"].SetValue(player_transforms[mesh.ParentBone.Index] * Matrix.CreateRotationX(player.rot.X) * Matrix.CreateRotationY(player.rot.Y) * Matrix.CreateTranslation(player.battle_pos));
                        effect.Parameters["View"].SetValue(Matrix.CreateLookAt(camera_pos, ground_pos, Vector3.Up));
                        effect.Parameters["Projection"].SetValue(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspect_ratio, 1.0f, 2000.0f));
                        if (player.current_tex != effect.Parameters["Texture"].GetValueTexture2D())
                            effect.Parameters["Texture"].SetValue(player.current_tex);

                    }
                    mesh.Draw();
                }

                batch.Draw(window.face_tex, new Rectangle(32 + (128 * player.party_slot), 336, 64, 64), window.face_source[player.name], Color.White);
                batch.DrawString(font.small, player.name, new Vector2(32 + (128 * player.party_slot), 400), font.color);
                batch.DrawString(font.small, "Vp: " + player.hp + " / " + player.max_hp, new Vector2(32 + (128 * player.party_slot), 416), font.color);
                batch.DrawString(font.small, "Sp: " + player.mp + " / " + player.max_mp, new Vector2(32 + (128 * player.party_slot), 432), font.color);
                // Icons of the in-use statuses form a row under the Sp line, 32 pixels apart.
                int number = 0;
                foreach (StatusEffect status in player.statuses)
                {
                    if (status.isInUse == true)
                    {
                        status.Draw(batch, status.animation_tex_walk, new Vector2(32 + (128 * player.party_slot) + (32 * number), 432 + 16));
                        number++;
                    }

                }
                // Damage numbers appear in the last 500 ms of the window. The x position spreads
                // the party across the screen with integer division: with 3 players, -86 + 680/4 +
                // (770/4) * slot gives 84, 276 and 468.
                if (fight_scene_timer < 500)
                {
                    if (player.animation_handle == "Hit" || player.animation_handle == "Helped")
                    {
                        if (damage_header != 0)
                            font.Draw(batch, font.medium, damage_header + "", new Vector2(-86 + (680 / (players.Count + 1)) + (770 / (players.Count + 1)) * player.party_slot, 224f), Color.White);
                    }
                }
                // While the window is above 500, effects are drawn at the target's position pushed
                // 5 units along Z. last_menu picks the tech or magick saved in pos[2].Y, or any
                // enemy skill still flagged in use.
                if (player.animation_handle == "Hit" || player.animation_handle == "Helped")
                {
                    if (fight_scene_timer>500)
                    {
                        if (last_menu == "Techs")
                            techs[(int)pos[2].Y].Draw(player.battle_pos + new Vector3(0.0f, 0.0f, 5.0f), Vector3.Zero, camera_pos);
                        if (last_menu == "Magicks")
                            magicks[(int)pos[2].Y].Draw(player.battle_pos + new Vector3(0.0f, 0.0f, 5.0f), Vector3.Zero, camera_pos);
                        if (last_menu == "EnemySkill")
                        {
                            foreach (Enemy enemy in enemies)
                            {
                                foreach (EnemySkill skill in enemy.skills)
                                {
                                    if (skill.is_in_use)
                                        skill.Draw(player.battle_pos  + new Vector3(0.0f, 0.0f, 5.0f), Vector3.Zero, camera_pos);
                                }
                            }
                        }

                    }
                }
            }
            // During a player turn, a cursor frames the acting player's face.
            if (battle_state == BattleState.player)
                cursor.Draw(batch, 64, 64, new Vector2(32 + 128 * active_turn_slot, 336));
            // Enemies draw themselves. Their damage numbers use the same spacing with enemy
            // counts: with 2 enemies, -32 + 600/3 + (700/3) * slot gives x 168 and 401, and y
            // moves down 8 pixels per slot.
            foreach (Enemy enemy in enemies)
            {
                enemy.Draw(batch, this);
                if (enemy.animation_handle == "Hit" || enemy.animation_handle=="Helped")
                {
                    if (fight_scene_timer < 500)
                    {
                        if (damage_header != 0)
                            font.Draw(batch, font.medium, damage_header + "", new Vector2(-32 + (600 / (enemies.Count + 1)) + (700 / (enemies.Count + 1)) * enemy.party_slot, 128f + 8 * enemy.party_slot), Color.White);
                    }
                    if(fight_scene_timer>500)
                    {
                        if (last_menu == "Techs")
                            techs[(int)pos[2].Y].Draw(enemy.pos + new Vector3(0.0f, 0.0f, 5.0f), Vector3.Zero, camera_pos);
                        if (last_menu == "Magicks")
                            magicks[(int)pos[2].Y].Draw(enemy.pos + new Vector3(0.0f, 0.0f, 5.0f), Vector3.Zero, camera_pos);
                        // For an enemy's own skill, only the acting enemy's skills are checked.
                        if (last_menu == "EnemySkill")
                        {
                            foreach(EnemySkill skill in enemies[active_turn_slot].skills)
                            {
                                if (skill.is_in_use)
                                    skill.Draw(enemy.pos + new Vector3(0.0f, 0.0f, 5.0f), Vector3.Zero, camera_pos);
                            }
                        }
                    }
                                
                }
            }
            // The six command rows sit 32 pixels apart from y 96, and the cursor follows
            // pos[layer].Y on the same spacing, so row 5 lands on Run at 256.
            if (battle_state == BattleState.player && battle_menu_state == MenuState.main)
            {
                batch.Draw(menu_tex, new Rectangle(208, 88, 144, 208), new Color(255, 255, 255, 175));
                batch.DrawString(font.large, "Attack", new Vector2(224f, 96f), font.color);
                batch.DrawString(font.large, "Items", new Vector2(224f, 128f), font.color);
                batch.DrawString(font.large, "Melee", new Vector2(224f, 160f), font.color);
                batch.DrawString(font.large, "Chakra", new Vector2(224f, 192f), font.color);
                batch.DrawString(font.large, "Guard", new Vector2(224f, 224f), font.color);
                batch.DrawString(font.large, "Run", new Vector2(224f, 256f), font.color);
                cursor.Draw(batch, 128, 32, new Vector2(216f, 96f + (32f * pos[layer].Y)));
            }
            // Target arrows reuse the damage-number positions, so an arrow sits where that
            // fighter's number would appear. They are hidden while an animation plays.
            if (battle_menu_state == MenuState.target_select && (int)pos[0].Y == 0 && fight_scene_timer == 0)
            {
                batch.Draw(battle_cursor_tex,new Vector2(-32 + (600 / (enemies.Count + 1)) + (700 / (enemies.Count + 1)) * pos[0].X, 128f + 8f * pos[0].X), Color.White);
            }
            if (battle_menu_state == MenuState.target_select && (int)pos[0].Y == 1 && fight_scene_timer == 0)
            {
                batch.Draw(battle_cursor_tex, new Vector2(-86 + (680 / (players.Count + 1)) + (770 / (players.Count + 1)) * pos[0].X, 224), Color.White);
            }
            // The item list covers nearly the whole screen with a translucent panel and shows
            // names with their counts in two columns.
            if (battle_menu_state == MenuState.items)
            {
                batch.Draw(menu_tex, new Rectangle(16, 16, 608, 448), new Color(255, 255, 255, 175));
                int i = 0;

                int start_point = 0;

                // The list shows 11 rows per page. start_point is the page from pos[0].Y (0..10
                // page 0, 11..21 page 1, and so on), and first is the first index on it.
                if (pos[0].Y > 10)
                    start_point = 1;
                if (pos[0].Y > 21)
                    start_point = 2;
                if (pos[0].Y > 32)
                    start_point = 3;
                if (pos[0].Y > 43)
                    start_point = 4;
                // For example, pos[0].Y 14 gives page 1 and first 11, so entry 14 is drawn on row
                // 3 at y 96 + 32 * 3 = 192 when pos[1].Y is below 11. Paging stops at page 4,
                // entries 44 to 54.
                int first = 11 * start_point;
                for (i = first; i <= first + 10; i++)
                {
                    // Positions past the end of the list, or entries with no stock, are left
                    // blank.
                    if (i < items.Count && items[i].quantity > 0)
                    {
                        if (items[i].for_battle)
                        {
                            font.Draw(batch, font.medium, items[i].name, new Vector2(64f, 96f + (32 * (i - (11 * start_point)) - ((int)(pos[1].Y/ 11) * 384))), 15);
                            font.Draw(batch, font.medium, "x" + items[i].quantity, new Vector2(192, 96f + (32 * (i - (11 * start_point)) - ((int)(pos[1].Y / 11) * 384))));
                        }
                        if (!items[i].for_battle)
                        {
                            font.DrawGray(batch, font.medium, items[i].name, new Vector2(64f, 96f + (32 * (i - (11 * start_point)) - ((int)(pos[1].Y / 11) * 384))), 15);
                            font.DrawGray(batch, font.medium, "x" + items[i].quantity, new Vector2(192, 96f + (32 * (i - (11 * start_point)) - ((int)(pos[1].Y / 11) * 384))));
                        }
                    }
                }
                // The description of the entry under the cursor heads the panel.
                if(pos[0].Y<=items.Count-1&&items[(int)pos[0].Y].quantity>0)
                    batch.DrawString(font.large, items[(int)pos[0].Y].description, new Vector2(64f, 32f), font.color);
                // The cursor moves back 352, which is 11 rows of 32, for each full page: at index
                // 14 it is drawn at 96 + 448 - 352 = 192, the same row as the entry.
                cursor.Draw(batch, 128, 32, new Vector2(56f, 96f + (32f * pos[0].Y)-(352*(int)(pos[0].Y/11))));
                // With layer 1, a second cursor is placed on a grid of four rows 96 pixels apart
                // in each 192-pixel column, picked by pos[1].Y.
                if (layer == 1)
                    cursor.Draw(batch, 64, 64, new Vector2(240f + (192*(int)(pos[1].Y/4)), 64f + 96f * pos[1].Y - (384 * (int)(pos[1].Y / 4))));
            }
                // The tech list uses the same 11-row paging as items but stops at page 3, entries
                // 33 to 43. It has columns for Sp cost, attack bonus, element, level and
                // experience.
                if (battle_menu_state == MenuState.techs)
                {
                    batch.Draw(menu_tex, new Rectangle(0, 0, 640, 480), new Color(255, 255, 255, 175));
                    int i = 0;

                int start_point = 0;

                if (pos[0].Y > 10)
                    start_point = 1;
                if (pos[0].Y > 21)
                    start_point = 2;
                if (pos[0].Y > 32)
                    start_point = 3;
                int first = 11 * start_point;
                for (i = first; i <= first + 10; i++)
                {
                        if (i < techs.Count)
                        {
                            font.Draw(batch, font.medium, "Name", new Vector2(32f, 64f));
                            font.Draw(batch, font.medium, "Sp", new Vector2(160, 64f));
                            font.Draw(batch, font.medium, "Atk", new Vector2(192, 64f));
                            font.Draw(batch, font.medium, "Elem", new Vector2(240f, 64f));
                            font.Draw(batch, font.medium, "Lvl", new Vector2(304f, 64f));
                            font.Draw(batch, font.medium, "Xp", new Vector2(368f, 64f));

                            font.Draw(batch, font.medium, techs[i].name, new Vector2(32f, 96f + (32 * (i- (11*start_point)) - ((int)(pos[1].Y/ 11) * 384))), 12);
                            font.Draw(batch, font.medium, techs[i].sp_consumption+"", new Vector2(160, 96f + (32 * (i- (11*start_point)) - ((int)(pos[1].Y/ 11) * 384))));
                            font.Draw(batch, font.medium, "+"+techs[i].attack_bonus, new Vector2(192, 96f + (32 * (i- (11*start_point)) - ((int)(pos[1].Y/ 11) * 384))));
                            font.Draw(batch, font.medium, techs[i].element, new Vector2(240f, 96f + (32 * (i- (11*start_point)) - ((int)(pos[1].Y/ 11) * 384))));
                            font.Draw(batch, font.medium, techs[i].level + "", new Vector2(304f, 96f + (32 * (i- (11*start_point)) - ((int)(pos[1].Y/ 11) * 384))));
                            // Below level 6 a tech shows its current and needed experience; from
                            // level 6 up it shows MAX.
                            if (techs[i].level < 6)
                                font.Draw(batch, font.medium, techs[i].current_xp + "/" + techs[i].needed_xp, new Vector2(368f, 96f + (32 * (i- (11*start_point)) - ((int)(pos[1].Y/ 11) * 384))));
                            else
                                font.Draw(batch, font.medium, techs[i].current_xp + "/MAX", new Vector2(368f, 96f + (32 * (i- (11*start_point)) - ((int)(pos[1].Y/ 11) * 384))));

                        }
                    }
                    if (pos[0].Y <= techs.Count - 1)
                        font.Draw(batch, font.medium, techs[(int)pos[0].Y].description, new Vector2(32f, 32f));
                    cursor.Draw(batch, 128, 32, new Vector2(24f, 96f + (32f * pos[0].Y) - (352 * (int)(pos[0].Y/11))));
                    if (layer == 1)
                        cursor.Draw(batch, 128, 64, new Vector2(304f + (192 * (int)(pos[1].Y / 4)), 64f + 96f * pos[1].Y - (384*(int)(pos[1].Y / 4))));
                }
                // The magick list uses the same paging and first four columns as techs, without
                // level or experience.
                if (battle_menu_state == MenuState.magicks)
                {
                    batch.Draw(menu_tex, new Rectangle(0, 0, 640, 480), new Color(255, 255, 255, 175));
                    int i = 0;

                int start_point = 0;

                if (pos[0].Y > 10)
                    start_point = 1;
                if (pos[0].Y > 21)
                    start_point = 2;
                if (pos[0].Y > 32)
                    start_point = 3;
                int first = 11 * start_point;
                    for (i = first; i <= first + 10; i++)
                    {
                        if (i < magicks.Count)
                        {
                            font.Draw(batch, font.medium, "Name", new Vector2(32f, 64f));
                            font.Draw(batch, font.medium, "Sp", new Vector2(160, 64f));
                            font.Draw(batch, font.medium, "Atk", new Vector2(192, 64f));
                            font.Draw(batch, font.medium, "Elem", new Vector2(240f, 64f));
                            font.Draw(batch, font.medium, magicks[i].name, new Vector2(32f, 96f + (32 * (i- (11*start_point)) - ((int)(pos[1].Y/ 11) * 384))), 12);
                            font.Draw(batch, font.medium, magicks[i].sp_consumption + "", new Vector2(160, 96f + (32 * (i- (11*start_point)) - ((int)(pos[1].Y/ 11) * 384))));
                            font.Draw(batch, font.medium, "+"+magicks[i].attack_bonus, new Vector2(192, 96f + (32 * (i- (11*start_point)) - ((int)(pos[1].Y/ 11) * 384))));
                            font.Draw(batch, font.medium, magicks[i].element, new Vector2(240f, 96f + (32 * (i- (11*start_point)) - ((int)(pos[1].Y/ 11) * 384))));
                        }
                    }
                    if (pos[0].Y <= magicks.Count - 1)
                        font.Draw(batch, font.medium, magicks[(int)pos[0].Y].description, new Vector2(32f, 32f));
                    cursor.Draw(batch, 128, 32, new Vector2(24f, 96f + (32f * pos[0].Y) - (352 * (int)(pos[0].Y / 11))));
                    if (layer == 1)
                        cursor.Draw(batch, 128, 64, new Vector2(304f + (192 * (int)(pos[1].Y / 4)), 64f + 96f * pos[1].Y - (384 * (int)(pos[1].Y / 4))));
                }
                // The result screen shows the totals and the dropped item names 128 pixels apart,
                // then the stats of the player at pos[2].X, with a Leveled Up line when LevelUp
                // marked that player.
                if (battle_state == BattleState.win || battle_state == BattleState.run)
                {
                    batch.Draw(menu_tex, new Rectangle(0, 0, 640, 480), Color.White);
                    font.Draw(batch, font.large, "Battle Experience... " + total_exp, new Vector2(32f, 32f));
                    font.Draw(batch, font.large, "Currency... " + total_gold, new Vector2(32f, 64f));
                    font.Draw(batch, font.large, "Items... ", new Vector2(32f, 96f));
                    int num = 0;
                    foreach (string item in total_items)
                    {
                        font.Draw(batch, font.medium, item, new Vector2(64f + 128 * num, 128f));
                        num++;
                    }
                    if (players[(int)pos[2].X].level_up == true)
                        font.Draw(batch, font.medium, players[(int)pos[2].X].name + " Leveled Up!", new Vector2(32f, 160f));
                    if (players[(int)pos[2].X].level_up == false)
                        font.Draw(batch, font.medium, players[(int)pos[2].X].name , new Vector2(32f, 160f));
                    font.Draw(batch, font.medium, "VP: " + players[(int)pos[2].X].hp + " / " + players[(int)pos[2].X].max_hp, new Vector2(32f, 192f));
                    font.Draw(batch, font.medium, "SP: " + players[(int)pos[2].X].mp + " / " + players[(int)pos[2].X].max_mp, new Vector2(32f, 224f));
                    font.Draw(batch, font.medium, "ATK: " + players[(int)pos[2].X].base_attack, new Vector2(32f, 256f));
                    font.Draw(batch, font.medium, "DEF: " + players[(int)pos[2].X].base_defense, new Vector2(32f, 288f));
                    font.Draw(batch, font.medium, "S-ATK: " + players[(int)pos[2].X].s_attack, new Vector2(32f, 320f));
                    font.Draw(batch, font.medium, "S-DEF: " + players[(int)pos[2].X].s_defense, new Vector2(32f, 352f));
                }
        }


        /// <summary>
        /// Resets each player for the world map: level_up cleared, gauge emptied and walking
        /// animation restored. Clear empties the caller's enemy list itself, since the list object
        /// is shared, so the caller sees an empty list afterwards.
        /// </summary>
        public void Unload(List<Player> players, List<Enemy> enemies)
        {
            foreach (Player player in players)
            {
                player.level_up = false;
                player_turn_timer[player.party_slot] = 0.0f;
                player.animation_handle = "Walk_South";
            }
            enemies.Clear();
        }

        /// <summary>
        /// Counts statuses down by one turn outside Update: type 0 uses the active player and type
        /// 1 the active enemy. Unlike the countdown in Update, it also lowers statuses that are not
        /// in use, so an idle status with numTurns 2 comes out with 1.
        /// </summary>
        public void TakeAwayStatus(int type, ref List<Player> players, ref List<Enemy> enemies)
        {
            if(type==0)
            {
                foreach(StatusEffect status in players[active_turn_slot].statuses)
                {
                    if (status.numTurns > 0)
                    {
                        status.numTurns--;
                    }
                    if (status.numTurns == 0)
                        status.isInUse = false;
                }
            }
            if (type == 1)
            {
                foreach (StatusEffect status in enemies[active_turn_slot].statuses)
                {
                    if (status.numTurns > 0)
                    {
                        status.numTurns--;
                    }
                    if (status.numTurns == 0)
                        status.isInUse = false;
                }
            }
            if (type == 2)
            {
                foreach (Player player in players)
                {
                    foreach (StatusEffect status in enemies[active_turn_slot].statuses)
                    {
                        if (status.afterBattle == false)
                        {
                            status.isInUse = false;
                        }
                    }
                }
            }

        }
    }
}
