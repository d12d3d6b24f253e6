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

        static Play Fight(string keys, Action<string, Main> steps = null)
        {
            return new Play(Encounter + keys, steps: (step, game) =>
            {
                if (step == "start")
                    game.players[0].random_encounter = new Play.Dice(15);
                if (step == "battle")
                    game.players[0].random_encounter = new Play.Dice(0);
                // Waits for the member's turn, with the battle menu open.
                Battle battle = Play.current.Get<Battle>("battle");
                if (step == "turn" && !(battle.battle_state == Battle.BattleState.player && battle.battle_menu_state == TEA.Battle.MenuState.main && battle.fight_scene_timer == 0))
                    Play.current.Then("wait 5\n# turn\n");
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
    }
}
