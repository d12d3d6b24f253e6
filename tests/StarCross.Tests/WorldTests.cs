/*
 * Covers travel between worlds from the Falcon-1 cockpit, the rooms of the Endless Abyss and the
 * ending. Each test starts from a hand-made save whose story flags it sets. After the run, tests
 * read flags back from event_handle along with the map name and the music. Some also record the
 * game state at marker lines in the script.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using StarCross;
using TEA;
using Xunit;

namespace StarCross.Tests
{
    public class WorldTests
    {
        static Play Run(string save, string keys, System.Action<string, Main> steps = null, params int[] flags)
        {
            // flags are index, value pairs written into the save's events file before it is
            // resumed.
            return new Play(Play.Resume + keys, Play.Saved(save, flags), steps);
        }

        [Fact]
        public void TalkingToSarahShowsTheGalaxyAndEnterTravelsToTheChosenWorld()
        {
            List<Main.GameState> states = new List<Main.GameState>();
            // Flag 25 is set to 1; Down then Enter picks a world on the galaxy map, and after Back
            // and a wait the final Enter pages Sarah's line on arrival.
            Play play = Run("Cockpit", "Enter\n# map\nDown\nEnter\n# travelled\nBack\nwait 30\nEnter\n", (step, game) =>
            {
                if (step == "map" || step == "travelled")
                    states.Add(game.current_state);
            }, 25, 1);

            // The # travelled marker finds the game in the Credits state, where the Ancient
            // History text shows, before play goes on at Kragin_LandingSite.
            Assert.Equal(new[] { Main.GameState.WorldMap, Main.GameState.Credits }, states);
            Assert.Contains("Luxon-3", play.output);
            Assert.Contains("Ancient History", play.After("Kragin-2"));
            Assert.Contains("Sarah Triston\nKragin. Keep your eyes open down there.", play.After("Ancient History"));
            Assert.Equal("Kragin_LandingSite", play.Get<Map>("map").name);
            Assert.Equal(new Vector3(192, 0, 208), play.game.players[0].pos);
            Assert.Equal("Gentle Waves", play.Get<Sound>("sound").bgm.Name);
            int[] flags = play.Get<int[]>("event_handle");
            Assert.Equal(new[] { 2, 1 }, new[] { flags[28], flags[51] });
        }

        [Fact]
        public void BackLeavesTheWorldMapWhereThePartyStood()
        {
            Play play = Run("Cockpit", "Enter\nBack\n", null, 25, 1);

            Assert.Equal(Main.GameState.Explore, play.game.current_state);
            Assert.Equal("Falcon-1_Cockpit", play.Get<Map>("map").name);
            Assert.False(play.Get<WorldMap>("worldmap").worldSelected);
        }

        [Fact]
        public void TheElevatorListsTheRoomsReachedAndEnterLoadsOneOfTheFirstBand()
        {
            // With flag 91 at 2 the elevator lists three rooms; Down and Enter pick the second,
            // and the map is matched only by its name's prefix.
            Play play = Run("Abyss", "Enter\nDown\nEnter\n" + Play.Arrive, null, 91, 2);

            Assert.Contains("--The Endless Abyss Holo-Field--\nRoom -- 1\nRoom -- 2\nRoom -- 3\n", play.output);
            Assert.StartsWith("EndlessAbyss_Avia00", play.Get<Map>("map").name);
            Assert.Equal("Too Quiet", play.Get<Sound>("sound").bgm.Name);
            int[] flags = play.Get<int[]>("event_handle");
            Assert.Equal(new[] { 1, 1 }, new[] { flags[89], flags[92] });
        }

        [Fact]
        public void ARoomsExitLeadsDeeperAndEscInTheMenuLeavesForTheLandingSite()
        {
            List<int> rooms = new List<int>();
            // No flags are set; the first room is chosen and each D 50 walk takes an exit, so
            // after two exits flag 89 reads 2 at # room while the menu shows Room-- 3.
            Play play = Run("Abyss", "Enter\nEnter\n" + Play.Arrive + "D 50\n" + Play.Arrive + "D 50\n" + Play.Arrive + "# room\nM\nEscape\n", (step, game) =>
            {
                if (step == "room")
                    rooms.Add(Play.current.Get<int[]>("event_handle")[89]);
            });

            Assert.Equal(new[] { 2 }, rooms);
            Assert.Contains("Room-- 3\nPress Esc to Exit", play.output);
            Assert.Equal("EndlessAbyss_LandingSite", play.Get<Map>("map").name);
            Assert.Equal("Dusty Walls", play.Get<Sound>("sound").bgm.Name);
            int[] flags = play.Get<int[]>("event_handle");
            Assert.Equal(new[] { 1, 0 }, new[] { flags[91], flags[92] });
        }

        [Fact]
        public void HesBackRunsTheEndCreditsThenTheEndAndEscReturnsToTheStart()
        {
            // The asserts inside the steps check the state at each marker: Credits after talking,
            // Finish once the credits are paged, and Escape then returns to Start.
            Play play = Run("Craig", "D 20\n" + Play.Arrive + "Enter\n# credits\nBack\nwait 30\nEnter\n# finish\nEscape\n", (step, game) =>
            {
                if (step == "credits")
                    Assert.Equal(Main.GameState.Credits, game.current_state);
                if (step == "finish")
                    Assert.Equal(Main.GameState.Finish, game.current_state);
            }, 87, 1);

            Assert.Contains("Angel\nRiel? Riel! He is back!", play.output);
            string end = play.After("Star Cross\nThank you for playing");
            Assert.Contains("Riel Gevant\nA simple life, at last.", end);
            Assert.Contains("The End...\nPress Esc to Return to Title Screen", end);
            Assert.Equal(Main.GameState.Start, play.game.current_state);
            Assert.EndsWith("Press Space\n", play.output);
        }
    }
}
