using System.IO;
using System.Linq;
using Xunit;

namespace GarriTec.Tests
{
    // A3 offline state, D1/B7 the menu and its tabs, B6 the language, D3 the home tier; through the player.
    public class MenuTests
    {
        /// <summary>
        /// A goal message that opens the five optional tabs, so every tab key in the menu has a
        /// panel to show.
        /// </summary>
        const string AllTabsOpen = "{\"t\":\"goal\",\"goal_step\":0,\"goal_open\":[\"trade\",\"profs\",\"look\",\"street\",\"season\"]}";
        /// <summary>
        /// Two home kinds for the catalog: the tent costs nothing and the hut costs 5 wood, which
        /// reappears as "wood ×5" in the upgrade prompt at the end of the file.
        /// </summary>
        const string HomeDefs = "{\"t\":\"catalog\",\"defs\":[{\"kind\":\"tent\",\"name\":\"Палатка\",\"width\":1,\"home\":true},"
                              + "{\"kind\":\"hut\",\"name\":\"Хижина\",\"width\":1,\"home\":true,\"cost\":[{\"item\":\"wood\",\"n\":5}]}]}";
        /// <summary>
        /// Plot 1 as a home with six slots and a one-slot tent at slot 0.
        /// </summary>
        const string TentView = "{\"t\":\"view\",\"plot\":1,\"home\":true,\"slots\":6,\"buildings\":[{\"id\":1,\"slot\":0,\"width\":1,\"kind\":\"tent\"}]}";

        /// A home with a saved token: the server greets it as a returning player (no name card, no guide).
        static string ReturningHome()
        {
            // The token goes under .config/unity3d/GarriTec/GarriTec inside the new home, the same
            // place StartTests reads the saved token from; 32 hex characters match the length
            // checked there.
            string home = GameProcess.NewHome(), dir = Path.Combine(home, ".config", "unity3d", "GarriTec", "GarriTec");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "profile-t.token"), "0123456789abcdef0123456789abcdef");
            return home;
        }

        static void OpenMenu(GameProcess game)
        {
            game.Click("Меню");
            // The pause lets the menu be drawn before the next command looks for its contents.
            game.Send("wait 0.5");
        }

        /// <summary>
        /// Both substrings are tested separately, so field order inside the hello line does not
        /// matter.
        /// </summary>
        static bool Hello(string l, string lang) => l.Contains("\"t\":\"hello\"") && l.Contains("\"lang\":\"" + lang + "\"");

        [Fact]
        public void OfflineTheClientSaysSoAndSendsNothing()
        {
            using var server = new ServerProcess();
            using var game = new GameProcess(server);
            // This text appears once the client is connected and named, so the forest message
            // below is not sent too early.
            game.WaitFor("Сейчас ты — Игрок 1");
            server.Send("{\"t\":\"forest\",\"instance\":3,\"members\":[{\"id\":1,\"name\":\"Игрок 1\"}]}");
            game.WaitFor("Уйти из леса");
            server.Dispose();
            // WaitFor returns the frame that holds the reconnect notice, and the forest button
            // must already be gone from that same frame.
            Assert.DoesNotContain(game.WaitFor("нет связи с сервером, переподключаюсь…"), l => l.Contains("Уйти из леса"));   // the forest is left
            game.Click("Написать соседям");
            game.Send("type раз");
            game.Send("key Return");
            game.WaitFor("Нет связи с сервером — действие не отправлено");
            // The server comes back on the same port: the refused line must not arrive after the reconnect.
            using var back = new MonoProcess(Path.Combine(MonoProcess.Build, "GameServer", "GameServer.exe"), server.Port.ToString());
            // The client announces its time zone after connecting, so this line marks a finished
            // reconnect.
            back.WaitLine(l => l.Contains("\"t\":\"set_tz\""));
            game.Click("Написать соседям");
            game.Send("type два");
            game.Send("key Return");
            // WaitLine returns the first chat line, so if the refused "раз" had been queued and
            // sent after reconnecting, it would arrive first and this check would fail.
            Assert.Contains("два", back.WaitLine(l => l.Contains("\"t\":\"chat\"")));
        }

        [Fact]
        public void EveryTabDrawsItsPanelAndASettingOutlivesARestart()
        {
            using var server = new ServerProcess();
            // large is declared outside the first using block so the enlarged close button can be
            // compared after the restart.
            string home = ReturningHome(), large;
            using (var game = new GameProcess(server, home))
            {
                server.WaitLine(l => l.Contains("\"t\":\"set_tz\""));
                server.Send(AllTabsOpen);
                server.Send("{\"t\":\"my_look\",\"look\":{}}");
                OpenMenu(game);
                var panels = new[] { "Твой код", "Лавка:", "Накормить героя", "Эмблема дома", "Язык · Language", "Основать", "Загружаю сезон…" };
                // Tab i is opened with key Alpha(i+1): seven panel texts for keys 1 to 7, the last
                // being the season tab, which makes the client ask the server to open the season.
                for (int i = 0; i < panels.Length; i++)
                {
                    game.Send("key Alpha" + (i + 1));
                    game.WaitFor(panels[i]);
                }
                server.WaitLine(l => l.Contains("\"t\":\"season_open\""));
                game.Send("key Alpha5");
                var rows = game.WaitFor("Язык · Language");
                foreach (var row in new[] { "Камера", "Размер панели", "Звуки", "Музыка", "Сервер", "Подселять соседей" })
                    Assert.Contains(rows, l => l.StartsWith("label \"" + row + "\""));
                // The whole dumped line for the close button is kept, so any change to its drawn
                // box shows up as a different string.
                string normal = rows.First(l => l.StartsWith("button \"×\""));
                int[] chip = GameProcess.Box(rows.First(l => l.StartsWith("button \"Крупный\"")));
                game.Click("Крупный");
                var after = game.Dump();
                large = after.First(l => l.StartsWith("button \"×\""));
                Assert.NotEqual(normal, large);
                // The fourth number of the chip's box must grow right after the click, without
                // reopening the menu.
                Assert.True(GameProcess.Box(after.First(l => l.StartsWith("button \"Крупный\"")))[3] > chip[3]);   // the panel's styles too, at once
                game.Quit();
            }
            using var again = new GameProcess(server, home);
            OpenMenu(again);
            // The restarted client draws the close button exactly as it was after choosing the
            // large size, so that size was saved in the home folder.
            Assert.Contains(large, again.WaitFor("button \"×\""));
        }

        // Also «Parts that compile but don't meet»: the saved language is restored at start (no -lang).
        [Fact]
        public void EnglishChosenInSettingsIsDrawnAndKeptAfterARestart()
        {
            using var server = new ServerProcess();
            string home = ReturningHome();
            using (var game = new GameProcess(server, home))
            {
                OpenMenu(game);
                game.Send("key Alpha5");
                game.Click("English");
                // Choosing a language makes the client send a fresh hello carrying the new
                // language code.
                server.WaitLine(l => Hello(l, "en"));
                game.WaitFor("label \"Panel size\"");
                game.Quit();
            }
            using var again = new GameProcess(server, home);
            // The second start is given no language argument, so the English hello and label must
            // come from the saved setting.
            server.WaitLine(l => Hello(l, "en"));
            again.WaitFor("label \"Menu\"");
        }

        [Fact]
        public void AtASmallScreenTheSettingsTabScrollsDownToQuit()
        {
            using var server = new ServerProcess();
            // At 1280×720 the settings tab is taller than the screen, so the quit button starts
            // out of view.
            using var game = new GameProcess(server, ReturningHome(), "-screen-width 1280 -screen-height 720");
            OpenMenu(game);
            game.Send("key Alpha5");
            int[] quieter = GameProcess.Box(game.WaitFor("label \"Потише\"").First(l => l.StartsWith("label \"Потише\"")));
            // The scroll is aimed at the position of the Потише label, so it lands inside the
            // settings panel, and moves by 20.
            game.Send("scroll " + quieter[0] + " " + quieter[1] + " 20");
            game.Click("Выйти из игры");
            game.Click("Точно выйти?");   // quitting is pressed twice
            server.WaitLine(l => l == "disconnected");
        }

        [Fact]
        public void FirstClickOnTheGroundAfterStartIsNotTakenByPlacement()
        {
            using var server = new ServerProcess();
            using var game = new GameProcess(server);
            game.WaitFor("Сейчас ты — Игрок 1");
            // No ReturningHome here, so the name card is still up when the click lands.
            game.Send("click 1700 1040");   // empty ground: with the name card up the menu stays and says why
            var frame = game.WaitFor("Сначала дочитай знакомство с игрой");
            Assert.DoesNotContain(frame, l => l.Contains("Строить можно только на своём участке"));
        }

        [Fact]
        public void AFinishedTentOffersTheHutAndBuildsIt()
        {
            using var server = new ServerProcess();
            using var game = new GameProcess(server, ReturningHome());
            server.WaitLine(l => l.Contains("\"t\":\"set_tz\""));
            server.Send(HomeDefs);
            server.Send(TentView);
            OpenMenu(game);
            game.Click("Стройка");
            game.WaitFor("Жилище:");
            game.Click("Хижина · 1 слот");
            // The exact line is checked: picking the hut for the occupied tent slot sends a build
            // command for slot 0.
            Assert.Equal("{\"t\":\"build\",\"kind\":\"hut\",\"slot\":0}", server.WaitLine(l => l.Contains("\"t\":\"build\"")));
            game.Send("rclick 96 1033");   // the tent on slot 0
            // Right-clicking the placed tent shows its upgrade with the cost taken from the
            // catalog above.
            game.WaitFor("Улучшить: Хижина (wood ×5)");
        }
    }
}
