/*
 * These tests use the same process pair for the street, square, chat, mailbox and friend features.
 * The constants are ready-made server messages, and Open unlocks the street and square. Join keeps
 * the offered name, closes the guide and waits for the home tab; some tests instead only wait for
 * the name card. Each test ends by waiting for an exact outgoing JSON line or by checking a frame.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace GarriTec.Tests
{
    // E, F: the street, the square, chat, mailbox notes and friends, through the player and the server stand-in.
    public class SocialTests
    {
        const string Open = "{\"t\":\"goal\",\"goal_open\":[\"street\",\"square\"]}";
        /// <summary>
        /// The street has one online neighbour with id 2 on the left, which the visit test expects
        /// in its message.
        /// </summary>
        const string Street = "{\"t\":\"street\",\"left\":[{\"id\":2,\"name\":\"Оля\",\"online\":true}],\"right\":[]}";
        const string StreetInfo = "{\"t\":\"street_info\",\"has_street\":true,\"street\":{\"name\":\"Липовая\",\"level\":1,\"max_level\":3,\"residents\":[\"Игрок 1\"]}}";
        const string Square = "{\"t\":\"square\",\"instance\":1,\"members\":[{\"id\":1,\"name\":\"Игрок 1\"},{\"id\":5,\"name\":\"Вера\"}]}";
        const string Mail = "{\"t\":\"mail\",\"mails\":[{\"mname\":\"Оля\",\"mtext\":\"Загляни ко мне\"}]}";
        /// <summary>
        /// This is a view of another player's plot with id 2, the address that the note in the
        /// mailbox test is sent to.
        /// </summary>
        const string AtOlya = "{\"t\":\"view\",\"home\":false,\"plot\":2,\"owner\":\"Оля\",\"heroes\":[],\"buildings\":[]}";

        [Fact]
        public void StreetTabShowsTheStreetAndANeighbourCardVisits()
        {
            using var server = new ServerProcess();
            using var game = new GameProcess(server);
            Join(game);
            server.Send(Open);
            server.Send(Street);
            // a founder's street with a jam on for 8100 s and an emblem with empty ('.') pixels
            server.Send(StreetInfo.Replace("\"level\":1,", "\"level\":1,\"festival\":true,\"festival_left\":8100,\"project\":\"Фонтан\",\"is_founder\":true,"
                + "\"emblem\":{\"w\":8,\"h\":8,\"colors\":[\"#000000\",\"#ffffff\"],\"pixels\":\"1.1.\"},"));
            // The street info above adds a festival with 8100 s left, which is 2 h 15 min (8100 =
            // 2 × 3600 + 15 × 60). It also adds founder status and an emblem.
            game.Click("Улица");
            var tab = game.WaitFor("ул. Липовая");
            Assert.Contains(tab, l => l.Contains("Жители: Игрок 1"));
            Assert.Contains(tab, l => l.Contains("Праздник идёт: ещё 2 ч 15 мин"));
            // The online neighbour from Street is not among the residents, so the tab offers an
            // invite button for them.
            Assert.Contains(tab, l => l.StartsWith("button \"Позвать Оля\""));   // a neighbour not yet living on it
            game.Click("Герб");
            game.WaitFor("К проекту");
            game.Send("key Alpha1");
            // The check that follows looks at every line after the first «›» arrow and expects no
            // unlabelled card button there.
            var home = game.WaitFor("в сети");
            // no empty button (Оля's card) is painted after its reorder arrows, over them
            Assert.DoesNotContain(home.SkipWhile(l => !l.StartsWith("button \"›\"")), l => l.StartsWith("button \"\""));
            game.Click("Оля");
            // Clicking the neighbour's card sends a visit to their id.
            server.WaitLine(l => l == "{\"t\":\"visit\",\"to\":2}");
            Assert.DoesNotContain(game.Errors, l => l.Contains("Exception"));
        }

        [Fact]
        public void SquareShowsWhoIsThereAndAPersonCard()
        {
            using var server = new ServerProcess();
            using var game = new GameProcess(server);
            // Unlike Join, this leaves the guide open and goes straight to the square.
            game.WaitFor("Оставить как есть");   // welcomed
            server.Send(Open);
            game.Click("Площадь");
            server.WaitLine(l => l == "{\"t\":\"square_enter\"}");
            server.Send(Square);
            // The count comes from the two members in the Square message.
            game.Click("Кто здесь · 2");
            game.Click("Вера");
            game.Click("Позвать в соседи");
            server.WaitLine(l => l == "{\"t\":\"friend_ask\",\"to\":5}");
        }

        [Fact]
        public void ChatSendsTheTextAndTheReplyIsInTheJournal()
        {
            using var server = new ServerProcess();
            using var game = new GameProcess(server);
            game.WaitFor("Оставить как есть");   // welcomed (offline, chat is refused)
            game.Click("Написать соседям…");
            game.Send("type Всем привет");
            game.Send("key Return");
            server.WaitLine(l => l == "{\"t\":\"chat\",\"text\":\"Всем привет\"}");
            // The journal receives 45 trade lines, the raid end and the reply, 47 lines in all.
            // Keeping the newest 40 leaves «обмен 8» to «обмен 45» (38 lines) plus the last two.
            for (int i = 1; i <= 45; i++) server.Send("{\"t\":\"trade_closed\",\"text\":\"обмен " + i + "\"}");
            server.Send("{\"t\":\"raid_end\",\"text\":\"Все выбрались\",\"win\":true}");
            server.Send("{\"t\":\"log\",\"text\":\"Оля: и тебе привет\"}");
            game.Click("Меню");   // the raid's end closed it
            game.Click("Оля и тебе привет");   // the newest line, the name in bold, opens the journal
            var journal = game.WaitFor("label \"Журнал\"");
            // Box(...)[1] is the top y of the chat field, and the reply must be drawn above it.
            int foot = GameProcess.Box(journal.First(l => l.StartsWith("field")))[1];   // the chat field; the HUD shows the line below it
            Assert.Contains(journal, l => l.StartsWith("label \"Оля: и тебе привет\"") && GameProcess.Box(l)[1] < foot);
            // the journal keeps its newest 40 lines, whatever adds them: scrolled to its oldest
            int[] line = GameProcess.Box(journal.First(l => l.StartsWith("label \"обмен 45\"")));
            // Scrolling by 100 at the newest trade line moves the list to its oldest kept line.
            game.Send("scroll " + line[0] + " " + line[1] + " 100");
            var oldest = game.WaitFor("label \"обмен 8\"");
            Assert.DoesNotContain(oldest, l => l.StartsWith("label \"обмен 7\""));
        }

        [Fact]
        public void MailboxNoteShowsAndANoteIsPosted()
        {
            using var server = new ServerProcess();
            using var game = new GameProcess(server);
            Join(game);
            server.Send(Mail);
            game.Send("key Escape");
            // The mail button shows the number of notes in Mail.
            game.Click("✉ 1");
            // The sender's name and the note text are separated by two spaces.
            game.WaitFor("Оля  Загляни ко мне");
            server.Send(AtOlya);
            game.WaitFor("В гостях у Оля");
            game.Click("записка в почтовый ящик…");
            game.Send("type Спасибо за яблоки");
            game.Click("В ящик");
            // The note goes to plot 2 from AtOlya.
            server.WaitLine(l => l == "{\"t\":\"mail_send\",\"to\":2,\"text\":\"Спасибо за яблоки\"}");
        }

        [Fact]
        public void InviteLinkIsSentAndAFriendCodeIsAdded()
        {
            using var server = new ServerProcess();
            // The third argument launches the game with a friend link. Its code is sent
            // upper-cased before Join.
            using var game = new GameProcess(server, null, "garritec://friend/k7m2qp");
            server.WaitLine(l => l == "{\"t\":\"add_friend\",\"code\":\"K7M2QP\"}");
            Join(game);
            var home = game.WaitFor("копировать");
            Assert.Contains(home, l => Regex.IsMatch(l, "^button \"[A-Z0-9]{6}  копировать\""));   // the code from welcome
            game.Click("код друга");
            game.Send("type ab-12 cd");
            game.Click("Добавить");
            // The typed «ab-12 cd» is sent as AB12CD, with the hyphen and space dropped and the
            // letters upper-cased.
            server.WaitLine(l => l == "{\"t\":\"add_friend\",\"code\":\"AB12CD\"}");
        }

        [Fact]
        public void APlacedNeighboursRowKeepsItsButtonsReachable()
        {
            using var server = new ServerProcess();
            using var game = new GameProcess(server);
            Join(game);
            server.Send("{\"t\":\"street\",\"left\":[{\"id\":3,\"name\":\"Петя\",\"near\":true}],\"right\":[]}");
            // The street places this neighbour beside the player, and viewing their plot must
            // still show a reachable «В друзья» button.
            server.Send("{\"t\":\"view\",\"home\":false,\"plot\":3,\"owner\":\"Петя\",\"heroes\":[],\"buildings\":[]}");
            game.Click("В друзья");
            server.WaitLine(l => l == "{\"t\":\"friend_ask\",\"to\":3}");
        }

        [Fact]
        public void ABotsPlotHasNoReportOrFriendButton()
        {
            using var server = new ServerProcess();
            using var game = new GameProcess(server);
            Join(game);
            server.Send("{\"t\":\"street\",\"left\":[{\"id\":1000001,\"name\":\"Бот\",\"near\":true}],\"right\":[]}");   // placed beside us
            server.Send("{\"t\":\"view\",\"home\":false,\"plot\":1000001,\"owner\":\"Бот\",\"heroes\":[],\"buildings\":[]}");
            // The frame is checked once «Переехать» appears. It must show neither a report nor a
            // friend button for this owner.
            Assert.DoesNotContain(game.WaitFor("Переехать"), l => l.Contains("Жалоба") || l.Contains("В друзья"));
        }

        // A fresh player: keeps the offered name and closes the guide, so the home tab shows.
        static void Join(GameProcess game)
        {
            game.Click("Оставить как есть");
            game.ClickAt("click", "button \"Закрыть\"");   // not the strip's label
            // The invite button shows that the home tab is on screen.
            game.WaitFor("Пригласить друга");
        }
    }
}
