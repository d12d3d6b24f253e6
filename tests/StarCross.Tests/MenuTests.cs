/*
 * Opens the pause menu from a new game and checks its pages: the hub, BIOS stats, items,
 * equipping, melee techs, magicks and screen config. Menu builds every run the same way, a new
 * game, then M, then the test's keys. An optional setup runs on the harness's "start" step, so hp,
 * party members or stock are set before any key is read. Scripts walk the menu with Up and Down,
 * pick with Enter and leave a page with Back.
 */
using System;
using TEA;
using Xunit;

namespace StarCross.Tests
{
    public class MenuTests
    {
        // A new game, then the menu, with the test's setting made on the first frame.
        static Play Menu(string keys, Action<Main> setup = null)
        {
            return new Play(Play.NewGame + "M\n" + keys,
                steps: (step, game) => { if (step == "start" && setup != null) setup(game); });
        }

        [Fact]
        public void MOpensTheHubAndBackClosesIt()
        {
            Play play = Menu("# hub\nBack\n");

            // Reading after "BIOS" starts the check at the hub's list of entries.
            string hub = play.After("BIOS");
            Assert.Contains("BIOS\nITEMS\nEQUIP\nMELEE\nCHAKRA\nSAVE\nCONFIG\nTime: ", hub);
            Assert.Contains("Currency: 150\nRiel Gevant\nVp: 120 / 120\nSp: 30 / 30\nLv: 1", hub);
            Assert.Equal(Main.GameState.Explore, play.game.current_state);
        }

        [Fact]
        public void BiosShowsTheMembersStatsWithTheirGear()
        {
            Play play = Menu("Enter\nRight\n");

            Assert.Contains("Atk: 16\nDef: 10\nS-Atk: 10\nS-Def: 8\nLv: 1\nXp: 0\nNl: 20\nWeapon: Foil Blade\nArmor: Cotton Coat", play.output);
        }

        [Fact]
        public void HerbalLeafRaisesVpAndIsUsedUp()
        {
            // Healing 30 takes hp from 50 to 80, and using one of the starting 3 leaves leaves 2.
            Play play = Menu("Down\nEnter\nDown\nEnter\nEnter\n", game => game.players[0].hp = 50);

            Assert.Equal(80, play.game.players[0].hp);
            Assert.Equal(2, play.game.items.Find(i => i.name == "Herbal Leaf").quantity);
            Assert.Contains("Vp: 80 / 120", play.output);
        }

        [Fact]
        public void AnItemGoesToALaterMemberOfALargerParty()
        {
            // A second member joins with hp 50, and the stock is set to 3 leaves and nothing else,
            // so the Down after picking the leaf moves the target to Angel.
            Play play = Menu("Down\nEnter\nEnter\nDown\nEnter\n", game =>
            {
                game.players.Add(new Player("Angel", game.device, game.players));
                game.players[1].hp = 50;
                game.items.ForEach(i => i.quantity = i.name == "Herbal Leaf" ? 3 : 0);
            });

            Assert.Equal(80, play.game.players[1].hp);
        }

        [Fact]
        public void AnItemForBattleOnlyCantBeChosen()
        {
            // Choosing Fire Cracker does nothing: hp stays 50 and the stock stays 5.
            Play play = Menu("Down\nEnter\nEnter\nEnter\n", game =>
            {
                game.players[0].hp = 50;
                game.items.Find(i => i.name == "Fire Cracker").quantity = 5;
            });

            Assert.Equal(50, play.game.players[0].hp);
            Assert.Equal(5, play.game.items.Find(i => i.name == "Fire Cracker").quantity);
        }

        [Fact]
        public void EquipWearsAnOwnedPieceAndItsBonusCounts()
        {
            // After the Light Blade is worn, Back and two Ups return to the top and Enter reopens
            // BIOS, which shows the new Atk.
            Play play = Menu("Down\nDown\nEnter\nEnter\nEnter\nBack\nUp\nUp\nEnter\n",
                game => game.equips.Find(e => e.name == "Light Blade").quantity = 1);

            Assert.Equal("Light Blade", play.game.players[0].weapon.name);
            Assert.Contains("Weapon:\n Light Blade", play.output);
            // With the Foil Blade, BIOS shows Atk 16, so the Light Blade raises it by 3.
            Assert.Contains("Atk: 19", play.output);
            // The piece taken off goes back to stock, so Foil Blade's quantity is 1.
            Assert.Equal(1, play.game.equips.Find(e => e.name == "Foil Blade").quantity);
        }

        [Fact]
        public void EquipListsOnlyPiecesTheMemberCanUse()
        {
            // Riel owns a Foil Scythe here, but it is never offered, and the Foil Blade stays
            // worn.
            Play play = Menu("Down\nDown\nEnter\nEnter\nEnter\n",
                game => game.equips.Find(e => e.name == "Foil Scythe").quantity = 1);

            Assert.DoesNotContain("Foil Scythe", play.output);
            Assert.Equal("Foil Blade", play.game.players[0].weapon.name);
        }

        [Fact]
        public void MeleeListsTheTechsAndFirstAidHealsForItsSp()
        {
            Play play = Menu("Down\nDown\nDown\nEnter\nDown\nEnter\nEnter\n", game => game.players[0].hp = 50);

            Assert.Contains("Name\nSp\nAttk\nType\nLvl\nUse/Nl\nSlash\n3\n+6\nNone\n0\n0/10\nFirst Aid\n5\n+30", play.output);
            Assert.Equal(96, play.game.players[0].hp);
            // Sp drops by First Aid's listed cost, 30 - 5 = 25.
            Assert.Equal(25, play.game.players[0].mp);
        }

        [Fact]
        public void ChakraListsTheMagicksOfTheMembersLevel()
        {
            Play play = Menu("Down\nDown\nDown\nDown\nEnter\n");

            Assert.Contains("Fire Blast\n6\n+12\nFire", play.output);
        }

        [Fact]
        public void AMagicksTargetIsHeldToTheParty()
        {
            // Riel is the only member, so the Down before the last Enter keeps the target on Riel,
            // and the cast lands there.
            Play play = Menu("Down\nDown\nDown\nDown\nEnter\nDown\nEnter\nDown\nEnter\n", game =>
            {
                game.magicks.Add(new Magick("Healing Breeze", game.device));
                game.players[0].hp = 50;
            });

            Assert.True(play.game.players[0].hp > 50);
        }

        [Fact]
        public void ConfigMovesAndResizesThePicture()
        {
            // Two Rights and a Down move the picture to (2, 1). Back leaves that mode, then Right
            // and Enter pick the size, and one Left narrows the width to 639.
            Play play = Menu("Down\nDown\nDown\nDown\nDown\nDown\nEnter\nEnter\nRight\nRight\nDown\nBack\nRight\nEnter\nLeft\n");

            Assert.Contains("Screen Pos\nPress Enter to Activate", play.output);
            Assert.Contains("Adjust With Directionals", play.output);
            Assert.Equal(2, play.game.screenSize.X);
            Assert.Equal(1, play.game.screenSize.Y);
            Assert.Equal(639, play.game.screenSize.Width);
        }
    }
}
