using System;
using System.Collections.Generic;
using StarCross;
using TEA;
using Xunit;

namespace StarCross.Tests
{
    public class BattleTests
    {
        // A new game whose first step on the map rolls an encounter; the battle waits for the
        // party's first turn. At "# <name>" the test's step runs.
        const string Encounter = Play.NewGame + "S 13\n# turn\n";

        // Unless the foes may act, they wait, so the member's menu stays open.
        static Play Fight(string keys, Action<string, Main> steps = null, bool foes_act = false)
        {
            return new Play(Encounter + keys, steps: (step, game) =>
            {
                if (step == "start")
                    game.players[0].random_encounter = new Play.Dice(15);
                if (step == "battle")
                {
                    game.players[0].random_encounter = new Play.Dice(0);
                    if (!foes_act)
                        foreach (Enemy e in game.enemies)
                            e.move_speed = 0;
                }
                // Waits for the member's turn, with the battle menu open.
                Battle battle = BattleOf(game);
                if (step == "turn" && !(battle.battle_state == Battle.BattleState.player && battle.battle_menu_state == TEA.Battle.MenuState.main && battle.fight_scene_timer == 0))
                    Play.current.Then("wait 5\n# turn\n");
                if (steps != null)
                    steps(step, game);
            });
        }

        static Battle BattleOf(Main game)
        {
            return (Battle)typeof(Main).GetField("battle", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(game);
        }

        // Every foe but the first already beaten, the first at 1 Vp.
        static void Weak(Main game)
        {
            foreach (Enemy e in game.enemies)
                e.hp = 0;
            game.enemies[0].hp = 1;
        }

        [Fact]
        public void WalkingOnTheStartMapMeetsEntlingsAndTwoTails()
        {
            Play play = Fight("# battle\n");

            Assert.Equal(Main.GameState.Battle, play.game.current_state);
            Assert.NotEmpty(play.game.enemies);
            Assert.All(play.game.enemies, e => Assert.Contains(e.name, new[] { "Entling", "Two Tails" }));
            Assert.Contains("Attack\nItems\nMelee\nChakra\nGuard\nRun", play.output);
        }

        [Fact]
        public void ParalyzedFoesGetNoTurns()
        {
            List<float> gauges = new List<float>();
            Fight("# battle\n# paralyze\nwait 20\n# gauge\n", (step, game) =>
            {
                Battle battle = BattleOf(game);
                if (step == "paralyze")
                {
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
            }, foes_act: true);

            Assert.All(gauges, g => Assert.Equal(0, g));
        }
    }
}
