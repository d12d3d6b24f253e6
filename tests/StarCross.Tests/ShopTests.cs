/*
 * Drives the shops, the guild and the inns from hand-made saves that stand the party before a
 * keeper. Each test checks gold, owned counts, equipment, quest state or the party after resting.
 * Changes to the loaded game go in the loaded step, which runs after Play has set the encounter
 * dice. Gold and other non-public fields are read through Play.Get.
 */
using System;
using System.Collections.Generic;
using TEA;
using Xunit;

namespace StarCross.Tests
{
    public class ShopTests
    {
        // Resumes the hand-made save standing before a keeper, and talks: the greeting is paged on.
        static Play Talk(string save, string keys, Action<Main> loaded = null)
        {
            // Play.Resume ends with the # loaded marker, so the callback runs once the save's map
            // is in; the two Enters talk to the keeper and page past the greeting before the
            // test's keys.
            return new Play(Play.Resume + "Enter\nEnter\n" + keys, Play.Saved(save),
                (step, game) => { if (step == "loaded" && loaded != null) loaded(game); });
        }

        static int Owned(Play play, string item)
        {
            return play.game.items.Find(i => i.name == item).quantity;
        }

        [Fact]
        public void BuyingTakesThePriceAndRaisesOwned()
        {
            Play play = Talk("ItemShop", "Enter\n");

            Assert.Contains("Currency: 150\nBUY\nRestores 30 Vp\nHerbal Leaf\nOwned: 3\nPrice: 10\nGinseng Leaf\nOwned: 2\nPrice: 15\nElixir\nOwned: 4\nPrice: 40\nFire Cracker\nOwned: 0\nPrice: 20", play.output);
            // Herbal Leaf costs 10: 150 becomes 140 and 3 owned become 4, while the shop stays
            // open.
            Assert.Contains("Currency: 140\nBUY\nRestores 30 Vp\nHerbal Leaf\nOwned: 4", play.output);
            Assert.Equal(Main.GameState.Shop, play.game.current_state);
            Assert.Equal(4, Owned(play, "Herbal Leaf"));
            Assert.Equal(140, play.Get<Menu>("menu").gold);
        }

        [Fact]
        public void WithoutTheMoneyNothingIsBought()
        {
            // The two Downs move to Elixir at 40; gold lives in the menu, so it is set to 39
            // through Play.current.Get rather than the Main passed in, and 39 < 40 leaves both
            // counts unchanged.
            Play play = Talk("ItemShop", "Down\nDown\nEnter\n", game => Play.current.Get<Menu>("menu").gold = 39);

            Assert.Equal(4, Owned(play, "Elixir"));
            Assert.Equal(39, play.Get<Menu>("menu").gold);
        }

        [Fact]
        public void SellingDropsOwnedAndPaysTheSellPriceButKeyItemsArentOffered()
        {
            // Right turns to the SELL list; marking Elixir a key item at load is what keeps it off
            // that list.
            Play play = Talk("ItemShop", "Right\nEnter\n", game => game.items.Find(i => i.name == "Elixir").key_item = true);

            string sell = play.After("SELL");
            Assert.DoesNotContain("Elixir", sell);
            Assert.StartsWith("SELL\nRestores 30 Vp\nHerbal Leaf\nOwned: 3\nPrice: 5", sell);
            Assert.Equal(2, Owned(play, "Herbal Leaf"));
            // Herbal Leaf sells for 5 against a buying price of 10: 150 + 5 = 155.
            Assert.Equal(155, play.Get<Menu>("menu").gold);
        }

        [Fact]
        public void BackLeavesTheShop()
        {
            Play play = Talk("ItemShop", "Back\n");

            Assert.Equal(Main.GameState.Explore, play.game.current_state);
        }

        [Fact]
        public void AWeaponBoughtAtTheWeaponShopCanBeWorn()
        {
            Play play = Talk("WeaponShop", "Enter\nBack\nM\nDown\nDown\nEnter\nEnter\nEnter\n");

            // The row shows Riel Gevant beside Light Blade at 60, and 150 - 60 leaves 90; after
            // Back, M opens the menu and the Downs and Enters put the blade on.
            Assert.Contains("Currency: 150\nBUY\nA weapon\nLight Blade\nOwned: 0\nRiel Gevant\nPrice: 60", play.output);
            Assert.Equal(90, play.Get<Menu>("menu").gold);
            Assert.Equal("Light Blade", play.game.players[0].weapon.name);
        }

        [Fact]
        public void TheWeaponShopBuysGearBack()
        {
            // Leather Coat is given one copy at load so it shows on the SELL list; selling it at
            // 30 gives 150 + 30 = 180.
            Play play = Talk("WeaponShop", "Right\nEnter\n", game => game.equips.Find(e => e.name == "Leather Coat").quantity = 1);

            Assert.Contains("SELL\nAn armor\nLeather Coat\nOwned: 1\nRiel Gevant\nPrice: 30", play.output);
            Assert.Equal(0, play.game.equips.Find(e => e.name == "Leather Coat").quantity);
            Assert.Equal(180, play.Get<Menu>("menu").gold);
        }

        [Fact]
        public void TurningInAQuestTradesItsItemsForTheRewardAndRaisesTheRankOnce()
        {
            List<int> rank = new List<int>();
            // Six tails at load against the quest's three: the turn-in leaves 3 and raises the
            // rank from 0 to 1; the # done marker sits between the two Enters.
            Play play = Talk("GuildHalls", "Enter\n# done\nEnter\n", game =>
                game.items.Find(i => i.name == "Scorpion Tail").quantity = 6);

            Assert.Contains("Rank: 0\nBring 3 scorpion stingers\nQuest\nStatus\nObjective\nReward\nScorpion Hunt\nProgress\nScorpion Tailx3\nHerbal Rootx2", play.output);
            Assert.Contains("Rank: 1\nBring 3 scorpion stingers\nQuest\nStatus\nObjective\nReward\nScorpion Hunt\nFinished", play.output);
            // The second Enter turns nothing in: the quest is done and not repeatable.
            Assert.Equal(3, Owned(play, "Scorpion Tail"));
            Assert.Equal(2, Owned(play, "Herbal Root"));
            Assert.Equal(1, play.Get<Menu>("menu").guildRank);
            Assert.True(play.game.quests.Find(q => q.name == "Scorpion Hunt").isDone);
        }

        [Fact]
        public void TheInnRestsThePartyAfterTwoSecondsOfBlack()
        {
            List<Main.GameState> states = new List<Main.GameState>();
            // States are taken at # black, just after the keeper is answered, and at # rested
            // after wait 100.
            Play play = new Play(Play.Resume + "Enter\nEnter\n# black\nwait 100\n# rested\n", Play.Saved("Inn002"), (step, game) =>
            {
                Player riel = game.players[0];
                if (step == "loaded")
                {
                    riel.hp = 10;
                    riel.mp = 0;
                    riel.bad_status = "Poison";
                    // Both the bad status and the Poison entry are set, so the rest has to clear
                    // each of them.
                    riel.statuses.Find(s => s.name == "Poison").isInUse = true;
                }
                if (step == "black" || step == "rested")
                    states.Add(game.current_state);
            });

            Assert.Equal(new[] { Main.GameState.Transition, Main.GameState.Explore }, states);
            Player member = play.game.players[0];
            Assert.Equal(new[] { 120, 30 }, new[] { member.hp, member.mp });
            Assert.Null(member.bad_status);
            Assert.DoesNotContain(member.statuses, s => s.isInUse);
        }

        [Fact]
        public void AtTheFirstInnAngelJoinsThenACuriousAvianPlays()
        {
            // The wait 130 lets the scene after resting play out before the party, skills, weapon
            // and music are read.
            Play play = new Play(Play.Resume + "Enter\nEnter\nwait 130\n", Play.Saved("Inn001"));

            Assert.Equal(new[] { "Riel Gevant", "Angel" }, play.game.players.ConvertAll(p => p.name));
            Assert.Contains(play.game.magicks, m => m.name == "Healing Breeze");
            Assert.Contains(play.game.techs, t => t.name == "Armor Boost");
            Assert.Equal("Foil Scythe", play.game.players[1].weapon.name);
            Assert.Equal("Love In The Air", play.Get<Sound>("sound").bgm.Name);
            Assert.Contains("Angel\nYou were asleep for so long...", play.After("Rest well, traveler."));
        }
    }
}
