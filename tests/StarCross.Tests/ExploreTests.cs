/*
 * Drives the game from scripted input through the Play harness and checks exploring: the story's
 * opening, walking against the camera, talking, map exits, the chest's one-time reward, a scripted
 * scene and the load screen. Each script mixes key names with counts, "wait" lines and "# name"
 * markers. An optional steps callback gets each marker's name with the running game, so a test can
 * record state or change it mid-run. Assertions then read the harness's text output, the game's
 * public fields, or fields fetched by name through Get.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TEA;
using Xunit;

namespace StarCross.Tests
{
    public class ExploreTests
    {
        [Fact]
        public void BeginStoryPlaysThePrologueThenTheStartDialogueOnTheFirstMap()
        {
            Play play = new Play("Space\nEnter\nwait 5\nBack\nwait 5\nEnter\n");

            Assert.Contains("Long ago the stars were crossed by many peoples.", play.output);
            // After gives only the output following that line, so the next check can match only
            // the dialogue shown once the prologue is over.
            string explore = play.After("Another quiet morning on the mountain.");
            Assert.Contains("I should get moving.", explore);
            Assert.Equal(Main.GameState.Explore, play.game.current_state);
            Assert.Equal("MountainForest_Start", play.Get<Map>("map").name);
            // These new-game defaults are where every Play.NewGame script in the other tests
            // begins.
            Assert.Equal(new Vector3(160, 0, 64), play.game.players[0].pos);
            Assert.Equal("Foil Blade", play.game.players[0].weapon.name);
        }

        [Fact]
        public void WalkingFollowsTheCameraAndStopsAtTheMapsEdge()
        {
            List<Vector3> seen = new List<Vector3>();
            // The callback skips "start", so seen[0] is taken at "# walked" after S 10 and seen[1]
            // at "# edge" after D 400.
            Play play = new Play(Play.NewGame + "S 10\n# walked\nD 400\n# edge\nLeft 20\nW 10\n",
                steps: (step, game) => { if (step != "start") seen.Add(game.players[0].pos); });

            // S raises Z, and ten counts take it from the start's 64 to 84 while X stays at 160.
            Assert.Equal(84, seen[0].Z);
            Assert.Equal(160, seen[0].X);
            // D 400 pushes right for far longer than reaching 628 needs, so X holding there is the
            // map's edge stopping it.
            Assert.Equal(628, seen[1].X);
            // Left 20 turns the camera to 0.6, and the W 10 after it is measured against that
            // angle.
            Assert.Equal(0.6f, play.game.players[0].camera_angle, 3);
            // Forward at a turned camera moves along both X and Z.
            Assert.InRange(play.game.players[0].pos.X, 610, 627);
            Assert.InRange(play.game.players[0].pos.Z, 60, 83);
        }

        [Fact]
        public void EnterBesideTheVillagerShowsTheVillagersDialogue()
        {
            // A 40 brings Riel beside the villager, so Enter opens a conversation.
            Play play = new Play(Play.NewGame + "A 40\nEnter\n");

            Assert.Contains("Mind the woods, Riel.", play.output);
        }

        [Fact]
        public void ExitsLeadToSunlitPathAndBack()
        {
            List<string> maps = new List<string>();
            // The callback runs inside the Play constructor before play is assigned, so it reaches
            // the harness through Play.current. Each "wait 60" then Enter covers the load screen a
            // map change may show, which takes Enter only after a second.
            Play play = new Play(Play.NewGame + "W 30\nwait 60\nEnter\n# there\nA 60\nwait 60\nEnter\n",
                steps: (step, game) => { if (step == "there") maps.Add(Play.current.Get<Map>("map").name); });

            Assert.Equal("MountainForest_SunlitPath", maps[0]);
            Assert.Equal("MountainForest_Start", play.Get<Map>("map").name);
            // Coming back puts the party at Z 256, the return spot, with X near the start's 160.
            Assert.Equal(256, play.game.players[0].pos.Z);
            Assert.InRange(play.game.players[0].pos.X, 150, 160);
        }

        [Fact]
        public void TheChestGivesTwoHerbalLeavesOnce()
        {
            // The first two Enters open the chest and close its message, and A 40 with D 40 steps
            // away and back so the last two try the same chest again.
            Play play = new Play(Play.NewGame + "D 40\nEnter\nEnter\nA 40\nD 40\nEnter\nEnter\n");

            // Splitting on the message and dropping the first piece leaves one piece per time it
            // was shown, so Single proves it appeared once.
            Assert.Single(play.output.Split("Found 2 Herbal Leaf.")[1..]);
            // 5 is the 3 leaves a new game starts with plus the 2 found, counted once.
            Assert.Equal(5, play.game.items.Find(i => i.name == "Herbal Leaf").quantity);
            Assert.Equal(1, play.Get<int[]>("event_handle")[1]);
        }

        // A scene's MoveNpc phase walks the npc its own path from the first letter, whatever its
        // route was on; a MoveCamera phase then reads its numbers alike in any locale.
        [Fact]
        public void ASceneMovesAnNpcAndThenTheCamera()
        {
            List<float> seen = new List<float>();
            // The culture is swapped for one whose decimal separator is a comma and restored in
            // the finally block, so the scene's "1.5" would come out wrong if it were parsed by
            // locale.
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo comma = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.NumberFormat.NumberGroupSeparator = ".";
            System.Globalization.CultureInfo.CurrentCulture = comma;
            try
            {
                new Play(Play.NewGame + "# scene\nwait 60\n# moved\n", steps: (step, game) =>
                {
                    Npc villager = Play.current.Get<Map>("map").npcs.Find(n => n.name == "Villager001");
                    if (step == "scene")
                    {
                        // A three-step route with slot 2 leaves the villager partway through it
                        // when the scene starts.
                        villager.movement = new[] { "N", "N", "N" };
                        villager.movement_slot = 2;
                        seen.Add(villager.pos.Z);
                        Scene scene = new Scene { on = true, event_handle_switch = 499 };
                        scene.pos.AddRange(new[] { new Vector2(), new Vector2() });
                        scene.header.AddRange(new[] { "MoveNpc", "MoveCamera" });
                        scene.text_1.AddRange(new[] { "Villager001", "1.5" });
                        scene.text_2.AddRange(new[] { "N", "0" });
                        scene.text_3.AddRange(new[] { "", "0" });
                        // The scene field is non-public on Main, so the test sets it through
                        // reflection.
                        typeof(Main).GetField("scene", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(game, scene);
                    }
                    if (step == "moved")
                        seen.AddRange(new[] { villager.pos.Z, game.camera.pos.X });
                });
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }

            // One "N" step lowers the villager's Z by 32, and the camera's X comes out as 1.5
            // under the comma culture.
            Assert.Equal(new[] { seen[0], seen[0] - 32, 1.5f }, seen);
        }

        [Fact]
        public void LoadScreenWaitsASecondBeforeEnterDismissesIt()
        {
            List<Main.GameState> states = new List<Main.GameState>();
            // The Enter right after "# show" comes before a second has passed, so the state at "#
            // early" is still Load. The Enter after wait 60 then returns to exploring.
            Play play = new Play(Play.NewGame + "# show\nEnter\n# early\nwait 60\nEnter\n",
                steps: (step, game) =>
                {
                    // One map change in five shows a load screen: this asks until one does.
                    if (step == "show")
                        while (game.current_state != Main.GameState.Load)
                            game.DisplayLoadScreen();
                    if (step == "early")
                        states.Add(game.current_state);
                });

            Assert.Equal(Main.GameState.Load, states[0]);
            Assert.Equal(Main.GameState.Explore, play.game.current_state);
        }
    }
}
