/*
 * Checks saving and resuming through the real menus. One run plays into a save, and a second run
 * given the same home folder resumes it through Resume Story. The resumed run is then checked for
 * the party, map, items, flags and music. The other tests cover empty slots and a new game
 * clearing map state left by an earlier run.
 */
using System.IO;
using Microsoft.Xna.Framework;
using TEA;
using Xunit;

namespace StarCross.Tests
{
    public class SaveTests
    {
        /// <summary>
        /// Builds the path of a file in the saved-games folder under the play's home, the same
        /// folder Play.Saved fills.
        /// </summary>
        static string Saved(Play play, string file)
        {
            return Path.Combine(play.home, "SavedGames", "StarCross", "Data", "SavedGames", file);
        }

        [Fact]
        public void SavedGameResumesWhereItWasSaved()
        {
            // The first chest opened, then saved on SunlitPath in slot 2.
            Play saved = new Play(Play.NewGame + "D 40\nEnter\nEnter\nA 40\nW 40\nwait 60\nEnter\nS 10\nM\nDown\nDown\nDown\nDown\nDown\nEnter\nDown\nEnter\n",
                steps: (step, game) => { if (step == "start") { game.players[0].hp = 77; } });

            // Save files are numbered from zero, so the save in the second row is Saves_1.
            Assert.True(File.Exists(Saved(saved, "Saves_1.tea")));
            // Slot 1's row shows the play time.
            Assert.Contains("--Empty File--\n0:0:0\n0:0:", saved.output);
            Vector3 at = saved.game.players[0].pos;

            // Same home as the first run, so Resume Story finds its save; the second Down picks
            // the second row.
            Play resumed = new Play("Space\nDown\nEnter\nDown\nEnter\n", saved.home);

            Assert.Equal(Main.GameState.Explore, resumed.game.current_state);
            Assert.Equal("MountainForest_SunlitPath", resumed.Get<Map>("map").name);
            // Only X and Z are compared, each against the saved value truncated to int.
            Assert.Equal((int)at.X, resumed.game.players[0].pos.X);
            Assert.Equal((int)at.Z, resumed.game.players[0].pos.Z);
            Assert.Equal(77, resumed.game.players[0].hp);
            Assert.Equal("Foil Blade", resumed.game.players[0].weapon.name);
            Assert.Equal(5, resumed.game.items.Find(i => i.name == "Herbal Leaf").quantity);
            Assert.Equal(1, resumed.Get<int[]>("event_handle")[1]);
            Assert.Equal(new[] { "Slash", "First Aid" }, resumed.game.techs.ConvertAll(t => t.name));
            Assert.Equal("Too Quiet", resumed.Get<Sound>("sound").bgm.Name);
        }

        [Fact]
        public void ResumeStoryShowsEmptySlotsWhichLoadNothing()
        {
            Play play = new Play("Space\nDown\nEnter\nEnter\n# slot\nBack\n");

            Assert.Contains("--Empty File--\n0:0:0\n--Empty File--\n0:0:0\n--Empty File--\n0:0:0\n--Empty File--\n0:0:0", play.output);
            Assert.Equal(Main.GameState.Title, play.game.current_state);
            Assert.EndsWith("Begin Story\nResume Story\nEnd Story\n", play.output);
        }

        [Fact]
        public void NewGameAfterASavedOneClearsTheMapState()
        {
            Play first = new Play(Play.NewGame + "W 30\nwait 60\nEnter\n");
            // Walking W 30 changes the map, which writes the starting map's state under MapData.
            Assert.True(File.Exists(Saved(first, "MapData/MountainForest_Start.tea")));

            Play second = new Play(Play.NewGame, first.home);

            // The new game in the same home removes the whole MapData folder, not just the
            // starting map's file.
            Assert.False(Directory.Exists(Saved(second, "MapData")));
        }
    }
}
