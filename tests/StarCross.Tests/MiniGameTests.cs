/*
 * Tests the starship shooting stage reached from a hand-made save on EscapeTrail. Fly resumes that
 * save and runs the Flight script. At "# flying" it sets the stage's timer to int.MaxValue and
 * empties its foe list, so the only foes, bullets and powerups are those a test places. From then
 * on, each step is passed with the stage to the test's own callback. The tests cover moving and
 * firing, scoring, damage from rams and shots, powerups, the boss and victory, and game over.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TEA;
using Xunit;

namespace StarCross.Tests
{
    public class MiniGameTests
    {
        // From the hand-made save on EscapeTrail: talking to Priar plays "On The Run", "That" takes
        // the party to the cockpit, "Maiden Voyage" starts the stage and its scene is paged on.
        const string Flight = Play.Resume + "Enter\nEnter\nEnter\n" + Play.Arrive + "Enter\nEnter\n# flying\n";

        // The stage at "# flying", cleared of foes and spawning no more, then the test's steps.
        static Play Fly(string keys, Action<string, MiniGameStarShip, Main> steps = null)
        {
            return new Play(Flight + keys, Play.Saved("EscapeTrail"), (step, game) =>
            {
                if (step == "flying")
                {
                    game.miniGameStarShip.timer = int.MaxValue;
                    game.miniGameStarShip.enemies.Clear();
                }
                // Steps are forwarded only while the stage exists, so earlier steps such as
                // "start" never hand the test a null stage.
                if (steps != null && game.miniGameStarShip != null)
                    steps(step, game.miniGameStarShip, game);
            });
        }

        // A foe that never fires, at the given place.
        static EnemyShip Foe(MiniGameStarShip stage, Main game, Vector3 at)
        {
            EnemyShip foe = new EnemyShip(game.device, stage.enemyShip, stage.enemyBullet, 1, "", "", 2, 0, false);
            foe.pos = at;
            stage.enemies.Add(foe);
            return foe;
        }

        [Fact]
        public void TheStageOpensWithItsSceneThenTheShipFliesAndFires()
        {
            List<float> seen = new List<float>();
            // The ship starts at X 0 and Left 20 moves it to -40, two per count. One Space then
            // puts one bullet in flight.
            Play play = Fly("Left 20\n# moved\nSpace\n# fired\n", (step, stage, game) =>
            {
                if (step == "moved")
                    seen.Add(stage.playerControls.pos.X);
                if (step == "fired")
                    seen.Add(stage.playerControls.bullets.Count);
            });

            Assert.Contains("Fighters on our tail! Arrows to steer, Space to fire!\n\nSp: 0\nAp: 10/10", play.output);
            Assert.Equal(new[] { -40f, 1f }, seen);
            Assert.Equal(Main.GameState.MiniGame, play.game.current_state);
            Assert.Equal("Space Battle", play.Get<Sound>("sound").bgm.Name);
        }

        [Fact]
        public void ShotsDestroyAFoeAndRaiseTheScore()
        {
            EnemyShip foe = null;
            // A foe straight ahead at Z -100 sits in the line of 40 counts of fire, so it is
            // hidden and the score goes from 0 to 1.
            Play play = Fly("Space 40\n", (step, stage, game) =>
            {
                if (step == "flying")
                    foe = Foe(stage, game, new Vector3(0, 0, -100));
            });

            Assert.True(foe.is_hidden);
            Assert.Equal(1, play.game.miniGameStarShip.score);
            Assert.Contains("Sp: 1\n", play.output);
        }

        [Fact]
        public void RammingAFoeCostsTwoApAndAShotOne()
        {
            List<int> ap = new List<int>();
            // A foe placed on the ship at the origin rams it, taking Ap from 10 to 8. A second
            // foe's two bullets at the origin cost one each, so 8 becomes 6.
            Fly("wait 2\n# rammed\n# shot\nwait 2\n# hit\n", (step, stage, game) =>
            {
                if (step == "flying")
                    Foe(stage, game, Vector3.Zero);
                if (step == "rammed")
                    ap.Add(stage.playerControls.hp);
                if (step == "shot")
                    Foe(stage, game, new Vector3(100, 0, -200)).bullets.AddRange(new[] { new Bullet(Vector3.Zero, Vector3.Zero), new Bullet(Vector3.Zero, Vector3.Zero) });
                if (step == "hit")
                    ap.Add(stage.playerControls.hp);
            });

            Assert.Equal(new[] { 8, 6 }, ap);
        }

        [Fact]
        public void APowerupArmsTheShipOnlyWhenItTouches()
        {
            List<string> weapons = new List<string>();
            // The Tri powerup placed at (150, 0, -200) stays out of reach, so the weapon is still
            // Standard. The Duo powerup set on the ship's own position is picked up.
            Fly("wait 2\n# far\n# near\nwait 2\n# took\n", (step, stage, game) =>
            {
                if (step == "flying")
                    stage.powerups.Add(new Powerup(stage.powerup, new Vector3(150, 0, -200), 2, StarShip.Weapon.Tri));
                if (step == "far")
                    weapons.Add(stage.playerControls.weapon.ToString());
                if (step == "near")
                    stage.powerups.Add(new Powerup(stage.powerup, stage.playerControls.pos, 0, StarShip.Weapon.Duo));
                if (step == "took")
                    weapons.Add(stage.playerControls.weapon.ToString());
            });

            Assert.Equal(new[] { "Standard", "Duo" }, weapons);
        }

        [Fact]
        public void TheBossComesWhenTheBackdropHasScrolledAndItsDefeatEndsTheStage()
        {
            List<string> seen = new List<string>();
            // Setting the backdrop's Y to -1 at the start makes the boss appear within 30 waits.
            // At "# boss" it sits alone with 50 hp and is given 1 hp, no speed and X 0 so that
            // Space 30 lands a hit.
            Play play = Fly("wait 30\n# boss\nEnter\nSpace 30\n# won\nEnter\n", (step, stage, game) =>
            {
                if (step == "flying")
                    stage.bkg.pos.Y = -1;
                if (step == "boss")
                {
                    EnemyShip boss = stage.enemies.Find(e => e.isBoss);
                    seen.Add(stage.enemies.Count + " " + boss.hp);
                    boss.hp = 1;
                    boss.movement_speed = 0;
                    boss.pos.X = 0;
                }
                if (step == "won")
                    seen.Add(stage.gameState.ToString());
            });

            Assert.Equal(new[] { "1 50", "Victory" }, seen);
            Assert.Contains("Their ace is coming in!", play.output);
            // The 10 experience won shows on the result screen, and after Enter the party is back
            // exploring the cockpit with the field music.
            Assert.Contains("Battle Experience... 10\nRiel Gevant\nVP: 120 / 120", play.output);
            Assert.Equal(10, play.game.players[0].current_experience);
            Assert.Equal(Main.GameState.Explore, play.game.current_state);
            Assert.Equal("PriarShip_Cockpit", play.Get<Map>("map").name);
            Assert.Equal("Get Moving", play.Get<Sound>("sound").bgm.Name);
            Assert.Contains("We made it. Smooth sailing from here.", play.After("Battle Experience... 10"));
        }

        [Fact]
        public void RammingAFoeWithTheLastApEndsTheFlight()
        {
            // A ram costs 2, so starting at 2 Ap leaves 0 and ends the flight.
            Play play = Fly("wait 5\n", (step, stage, game) =>
            {
                if (step == "flying")
                {
                    stage.playerControls.hp = 2;
                    Foe(stage, game, Vector3.Zero);
                }
            });

            Assert.Equal(Main.GameState.GameOver, play.game.current_state);
        }

        [Fact]
        public void LosingTheLastApShowsGameOverAndEscReturnsToTheStart()
        {
            // One bullet takes the last Ap, so the game is over by "# over". Escape then goes back
            // to the title, which is the last thing shown.
            Play play = Fly("wait 5\n# over\nEscape\n", (step, stage, game) =>
            {
                if (step == "flying")
                {
                    stage.playerControls.hp = 1;
                    Foe(stage, game, new Vector3(100, 0, -200)).bullets.Add(new Bullet(Vector3.Zero, Vector3.Zero));
                }
                if (step == "over")
                    Assert.Equal(Main.GameState.GameOver, game.current_state);
            });

            Assert.Contains("Game Over\nAnd So The Tale Ends...\nPress Esc to Return to Title Screen", play.output);
            Assert.Equal(Main.GameState.Start, play.game.current_state);
            Assert.EndsWith("Press Space\n", play.output);
        }
    }
}
