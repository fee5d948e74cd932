using System;
using System.Linq;
using Xunit;

namespace GarriTec.Tests
{
    // G–I: the market, hand-to-hand trade, the raid lobby and the season pass, through the player and the server stand-in.
    public class EconomyTests
    {
        const string Open = "{\"t\":\"goal\",\"goal_open\":[\"trade\",\"profs\",\"look\",\"street\",\"season\",\"raid\"]}";
        /// <summary>
        /// The 7 wood becomes the "Дерево 7" chip, and the 40 stars and 50 coins cover the season
        /// purchases below.
        /// </summary>
        const string Inv = "{\"t\":\"inv\",\"items\":[{\"item\":\"wood\",\"n\":7},{\"item\":\"stone\",\"n\":5},{\"item\":\"coin\",\"n\":50},{\"item\":\"star\",\"n\":40}],\"cap\":100}";
        /// <summary>
        /// Wood's npc price of 3 sets the sell button's price, its base of 4 becomes the stall
        /// price, and "Дерево" is the display name the trade test expects.
        /// </summary>
        const string Catalog = "{\"t\":\"catalog\",\"item_names\":[{\"item\":\"wood\",\"name\":\"Дерево\"}],"
            + "\"prices\":[{\"item\":\"wood\",\"base\":4,\"npc\":3,\"guild\":9,\"min\":2,\"max\":8}]}";
        /// <summary>
        /// Level 1 and max_level 10 make the "Уровень 1 из 10" line, and each pack string is read
        /// field by field by the star-pack test.
        /// </summary>
        const string Season = "{\"t\":\"season_info\",\"season\":{\"id\":\"autumn\",\"name\":\"Осень\",\"day\":3,\"days\":30,\"xp\":150,\"level\":1,"
            + "\"per_level\":100,\"max_level\":10,\"pass_price\":60,\"rewards\":[{\"level\":1}],"
            + "\"shop\":[{\"id\":\"hat:acorn\",\"name\":\"Жёлудь\",\"price\":25}],\"packs\":[\"2,500,100,399\",\"0,100,0,99\"]}}";
        /// <summary>
        /// A building of kind stall on the player's own plot is what offers the "Выставить" button.
        /// </summary>
        const string HomeWithStall = "{\"t\":\"view\",\"plot\":1,\"home\":true,\"buildings\":[{\"id\":5,\"kind\":\"stall\",\"slot\":2,\"width\":1}]}";

        /// A started game past the name card, with every tab open and some goods in the bag.
        static GameProcess Start(ServerProcess server)
        {
            var game = new GameProcess(server);
            game.Click("Оставить как есть");
            server.Send(Open);
            server.Send(Inv);
            server.Send(Catalog);
            return game;
        }

        [Fact]
        public void MarketSellsToTheBuyerAndPutsOnTheOwnStall()
        {
            // The `using` declarations dispose in reverse order, so the game is killed before the
            // server.
            using var server = new ServerProcess();
            using var game = Start(server);
            server.Send(HomeWithStall);
            game.WaitFor("Дерево 7");
            game.Send("key Alpha2");
            game.WaitFor("Продать за 3 ◎");
            // With one piece the button reads 3 ◎; one press of "+" makes 2 pieces at the npc
            // price of 3, giving 6.
            game.ClickAt("click", "button \"+\" ");   // the buyer's stepper comes first: 2 pieces
            game.Click("Продать за 6 ◎");
            server.WaitLine(l => l == "{\"t\":\"sell_npc\",\"item\":\"wood\",\"n\":2}");
            game.ClickAt("click", "button \"Выставить\" ");   // wood at its base price
            server.WaitLine(l => l == "{\"t\":\"shop_put\",\"item\":\"wood\",\"n\":1,\"price\":4}");
        }

        [Fact]
        public void TheBuyersLastChipIsReachedSidewaysAndSold()
        {
            using var server = new ServerProcess();
            using var game = Start(server);
            var items = "wood stone plank block flax carrot pumpkin meat fish berry gem dye furniture garden painting fertilizer potion stew pie pettreat".Split(' ');
            server.Send("{\"t\":\"inv\",\"items\":[" + string.Join(",", items.Select(i => "{\"item\":\"" + i + "\",\"n\":3}")) + "],\"cap\":100}");
            server.Send("{\"t\":\"catalog\",\"prices\":[" + string.Join(",", items.Select(i => "{\"item\":\"" + i + "\",\"npc\":3,\"guild\":9}")) + "]}");
            game.Send("key Alpha2");
            // The chip's x and y are where the horizontal scroll is sent, so the row scrolls under
            // the pointer and reaches pettreat, the last of the 20 items.
            int[] chip = GameProcess.Box(game.WaitFor("button \"stone 3\"").First(l => l.StartsWith("button \"stone 3\"")));
            game.Send("hscroll " + chip[0] + " " + chip[1] + " 50");
            game.Click("pettreat 3");
            // Every item is priced npc 3 here, so a single pettreat sells for 3.
            game.Click("Продать за 3 ◎");
            server.WaitLine(l => l == "{\"t\":\"sell_npc\",\"item\":\"pettreat\",\"n\":1}");
        }

        [Fact]
        public void TradeOfferFromANeighbourShowsAndIsAccepted()
        {
            using var server = new ServerProcess();
            using var game = Start(server);
            server.Send("{\"t\":\"trade\",\"id\":9,\"mine\":false,\"from_name\":\"Оля\",\"to_name\":\"Игрок 1\","
                + "\"give\":[{\"item\":\"wood\",\"n\":2}],\"want\":[{\"item\":\"coin\",\"n\":5}]}");
            game.Click("Обмен от Оля · открыть");
            // The goods are named through the catalog that Start sent, so wood shows as "Дерево".
            game.WaitFor("Оля → тебе: отдаёт Дерево ×2, просит");
            game.Click("Согласен");
            server.WaitLine(l => l == "{\"t\":\"trade_accept\",\"trade\":9}");
        }

        [Fact]
        public void RaidPanelOpensALobbyThatCallsAFriendAndStarts()
        {
            using var server = new ServerProcess();
            using var game = Start(server);
            server.Send("{\"t\":\"friends\",\"list\":[{\"id\":4,\"name\":\"Оля\",\"online\":true}]}");
            game.ClickAt("click", "button \"Закрыть\" ");   // the guide a fresh player gets, over the home tab
            game.Click("Рейд");
            game.Click("обычная · 5 эт.");   // the first mode: bombers
            server.WaitLine(l => l == "{\"t\":\"raid_open\",\"kind\":\"bomber\",\"diff\":\"normal\"}");
            // One name with a room of 4 gives the "(1/4)" count in the lobby line.
            server.Send("{\"t\":\"raid_lobby\",\"open\":true,\"matched\":false,\"names\":[\"Игрок 1\"],\"host_id\":1,\"info\":\"Подрывники\"}");
            game.WaitFor("Лобби: Подрывники · Игрок 1 (1/4)");
            game.ClickAt("click", "button \"Позвать\" ");
            server.WaitLine(l => l == "{\"t\":\"raid_call\",\"to\":4}");
            game.ClickAt("click", "button \"Старт (3 камня)\" ");
            server.WaitLine(l => l == "{\"t\":\"raid_start\"}");
        }

        [Fact]
        public void SeasonTabAsksForTheSeasonAndBuysACosmetic()
        {
            using var server = new ServerProcess();
            using var game = Start(server);
            game.WaitFor("Сезон");
            game.Send("key Alpha7");
            // Opening the tab sends season_open, and the server's reply is only sent after that
            // line has been seen.
            server.WaitLine(l => l == "{\"t\":\"season_open\"}");
            server.Send(Season);
            game.WaitFor("Уровень 1 из 10");
            game.Click("Магазин");
            game.WaitFor("Жёлудь");
            game.Click("Купить");
            game.Click("Точно? Купить");   // a purchase is pressed twice
            server.WaitLine(l => l == "{\"t\":\"star_buy\",\"what\":\"hat:acorn\"}");
        }

        [Fact]
        public void StarPackIsLabelledFromItsRecordAndBoughtByItsIdx()
        {
            using var server = new ServerProcess();
            using var game = Start(server);
            game.WaitFor("Сезон");
            game.Send("key Alpha7");
            // This test does not wait for season_open, because the next awaited line skips any
            // earlier lines.
            server.Send(Season);
            game.Click("Магазин");
            game.Click("500 ★ + 100 бонус · цена 399");   // the record "2,500,100,399"
            game.Click("Точно? 500 ★");
            // The pack number is the first field of the record, 2, and not its position in the
            // list.
            server.WaitLine(l => l == "{\"t\":\"buy_stars\",\"pack\":2}");
        }

        [Fact]
        public void TreasureBarFillsWithTheGoldCollected()
        {
            using var server = new ServerProcess();
            using var game = Start(server);
            server.Send("{\"t\":\"raid_state\",\"mode\":\"treasure\",\"floor\":1,\"w\":4,\"h\":3,\"tiles\":\"............\",\"boss\":{\"hp\":3,\"max\":10}}");
            // The boss has hp 3 of max 10, so the bar shows 10 − 3 = 7 gold collected.
            var frame = game.WaitFor("Золото: 7 / 10");
            int[] bar = GameProcess.Box(frame.First(l => l.Contains("Золото: 7 / 10")));
            // The fill is the texture at the bar's own x and y that is narrower than the bar.
            var fill = frame.Where(l => l.StartsWith("texture ")).Select(GameProcess.Box).First(r => r[0] == bar[0] && r[1] == bar[1] && r[2] < bar[2]);
            // 7 of 10 gives 0.7 of the bar width, and the ±0.01 band allows for rounding to whole
            // pixels.
            Assert.InRange(fill[2], bar[2] * 0.69, bar[2] * 0.71);   // the 7 collected, not the 3 left
        }

        [Fact]
        public void EscClosesTheRaidResult()
        {
            using var server = new ServerProcess();
            using var game = Start(server);
            server.Send("{\"t\":\"raid_state\",\"mode\":\"bomber\",\"floor\":1,\"w\":4,\"h\":3,\"tiles\":\"............\"}");
            server.Send("{\"t\":\"raid_end\",\"text\":\"Все выбрались\",\"win\":true}");
            game.WaitFor("Закрыть · Esc");
            game.Send("key Escape");
            game.WaitFor("label \"Меню\"");   // the strip is back
            // Errors holds the game's stderr, where the engine prints exceptions thrown by
            // scripts, so an exception swallowed while closing still fails the test.
            Assert.DoesNotContain(game.Errors, l => l.Contains("Exception"));
        }
    }
}
