/*
 * Runs whole battles through Play, which plays the game on a key script and calls back at each "#
 * <name>" line, then checks the game's state and the text it drew. Fight joins a starting script
 * (Encounter by default, Boss for the lake fight) with a test's keys. It also wraps the test's
 * step callback in shared handling: it replaces random_encounter at start and battle, and polls at
 * each "turn" until the party can act. Tests set hp, stats and statuses inside their steps to
 * force the case they check, and reach the battle, menu, map and sound objects through
 * Play.current.Get by name.
 */
using System;
using System.Collections.Generic;
using TEA;
using Xunit;

namespace StarCross.Tests
{
    public class BattleTests
    {
        // A new game whose first step on the map rolls an encounter; the battle waits for the
        // party's first turn. At "# <name>" the test's step runs.
        const string Encounter = Play.NewGame + "S 13\n# turn\n";

        // The first boss: SunlitPath, EveningPath, then QuietLake's scene pages on to the battle;
        // a load screen on the way is dismissed first.
        const string Boss = Play.NewGame + "W 30\nwait 60\nEnter\nD 120\nwait 60\nEnter\nD 70\n" + Play.Arrive + "Enter\n# turn\n";

        /// <summary>
        /// At each step the shared handling runs first and the test's own steps after it, so a test
        /// step sees, and can overwrite, what the handling set. The start replacement is skipped
        /// for the Boss script, whose battle comes from a scene.
        /// </summary>
        static Play Fight(string keys, Action<string, Main> steps = null, string from = Encounter)
        {
            return new Play(from + keys, steps: (step, game) =>
            {
                if (step == "start" && from == Encounter)
                    game.players[0].random_encounter = new Play.Dice(15);
                if (step == "battle")
                    game.players[0].random_encounter = new Play.Dice(0);
                // Waits for the member's turn, with the battle menu open, then for the turn's
                // 300 ms before keys are read.
                Battle battle = Play.current.Get<Battle>("battle");
                // When the condition fails, the step queues itself again after 5 frames, so
                // polling repeats with no cap. Once it holds, 20 frames at the loop's 1/60 s come
                // to about 333 ms, which is past the turn's 300 ms.
                if (step == "turn")
                    Play.current.Then(game.current_state == Main.GameState.Battle && battle.battle_state == Battle.BattleState.player && battle.fight_scene_timer == 0 ? "wait 20\n" : "wait 5\n# turn\n");
                if (steps != null)
                    steps(step, game);
            });
        }

        [Fact]
        public void WalkingOnTheStartMapMeetsEntlingsAndTwoTails()
        {
            Play play = Fight("# battle\n");

            Assert.Equal(Main.GameState.Battle, play.game.current_state);
            Assert.NotEmpty(play.game.enemies);
            Assert.All(play.game.enemies, e => Assert.Contains(e.name, new[] { "Entling", "Two Tails" }));
            Assert.Contains("Attack\nItems\nMelee\nChakra\nGuard\nRun", play.output);
            // 640 / 480 comes from the 640 by 480 back buffer that GraphicsDeviceManager starts
            // with.
            Assert.Equal(640f / 480, play.Get<Battle>("battle").aspect_ratio);
        }

        [Fact]
        public void ParalyzedFoesGetNoTurns()
        {
            List<float> gauges = new List<float>();
            Fight("# battle\n# paralyze\nwait 20\n# gauge\n", (step, game) =>
            {
                Battle battle = Play.current.Get<Battle>("battle");
                if (step == "paralyze")
                {
                    // Every gauge is zeroed at the same moment, so any foe timer that moved during
                    // the next 20 frames would show as nonzero. Each foe must carry a status named
                    // Paralyze, since Find gives null otherwise.
                    battle.player_turn_timer[0] = 0;
                    foreach (Enemy e in game.enemies)
                    {
                        battle.enemy_turn_timer[e.party_slot] = 0;
                        e.statuses.Find(s => s.name == "Paralyze").isInUse = true;
                    }
                }
                if (step == "gauge")
                    foreach (Enemy e in game.enemies)
                        gauges.Add(battle.enemy_turn_timer[e.party_slot]);
            });

            Assert.All(gauges, g => Assert.Equal(0, g));
        }

        [Fact]
        public void AttackTakesTheMembersAttackLessTheFoesDefense()
        {
            int hp = 0, expected = 0, max = 0;
            Fight("# battle\nEnter\nEnter\n# hit\n", (step, game) =>
            {
                if (step == "hit")
                {
                    Enemy foe = game.enemies[0];
                    Player riel = game.players[0];
                    hp = foe.hp;
                    max = foe.max_hp;
                    // The hit is attack plus weapon bonus less defense. With base_attack 10,
                    // stat_bonus 2 and base_defense 4, a foe of 40 max hp is left at 32.
                    expected = foe.max_hp - (riel.base_attack + riel.weapon.stat_bonus - foe.base_defense);
                }
            });

            Assert.Equal(expected, hp);
            // Rules out the case where the formula gives 0 and the foe was never hit.
            Assert.True(hp < max);
        }

        [Fact]
        public void AnItemUsedOnAMemberHealsAndIsSpent()
        {
            List<int> seen = new List<int>();
            Fight("# battle\nDown\nEnter\nEnter\nEnter\n# used\n", (step, game) =>
            {
                if (step == "battle")
                    game.players[0].hp = 50;
                if (step == "used")
                {
                    seen.Add(game.players[0].hp);
                    seen.Add(game.items.Find(i => i.name == "Herbal Leaf").quantity);
                }
            });

            // From 50 hp, 80 means the Herbal Leaf healed 30. A count of 2 left means one was
            // spent, as long as the party starts with three.
            Assert.Equal(new[] { 80, 2 }, seen);
        }

        // With nothing to list, Down and Enter in Items, Melee or Chakra leave the list as it is.
        [Theory]
        [InlineData(1, Battle.MenuState.items)]
        [InlineData(2, Battle.MenuState.techs)]
        [InlineData(3, Battle.MenuState.magicks)]
        public void AnEmptyListHoldsItsCursor(int row, Battle.MenuState list)
        {
            // row counts the Downs from Attack: 1 reaches Items, 2 Melee and 3 Chakra, so row 2
            // gives "Down\nDown\n". Enter opens that list, and the Down and Enter inside it must
            // leave battle_menu_state on the list.
            Play play = Fight("# battle\n" + string.Concat(System.Linq.Enumerable.Repeat("Down\n", row)) + "Enter\nDown\nEnter\n", (step, game) =>
            {
                if (step == "battle")
                {
                    // Items stay listed with quantity 0, while techs and magicks are emptied.
                    game.items.ForEach(i => i.quantity = 0);
                    game.techs.Clear();
                    game.magicks.Clear();
                }
            });

            Assert.Equal(list, play.Get<Battle>("battle").battle_menu_state);
        }

        [Fact]
        public void MeleeUsesATechAndCostsItsSp()
        {
            List<int> seen = new List<int>();
            Fight("# battle\nDown\nDown\nEnter\nEnter\nEnter\n# used\n", (step, game) =>
            {
                if (step == "used")
                {
                    // mp is read against 30, so this is the sp spent only if the member starts the
                    // battle with 30. The first tech the Enter picks must be Slash for the costs
                    // to match.
                    seen.Add(30 - game.players[0].mp);
                    seen.Add(game.techs.Find(t => t.name == "Slash").sp_consumption);
                    seen.Add(game.enemies[0].max_hp - game.enemies[0].hp);
                }
            });

            Assert.Equal(seen[1], seen[0]);
            Assert.True(seen[2] > 0);
        }

        [Fact]
        public void ChakraCastsAMagickAndCostsItsSp()
        {
            List<int> seen = new List<int>();
            Fight("# battle\nDown\nDown\nDown\nEnter\nEnter\nEnter\n# used\n", (step, game) =>
            {
                if (step == "used")
                {
                    // This is read the same way as in Melee: 30 less mp is the sp spent, and it is
                    // matched against Fire Blast, the magick the first Enter in the list must
                    // pick.
                    seen.Add(30 - game.players[0].mp);
                    seen.Add(game.magicks.Find(m => m.name == "Fire Blast").sp_consumption);
                    seen.Add(game.enemies[0].max_hp - game.enemies[0].hp);
                }
            });

            Assert.Equal(seen[1], seen[0]);
            Assert.True(seen[2] > 0);
        }

        [Fact]
        public void GuardHalvesAFoesHitUntilTheMembersNextTurn()
        {
            List<int> damage = new List<int>();
            Fight("# battle\nDown\nDown\nDown\nDown\nEnter\n# guarded\n", (step, game) =>
            {
                List<Enemy> enemies = game.enemies;
                List<Player> players = game.players;
                if (step == "guarded")
                {
                    enemies[0].base_attack = 40;
                    // Guard leaves defend at 2. The first hit is taken at that value and the
                    // second after defend is put back to 1. With a full hit of 15, the guarded one
                    // must be 15 / 2 = 7 in integer division.
                    damage.Add(players[0].defend);
                    damage.Add(enemies[0].Attack(0, 0, 0, ref enemies, ref players));
                    players[0].defend = 1;
                    damage.Add(enemies[0].Attack(0, 0, 0, ref enemies, ref players));
                }
            });

            Assert.Equal(2, damage[0]);
            Assert.Equal(damage[2] / 2, damage[1]);
        }

        // A hit, from either side on either side, that leaves exactly no hp knocks out.
        [Fact]
        public void AHitThatLeavesNoHpKnocksOut()
        {
            List<string> seen = new List<string>();
            Fight("# battle\n# hits\n", (step, game) =>
            {
                List<Enemy> enemies = game.enemies;
                List<Player> players = game.players;
                if (step == "hits")
                {
                    enemies[0].base_attack = 40;
                    // Attack returns the hit it dealt. Overwriting hp with that hit makes the
                    // identical second hit leave exactly 0; for example, a hit of 17 takes 17 hp
                    // to 0.
                    players[0].hp = enemies[0].Attack(0, 0, 0, ref enemies, ref players);
                    enemies[0].Attack(0, 0, 0, ref enemies, ref players);
                    seen.Add(players[0].hp + " " + players[0].bad_status);
                    enemies[0].hp = enemies[0].Attack(0, 1, 0, ref enemies, ref players);
                    enemies[0].Attack(0, 1, 0, ref enemies, ref players);
                    seen.Add(enemies[0].hp + " " + enemies[0].bad_status);
                    // The foe is restored and cleared of KO before the member's hit, which the
                    // same trick then brings to exactly 0.
                    enemies[0].hp = enemies[0].max_hp;
                    enemies[0].bad_status = "";
                    enemies[0].hp = players[0].Attack(0, 0, 0, ref enemies, ref players);
                    players[0].Attack(0, 0, 0, ref enemies, ref players);
                    seen.Add(enemies[0].hp + " " + enemies[0].bad_status);
                }
            });

            Assert.Equal(new[] { "0 KO", "0 KO", "0 KO" }, seen);
        }

        [Fact]
        public void RunLeavesARandomBattleForTheMap()
        {
            // Five Downs from Attack reach Run.
            Play play = Fight("# battle\nDown\nDown\nDown\nDown\nDown\nEnter\nEnter\n");

            Assert.Equal(Main.GameState.Explore, play.game.current_state);
            Assert.Empty(play.game.enemies);
            Assert.Equal("Too Quiet", play.Get<Sound>("sound").bgm.Name);
        }

        [Fact]
        public void VictoryShowsTheRewardsAndGivesTheCurrency()
        {
            int xp = 0, gold = 0, before = 0;
            // xp and gold sum every foe, including the one left standing, since the Attack that
            // follows knocks it out. The 70-frame wait lets the results appear before Enter closes
            // them.
            Play play = Fight("# battle\nEnter\nEnter\nwait 70\nEnter\n", (step, game) =>
            {
                if (step == "battle")
                {
                    // One foe left standing with one hp.
                    game.enemies.ForEach(e => { e.hp = 0; e.bad_status = "KO"; xp += e.reward_xp; gold += e.reward_gold; });
                    game.enemies[0].hp = 1;
                    game.enemies[0].bad_status = "";
                    before = Play.current.Get<Menu>("menu").gold;
                }
            });

            Assert.Contains("Battle Experience... " + xp + "\nCurrency... " + gold + "\nItems... ", play.output);
            Assert.Equal(Main.GameState.Explore, play.game.current_state);
            Assert.Equal(before + gold, play.Get<Menu>("menu").gold);
            // This equals the whole reward only if the member started the battle with no
            // experience.
            Assert.Equal(xp, play.game.players[0].current_experience);
            Assert.Equal("Too Quiet", play.Get<Sound>("sound").bgm.Name);
        }

        [Fact]
        public void AVictoryOfTwoLevelsGivesTheCurrencyOnce()
        {
            int gold = 0, before = 0, pages = 0;
            Play play = Fight("# battle\nEnter\nEnter\nwait 70\n# pages\n", (step, game) =>
            {
                if (step == "battle")
                {
                    game.enemies.ForEach(e => { e.hp = 0; e.bad_status = "KO"; gold += e.reward_gold; });
                    game.enemies[0].hp = 1;
                    game.enemies[0].bad_status = "";
                    // Past the first threshold (20) and the second (42).
                    game.players[0].current_experience = 43;
                    before = Play.current.Get<Menu>("menu").gold;
                }
                // A results page a level, each confirmed.
                if (step == "pages" && game.current_state == Main.GameState.Battle && pages++ < 10)
                    Play.current.Then("Enter\n# pages\n");
            });

            // Two levels up from a start at level 1.
            Assert.Equal(3, play.game.players[0].level);
            Assert.Contains("Currency... " + gold + "\n", play.output);
            // Comparing the menu total with a single sum shows the currency was added once across
            // both pages.
            Assert.Equal(before + gold, play.Get<Menu>("menu").gold);
        }

        [Fact]
        public void DefeatShowsGameOverAndEscReturnsToTheStart()
        {
            // Guard (four Downs) spends the turn. With 1 hp against foes whose only move is an
            // attack with base_attack 99, the next foe hit leads to Game Over. 200 frames are
            // about 3.3 s at 60 a second.
            Play play = Fight("# battle\nDown\nDown\nDown\nDown\nEnter\nwait 200\n# over\nEscape\n", (step, game) =>
            {
                if (step == "battle")
                {
                    game.players[0].hp = 1;
                    game.enemies.ForEach(e => { e.moves = new[] { "attack" }; e.base_attack = 99; });
                }
                if (step == "over")
                    Assert.Equal(Main.GameState.GameOver, game.current_state);
            });

            Assert.Contains("Game Over\nAnd So The Tale Ends...\nPress Esc to Return to Title Screen", play.output);
            Assert.Equal(Main.GameState.Start, play.game.current_state);
            // After Escape, the title prompt must be the last text drawn.
            Assert.EndsWith("Press Space\n", play.output);
        }

        [Fact]
        public void TheLakeGuardianCantBeRunFromAndItsDefeatLeadsToTheCabin()
        {
            List<string> seen = new List<string>();
            // Run (five Downs) must be refused by this foe, leaving the battle on the member's
            // turn. Then one hp lets the Attack win.
            Play play = Fight("Down\nDown\nDown\nDown\nDown\nEnter\n# refused\nEnter\nEnter\nwait 70\n# after\n", (step, game) =>
            {
                Battle battle = Play.current.Get<Battle>("battle");
                if (step == "refused")
                {
                    seen.Add(game.enemies[0].name + " " + battle.battle_state);
                    game.enemies[0].hp = 1;
                }
                // The results page on, then the scene.
                if (step == "after" && Play.current.Get<Map>("map").name != "MountainForest_Cabin" && seen.Count < 20)
                {
                    // Each pass adds one entry, and the refused entry is already there, so the
                    // loop sends at most 19 Enters before the map must be the cabin.
                    seen.Add(step);
                    Play.current.Then("Enter\n# after\n");
                }
            }, Boss);

            Assert.Equal("Lake Guardian player", seen[0]);
            Assert.Contains("What was that noise?", play.output);
            Assert.Contains("Battle Experience... 60", play.output);
            Assert.Contains("I am so sorry...", play.After("Battle Experience... 60"));
            Assert.Equal("MountainForest_Cabin", play.Get<Map>("map").name);
        }
    }
}
