/*
 * Checks the start and title screens and the keys that act on every screen. A run that ends shows
 * up as its # not reached line left unread, because the game stops taking lines once it exits.
 */
using Xunit;

namespace StarCross.Tests
{
    public class StartTests
    {
        [Fact]
        public void SpaceBringsTheTitleAndEndStoryEndsTheRun()
        {
            Play play = new Play("wait 2\nSpace\nDown\nDown\nEnter\n# not reached\n");

            Assert.Contains("Press Space", play.output);
            Assert.Contains("Begin Story\nResume Story\nEnd Story", play.After("Press Space"));
            Assert.Contains("# not reached", play.unread);
        }

        [Theory]
        [InlineData("Down\nDown\nDown\nDown\nEnter\n")]
        [InlineData("Up\nUp\nDown\nDown\nEnter\n")]
        public void TitleCursorIsHeldToItsThreeRows(string keys)
        {
            // Four Downs from the top, or two Ups then two Downs, both end on End Story, the third
            // row.
            Play play = new Play("Space\n" + keys + "# not reached\n");

            Assert.Contains("# not reached", play.unread);
        }

        [Fact]
        public void DeleteEndsTheRunEverywhereButTheStartScreen()
        {
            // The first Delete, on the start screen, is ignored; the second, on the title, ends
            // the run.
            Play play = new Play("Delete\nSpace\nDelete\n# not reached\n");

            Assert.Contains("Begin Story", play.output);
            Assert.Contains("# not reached", play.unread);
        }

        [Fact]
        public void F1TogglesFullScreen()
        {
            Play play = new Play("Space\nF1\n");

            Assert.True(play.game.graphics.IsFullScreen);
        }
    }
}
