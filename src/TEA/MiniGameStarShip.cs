/*
 * Runs a scrolling shooter stage and the experience screen that follows it. The constructor picks
 * the backdrop and the enemy, bullet, obstacle, boss and powerup models for levelType 0, 1 or 2.
 * Update, called once per frame, acts on gameState: while Active it moves the player ship,
 * backdrop, powerups and enemies, spawns foes while the backdrop scrolls, brings in one boss when
 * scrolling ends, resolves hits and prunes finished objects. Victory pays score out as experience
 * and steps through players on confirm, and GameOver hands control to the main game state. Draw
 * shows the 3D stage or the results page depending on the same state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TEA;

namespace TEA
{
    public class MiniGameStarShip
    {
        /// <summary>
        /// The player's ship; its bullets list is read here for hit checks and pruned at the end of
        /// each active update.
        /// </summary>
        public StarShip playerControls;
        public List<EnemyShip> enemies;
        public List<Powerup> powerups;

        /// <summary>
        /// These shared models are handed to every EnemyShip and Powerup spawned, so all enemies of
        /// one kind reuse one Structure.
        /// </summary>
        public Structure enemyBullet;
        public Structure enemyShip;
        public Structure enemyObstacle;
        public Structure enemyBoss;

        public Structure powerup;

        /// <summary>
        /// Reward flags: give_exp_done keeps the score from being added more than once, and
        /// give_rewards_done lets the level-up pass run again after a confirm.
        /// </summary>
        public bool give_rewards_done;
        public bool give_exp_done;
        public bool done;
        public Texture2D menu_tex;
        public int levelType;
        
        public BackDrop bkg;

        public enum GameState
        {
            Active,
            Cutscene,
            Victory,
            GameOver
        }
        public GameState gameState;

        /// <summary>
        /// Spawn interval countdown in milliseconds; a new enemy or obstacle appears when it
        /// reaches 0.
        /// </summary>
        public int timer;
        /// <summary>
        /// Input delay on the results page so that one press of confirm advances a single player.
        /// </summary>
        public int menuTimer;
        /// <summary>
        /// Only pos[2].X is used here, as the index of the player shown on the results page.
        /// </summary>
        public Vector2[] pos = new Vector2[3];
        public int score;
        public int difficulty;

        public string oldMusic;
        public bool bossHasAppeared;

        /// <summary>
        /// levelType values other than 0, 1 and 2 leave bkg and every model unset.
        /// </summary>
        public MiniGameStarShip(GraphicsDevice device, int diff, int type)
        {
            enemies = new List<EnemyShip>();
            powerups = new List<Powerup>();
            gameState = GameState.Active;
            difficulty = diff;
            levelType = type;
            playerControls = new StarShip(levelType, device);

            if (levelType == 0)
            {
                bkg = new BackDrop("BackGrounds/AboveAvia", 2048, 1);
                enemyShip = new Structure("Models/EnemyShip", "Textures/StarShip", device, Vector3.Zero, Vector3.Zero, new Vector3(12));
                enemyBullet = new Structure("Models/bullet", "Textures/RedLaser", device, Vector3.Zero, Vector3.Zero, new Vector3(4));
                enemyObstacle = new Structure("Models/Asteroid", "Textures/RoughCutStone", device, Vector3.Zero, Vector3.Zero, new Vector3(12));
                enemyBoss = new Structure("Models/EnemyShip", "Textures/StarShip", device, Vector3.Zero, Vector3.Zero, new Vector3(12));
                powerup = new Structure("Models/ball", "Textures/green", device, Vector3.Zero, Vector3.Zero, new Vector3(12));
            }
            if (levelType == 1)
            {
                bkg = new BackDrop("BackGrounds/AboveDaku", 2048, 1);
                enemyShip = new Structure("Models/EnemyShip", "Textures/BlueStarShip", device, Vector3.Zero, Vector3.Zero, new Vector3(12));
                enemyBullet = new Structure("Models/bullet", "Textures/RedLaser", device, Vector3.Zero, Vector3.Zero, new Vector3(4));
                enemyObstacle = new Structure("Models/Asteroid", "Textures/RoughCutStone", device, Vector3.Zero, Vector3.Zero, new Vector3(12));
                enemyBoss = new Structure("Models/Falcon-1", "Textures/GreenStarShip", device, Vector3.Zero, Vector3.Zero, new Vector3(12));
                powerup = new Structure("Models/ball", "Textures/green", device, Vector3.Zero, Vector3.Zero, new Vector3(12));
            }
            if (levelType == 2)
            {
                bkg = new BackDrop("BackGrounds/AboveKrux", 2048, 1);
                enemyShip = new Structure("Models/EnemyDrone", "Textures/DroneStarShip", device, Vector3.Zero, Vector3.Zero, new Vector3(12));
                enemyBullet = new Structure("Models/bullet", "Textures/RedLaser", device, Vector3.Zero, Vector3.Zero, new Vector3(4));
                enemyObstacle = new Structure("Models/Asteroid", "Textures/RoughCutStone", device, Vector3.Zero, Vector3.Zero, new Vector3(12));
                enemyBoss = new Structure("Models/BossDrone", "Textures/DroneStarShip", device, Vector3.Zero, Vector3.Zero, new Vector3(12));
                powerup = new Structure("Models/ball", "Textures/green", device, Vector3.Zero, Vector3.Zero, new Vector3(12));
            }
        }

        public void Update(GameTime gametime, PlayerIndex pIndex, Sound sound, GraphicsDevice device, ref Scene scene, List<Player> players,
                                    ref List<Magick> magicks, ref List<Tech> techs, Menu menu, ref Main.GameState current_state)
        {

            KeyboardState state = Keyboard.GetState();
            GamePadState gamepad_state = GamePad.GetState(pIndex);

            // Both countdowns clamp at zero, so the checks below can test for exactly 0.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
                timer = 0;
            menuTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (menuTimer <= 0)
                menuTimer = 0;

            if (gameState == GameState.Active)
            {
                playerControls.Update(gametime, pIndex, sound);
                // The player ship signals defeat through isDone; the state switch takes effect in
                // the GameOver branch of a later update.
                if (playerControls.isDone)
                {
                    gameState = GameState.GameOver;
                }
                bkg.Update(gametime);

                foreach (Powerup p in powerups)
                {
                    p.Update(gametime, ref playerControls);
                }

                // Enemies spawn only while the backdrop is still scrolling, once per 1000 ms,
                // which ties stage length to the backdrop's height and speed.
                if (bkg.pos.Y < 0)
                {
                    if (timer == 0)
                    {
                        Random random_item = new Random();
                        int spawn_object = random_item.Next(2);
                        // Next(2) gives an even split between an enemy ship (0) and an obstacle
                        // (1).
                        if(spawn_object == 0)
                        {
                            if (levelType == 0)
                            {
                                enemies.Add(new EnemyShip(device, enemyShip, enemyBullet, 1, "", "", 2, 1, false));
                            }
                            if (levelType == 1)
                            {
                                enemies.Add(new EnemyShip(device, enemyShip, enemyBullet, 2, "", "", 5, 1, false));
                                // Next(4) weights the level 1 weapon roll: Standard 1 in 4, Duo 2
                                // in 4, Tri 1 in 4; at level 2 Duo and Tri each get 2 in 4.
                                int type = random_item.Next(4);
                                if (type == 0)
                                    enemies[enemies.Count-1].weapon = StarShip.Weapon.Standard;
                                if (type == 1 || type == 2)
                                    enemies[enemies.Count - 1].weapon = StarShip.Weapon.Duo;
                                if (type == 3)
                                    enemies[enemies.Count - 1].weapon = StarShip.Weapon.Tri;
                            }
                            if (levelType == 2)
                            {
                                enemies.Add(new EnemyShip(device, enemyShip, enemyBullet, 12, "", "", 7, 2, false));
                                int type = random_item.Next(4);
                                if (type == 0 || type == 1)
                                    enemies[enemies.Count - 1].weapon = StarShip.Weapon.Duo;
                                if (type == 2 || type == 3)
                                    enemies[enemies.Count - 1].weapon = StarShip.Weapon.Tri;
                            }
                            
                        }
                        // Obstacles use the obstacle model with the same bullet model, and the
                        // arguments scale by level in the same way as the ships.
                        if (spawn_object == 1)
                        {
                            if (levelType == 0)
                            {
                                enemies.Add(new EnemyShip(device, enemyObstacle, enemyBullet, 1, "", "", 5, 0, false));
                            }
                            if (levelType == 1)
                            {
                                enemies.Add(new EnemyShip(device, enemyObstacle, enemyBullet, 2, "", "", 10, 0, false));
                            }
                            if (levelType == 2)
                            {
                                enemies.Add(new EnemyShip(device, enemyObstacle, enemyBullet, 12, "", "", 13, 0, false));
                            }
                        }
                        timer = 1000;
                    }
                }
                // When scrolling ends, the ordinary enemies are cleared and a single boss is
                // added; bossHasAppeared keeps this from happening again on later frames while
                // pos.Y stays at 0.
                if (bkg.pos.Y == 0 && !bossHasAppeared)
                {
                    enemies.Clear();
                    bossHasAppeared = true;
                    if (levelType == 0)
                    {
                        enemies.Add(new EnemyShip(device, enemyBoss, enemyBullet, 10, "", "", 50, 1, true));
                        // The scene is replaced through the ref parameter, so the caller sees the
                        // new one.
                        scene = new Scene("Ace Pilot");
                    }
                    if (levelType == 1)
                    {
                        enemies.Add(new EnemyShip(device, enemyBoss, enemyBullet, 20, "", "", 50, 4, true));
                        scene = new Scene("Returning Ace");
                    }
                    if (levelType == 2)
                    {
                        enemies.Add(new EnemyShip(device, enemyBoss, enemyBullet, 20, "", "", 50, 4, true));
                        scene = new Scene("Its Too Much");
                    }
                }
                foreach (EnemyShip e in enemies)
                {
                    e.Update(gametime, playerControls, levelType);
                }
                // Each player bullet that overlaps an enemy is marked done and removes one hp, so
                // several bullets landing in one frame can each count.
                foreach (EnemyShip e in enemies)
                {
                    foreach (Bullet b in playerControls.bullets)
                    {
                        if (e.box_collision.Intersects(b.box))
                        {
                            b.isDone = true;
                            e.hp--;
                            if (e.hp <= 0)
                            {
                                // is_hidden stops an enemy already destroyed from paying its
                                // reward again when later bullets still hit its box.
                                if (!e.is_hidden)
                                {
                                    score += e.reward;
                                    if (e.isBoss == false)
                                    {
                                        // A non-boss kill drops a powerup with chance 1 in 3, and
                                        // then Next(3) gives Duo for 1, Tri for 0 and nothing for
                                        // 2, so each weapon drops 1 time in 9.
                                        Random d = new Random();
                                        int n = d.Next(3);
                                        if (n == 0)
                                        {
                                            int p = d.Next(3);
                                            if(p == 1)
                                                powerups.Add(new Powerup(powerup, e.pos, 2, StarShip.Weapon.Duo));
                                            if(p == 0)
                                                powerups.Add(new Powerup(powerup, e.pos, 2, StarShip.Weapon.Tri));
                                        }
                                    }
                                }
                                // Destroying the boss ends the stage; the Victory branch below
                                // runs in this same update.
                                if (e.isBoss)
                                {
                                    gameState = GameState.Victory;
                                }
                                e.is_hidden = true;
                            }
                        }
                    }
                    // Touching any non-boss enemy removes that enemy and costs the player 2 hp;
                    // touching the boss costs nothing.
                    if (e.box_collision.Intersects(playerControls.box_collision))
                    {
                        if (!e.isBoss)
                        {
                            e.is_hidden = true;
                            playerControls.hp -= 2;
                            if (playerControls.hp <= 0)
                                playerControls.isDone = true;
                        }
                    }
                    // Enemies past Z 240 are flagged done so the pass below removes them.
                    if (e.pos.Z > 240)
                        e.isDone = true;
                }
                // Removing from a list while it is enumerated would throw, so deletions happen in
                // this separate indexed pass, stepping i back after each one.
                for (int i = 0; i < enemies.Count; i++)
                {
                    if (enemies[i].isDone)
                    {
                        enemies.Remove(enemies[i]);
                        i--;
                        continue;
                    }
                    // A hidden enemy is kept until all of its bullets are gone, so shots already
                    // fired stay in play after it is destroyed.
                    if (enemies[i].is_hidden && enemies[i].bullets.Count <= 0)
                    {
                        enemies.Remove(enemies[i]);
                        i--;
                        continue;
                    }
                    try
                    {
                        if (enemies[i].pos.Z > 240)
                        {
                            enemies.Remove(enemies[i]);
                        }
                    }
                    catch
                    {
                    }
                }
                // These loops step the index back after a removal too.
                for (int i = 0; i < powerups.Count; i++)
                {
                    if (powerups[i].isDone)
                        powerups.Remove(powerups[i--]);
                }

                for (int i = 0; i < playerControls.bullets.Count; i++)
                {
                    if (playerControls.bullets[i].isDone)
                        playerControls.bullets.Remove(playerControls.bullets[i--]);
                }
            }

            if (gameState == GameState.Victory)
            {
                // This loop body runs once per entry into the branch: it adds the score to each
                // player a single time and calls LevelUp for anyone whose experience exceeds the
                // amount needed.
                while (!give_rewards_done)
                {
                    foreach (Player p in players)
                    {
                        if (!give_exp_done)
                            p.current_experience += score;

                        if (p.current_experience > p.needed_experience)
                        {
                            p.LevelUp(magicks, techs, device);
                        }
                        else
                            p.level_up = false;
                    }
                    give_rewards_done = true;
                }

                // Set after the loop so that later passes, started again when give_rewards_done is
                // cleared, level players up without adding the score a second time.
                give_exp_done = true;

                if (menuTimer == 0)
                {
                    // Each confirm shows the next player. After the last one, any player still
                    // over the threshold and below level 99 restarts the page at player 0 and
                    // reruns the level-up pass, which lets several level-ups come from one reward.
                    if (state.IsKeyDown(Keys.Enter) || gamepad_state.Buttons.A == ButtonState.Pressed)
                    {
                        pos[2].X += 1;
                        menuTimer = 300;
                        if (pos[2].X > (players.Count - 1))
                        {
                            int count = 0;
                            foreach (Player p in players)
                            {
                                if ((p.current_experience > p.needed_experience) && (p.level < 99))
                                {
                                    pos[2].X = 0;
                                    give_rewards_done = false;
                                }
                                // count adds up players who cannot level further; once it equals
                                // players.Count, the stage returns to Explore with a scene chosen
                                // by levelType and sets done.
                                if ((p.current_experience <= p.needed_experience) || (p.level >= 99))
                                {
                                    count++;
                                    if (count == players.Count)
                                    {
                                        pos[2].X = 0;
                                        current_state = Main.GameState.Explore;
                                        if (levelType == 0)
                                            scene = new Scene("Smooth Sailing");
                                        if (levelType == 1)
                                            scene = new Scene("New Destination");
                                        if (levelType == 2)
                                            scene = new Scene("Grand Confrontation");
                                        done = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Hands the loss to the main game through the ref state on every update while in this
            // state.
            if (gameState == GameState.GameOver)
            {
                current_state = Main.GameState.GameOver;
            }
        }

        public void Draw(SpriteBatch batch, GraphicsDeviceManager graphics, GraphicsDevice device, Battle battle, Font font, List<Player> players)
        {

            // The backdrop is drawn in its own sprite batch that keeps device state, and is closed
            // before the 3D ship, enemy and powerup models are drawn.
            if (gameState == GameState.Active || gameState == GameState.Cutscene)
            {
                batch.Begin(SpriteBlendMode.None, SpriteSortMode.BackToFront, SaveStateMode.SaveState);
                bkg.Draw(batch);
                batch.End();
                playerControls.Draw(graphics, device);
                foreach (EnemyShip e in enemies)
                {
                    e.Draw(graphics, device, playerControls);
                }
                foreach (Powerup p in powerups)
                {
                    p.Draw(graphics, device, playerControls);
                }
            }
            // The results page shows the player chosen by pos[2].X, with a "Leveled Up!" line when
            // that player's level_up flag is set.
            if (gameState == GameState.Victory)
            {
                batch.Begin();
                batch.Draw(menu_tex, new Rectangle(0, 0, 640, 480), Color.White);
                font.Draw(batch, font.large, "Battle Experience... " + score.ToString(), new Vector2(32, 32));
                if (players[(int)pos[2].X].level_up)
                {
                    font.Draw(batch, font.medium, players[(int)pos[2].X].name + " Leveled Up!", new Vector2(32, 160));
                }
                if (!players[(int)pos[2].X].level_up)
                {
                    font.Draw(batch, font.medium, players[(int)pos[2].X].name, new Vector2(32, 160));
                }
                font.Draw(batch, font.medium, "VP: " + players[(int)pos[2].X].hp + " / " + players[(int)pos[2].X].max_hp, new Vector2(32, 192));
                font.Draw(batch, font.medium, "SP: " + players[(int)pos[2].X].mp + " / " + players[(int)pos[2].X].max_mp, new Vector2(32, 224));
                font.Draw(batch, font.medium, "ATK: " + players[(int)pos[2].X].base_attack, new Vector2(32, 256));
                font.Draw(batch, font.medium, "DEF: " + players[(int)pos[2].X].base_defense, new Vector2(32, 288));
                font.Draw(batch, font.medium, "S-ATK: " + players[(int)pos[2].X].s_attack, new Vector2(32, 320));
                font.Draw(batch, font.medium, "S-DEF: " + players[(int)pos[2].X].s_defense, new Vector2(32, 352));
                batch.End();
            }
        }
    }
}
