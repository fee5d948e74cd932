/*
 * These tests run the game client as a separate process through GameProcess, feed it JSON messages
 * from a ServerProcess, and check both the frame lines it dumps and the JSON lines it sends back.
 * Each test creates both objects with using, so they are disposed when the test ends. Start gets
 * the client to a drawn home plot: it waits for the name card, sends the goal, catalog and plot
 * messages in that order, closes the guide and waits for the workshop's texture. Many tests build
 * their messages from Catalog and Plot with Replace, Insert or TrimEnd, so editing those constants
 * changes every message derived from them.
 */
using System.Linq;
using Xunit;

namespace GarriTec.Tests
{
    // D, E8, I, J1: the home plot, its buildings and house, the look, the album and focus, through the player and the server stand-in.
    public class HomeTests
    {
        /// <summary>
        /// The catalog defines two buildings (the hut is the home; the workshop costs 5 wood and
        /// takes 120 s to build), three workshop recipes, display names for only wood and plank,
        /// and a three-colour palette. The recipe line «Доска ← Дерево ×2» that a test clicks is
        /// built from the plank recipe's output name and its single input.
        /// </summary>
        const string Catalog = "{\"t\":\"catalog\",\"defs\":[{\"kind\":\"hut\",\"name\":\"Хижина\",\"width\":2,\"home\":true},"
            + "{\"kind\":\"workshop\",\"name\":\"Мастерская\",\"width\":2,\"cost\":[{\"item\":\"wood\",\"n\":5}],\"build_secs\":120,\"info\":\"делает вещи\"}],"
            + "\"recipes\":[{\"id\":\"plank\",\"station\":\"workshop\",\"output\":\"plank\",\"n\":1,\"secs\":30,\"inputs\":[{\"item\":\"wood\",\"n\":2}]},"
            + "{\"id\":\"stick\",\"station\":\"workshop\",\"output\":\"stick\",\"n\":1,\"secs\":9,\"inputs\":[{\"item\":\"wood\",\"n\":1}]},"
            + "{\"id\":\"box\",\"station\":\"workshop\",\"output\":\"box\",\"n\":1,\"secs\":60,\"inputs\":[{\"item\":\"plank\",\"n\":2}]}],"
            + "\"item_names\":[{\"item\":\"wood\",\"name\":\"Дерево\"},{\"item\":\"plank\",\"name\":\"Доска\"}],\"colors\":[\"#000000\",\"#ffffff\",\"#c04030\"]}";
        // 10 slots of 192 px over the 1920 px strip: the hut (slots 0–1) is drawn centred on x 192, the workshop (3–4) on
        // x 768, both standing on the ground at y 1060; the free run from slot 5 gets the placement target at x 962–1342.
        const string Plot = "{\"t\":\"view\",\"plot\":1,\"home\":true,\"owner\":\"Игрок 1\",\"buildings\":[{\"id\":5,\"kind\":\"hut\",\"slot\":0,\"width\":2},"
            + "{\"id\":6,\"kind\":\"workshop\",\"slot\":3,\"width\":2,\"level\":1,\"upgrade\":\"wood+stone\",\"salvage\":\"Дерево ×2\"}]}";
        /// <summary>
        /// Each string gives the texture size and then the drawn x,y,w,h. They match the slot
        /// comment above: 150 + 84/2 = 192 and 726 + 84/2 = 768 are the centres, and 988 + 72 =
        /// 1000 + 60 = 1060 is the ground line. Tests use these strings to find the buildings in a
        /// frame.
        /// </summary>
        const string Hut = "texture 42x36 150,988,84,72", Workshop = "texture 42x30 726,1000,84,60";

        /// A started game past the name card and the guide, on its own plot; `open` names the features the goal opens.
        static GameProcess Start(ServerProcess server, params string[] open)
        {
            var game = new GameProcess(server);
            game.WaitFor("Оставить как есть");
            // The feature names are joined into the goal_open array, so Start(server, "look")
            // sends ["look"].
            server.Send("{\"t\":\"goal\",\"goal_open\":[\"" + string.Join("\",\"", open) + "\"]}");
            server.Send(Catalog);
            server.Send(Plot);
            game.Click("Оставить как есть");
            game.ClickAt("click", "button \"Закрыть\" ");   // the guide's own (the strip's «Закрыть» is a label)
            game.Send("key Escape");
            // The workshop texture appears only once the plot sent above has been drawn, so each
            // test begins with both buildings on screen.
            game.WaitFor(Workshop);   // the plot is drawn
            return game;
        }

        [Fact]
        public void BuildPanelPlacesANewBuildingOnAFreeSlot()
        {
            using var server = new ServerProcess();
            using var game = Start(server);
            game.Click("Меню");
            game.Send("wait 0.5");
            game.Click("Стройка");
            game.Click("Мастерская · 2 слота");
            game.WaitFor("Выбери место: Мастерская");
            // Slot 5 starts at 5 × 192 = 960, and the target spans two slots less a 2 px margin on
            // each side: x 962, width 380. The build message names only the run's first slot.
            game.ClickAt("click", "texture 4x4 962,976,380,84");   // the target over slots 5–6
            server.WaitLine(l => l == "{\"t\":\"build\",\"kind\":\"workshop\",\"slot\":5}");
        }

        [Fact]
        public void RightClickOpensTheBuildingCardThatDemolishes()
        {
            using var server = new ServerProcess();
            using var game = Start(server);
            game.ClickAt("rclick", Workshop);
            // The card shows the next level (Plot's level 1 plus 1) followed by the Plot's upgrade
            // text.
            game.WaitFor("Уровень 2: wood+stone");
            game.Click("Снести");
            // The confirmation repeats the Plot's salvage string, and confirming sends the
            // building's id 6.
            game.Click("Точно снести? Вернётся: Дерево ×2");
            server.WaitLine(l => l == "{\"t\":\"demolish\",\"building\":6}");
        }

        [Fact]
        public void WorkshopCardSetsARecipe()
        {
            using var server = new ServerProcess();
            using var game = Start(server);
            game.ClickAt("rclick", Workshop);
            // Clicking this recipe line on building 6's card sends that recipe's id.
            game.Click("Доска ← Дерево ×2");
            server.WaitLine(l => l == "{\"t\":\"recipe\",\"building\":6,\"recipe\":\"plank\"}");
        }

        [Fact]
        public void AtelierCardShowsARecipeOfATradeWithNoName()
        {
            using var server = new ServerProcess();
            using var game = Start(server);
            // A nail recipe for an atelier station is inserted at the front of the recipe list,
            // with a prof of smith at level 2. Nail has no item_names entry.
            server.Send(Catalog.Replace("\"recipes\":[", "\"recipes\":[{\"id\":\"nail\",\"station\":\"atelier\",\"prof\":\"smith\",\"level\":2,"
                + "\"output\":\"nail\",\"n\":1,\"secs\":5,\"inputs\":[{\"item\":\"wood\",\"n\":1}]},"));
            // The second building becomes an atelier that already has the nail recipe set, so its
            // card lists that recipe.
            server.Send(Plot.Replace("\"kind\":\"workshop\",", "\"kind\":\"atelier\",\"recipe\":\"nail\","));
            // The atelier's texture line begins with a size that differs from the workshop's, and
            // the test finds it by that prefix.
            game.ClickAt("rclick", "texture 36x30 ");
            game.WaitFor("● nail ← Дерево ×1 (smith 2)");   // «smith» is no trade the client names
        }

        [Fact]
        public void WorkshopCardStopsItsRecipe()
        {
            using var server = new ServerProcess();
            using var game = Start(server);
            // With plank already set on the workshop, its card offers «Стоп», which sends a null
            // recipe for building 6.
            server.Send(Plot.Replace("\"level\":1,", "\"level\":1,\"recipe\":\"plank\","));
            game.ClickAt("rclick", Workshop);
            game.Click("Стоп");
            server.WaitLine(l => l == "{\"t\":\"recipe\",\"building\":6,\"recipe\":null}");
        }

        [Fact]
        public void HouseOpensAndFurnitureIsPlacedOnAnEmptyCell()
        {
            using var server = new ServerProcess();
            using var game = Start(server);
            // The inventory holds 2 furniture, and the decor picker below is expected to offer
            // «Стол 2».
            server.Send("{\"t\":\"inv\",\"items\":[{\"item\":\"furniture\",\"n\":2}],\"cap\":50}");
            game.ClickAt("click", Hut);
            // Clicking the home hut asks for the interior of plot 1.
            server.WaitLine(l => l == "{\"t\":\"house_open\",\"plot\":1}");
            server.Send("{\"t\":\"interior\",\"house_of\":1,\"can_edit\":true,\"rooms\":[]}");   // a house with no rooms yet
            // A message with no cozy field is shown as cozy 0.
            game.WaitFor("Твой дом · уют 0");
            // An empty decor string marks an empty cell. The room has two floor cells and one wall
            // cell.
            server.Send("{\"t\":\"interior\",\"house_of\":1,\"can_edit\":true,\"cozy\":3,\"cozy_bonus\":5,"
                + "\"rooms\":[{\"name\":\"Кухня\",\"floor\":[{\"decor\":\"\"},{\"decor\":\"chair\"}],\"wall\":[{\"decor\":\"\"}]}]}");
            game.WaitFor("Твой дом · уют 3 · гость работает быстрее на 5%");
            game.ClickAt("click", "button \"\" 794,1023,175,32");   // the room's first floor cell (empty: no texture)
            game.Click("Стол 2");   // the «Поставить на пол» picker
            // Placing on the first floor cell sends room 0, wall false and cell 0, with the decor
            // kind table.
            server.WaitLine(l => l == "{\"t\":\"decor_place\",\"room\":0,\"wall\":false,\"cell\":0,\"decor\":\"table\"}");
            // Errors holds the client's error output, and no exception may have been logged during
            // these steps.
            Assert.DoesNotContain(game.Errors, l => l.Contains("Exception"));
        }

        [Fact]
        public void DraggingTheOwnHeroOntoTheHutOpensTheHouse()
        {
            using var server = new ServerProcess();
            using var game = Start(server);
            // Inserting before the Plot's final brace adds a heroes array to the same view
            // message.
            server.Send(Plot.Insert(Plot.Length - 1, ",\"heroes\":[{\"id\":1,\"name\":\"Игрок 1\",\"x\":50,\"anim\":\"idle\"}]"));
            game.WaitFor("texture 22x36 938,");   // the own hero (id 1, as welcomed) at x 50 of 100
            // The drag starts at x 960, the middle of the 1920 px strip where hero position 50 of
            // 100 falls, and ends at 192, the hut's centre.
            game.Send("drag 960 1030 192 1024");
            server.WaitLine(l => l == "{\"t\":\"house_open\",\"plot\":1}");
        }

        [Fact]
        public void OwnHeroCardOpensTheBuildPanel()
        {
            using var server = new ServerProcess();
            using var game = Start(server);
            // accessory 7: one this client has no art for
            server.Send(Plot.Insert(Plot.Length - 1, ",\"heroes\":[{\"id\":1,\"name\":\"Игрок 1\",\"x\":50,\"anim\":\"idle\",\"look\":{\"shirt\":\"#4a8ad8\",\"acc\":7}}]"));
            // The right-click opens the card of a hero whose look contains the accessory set
            // above. Opening the build panel from that card shows the card still works.
            game.ClickAt("rclick", "texture 22x36 938,");
            game.Click("Стройка");
            game.WaitFor("Стройка · склад");
        }

        [Fact]
        public void LookTabSavesAChangedHairstyle()
        {
            using var server = new ServerProcess();
            using var game = Start(server, "look");
            // '.' is an empty pixel, in the look's own emblem and on the easel alike
            server.Send("{\"t\":\"my_look\",\"look\":{\"hair\":1,\"skin\":1,\"hairstyle\":0,\"body_set\":true,\"emblem\":{\"w\":5,\"h\":5,\"palette\":[0,3],\"pixels\":\"1.1..\"}},"
                + "\"easel\":{\"w\":16,\"h\":16,\"colors\":[\"#000000\",\"#ffffff\"],\"pixels\":\"1.1.\"},\"easel_title\":\"Закат\"}");
            // The my_look message sent above carries an emblem and an easel picture with a title.
            // The title is checked after «Взять с мольберта».
            game.Click("Меню");
            game.Send("wait 0.5");
            game.Send("key Alpha4");
            game.Click("Волны");
            game.WaitFor("есть несохранённые изменения");
            game.Click("Сохранить");
            // Choosing «Волны» changes the hairstyle from 0 to 2, and the saved look keeps hair
            // and skin at 1.
            server.WaitLine(l => l.StartsWith("{\"t\":\"set_look\",\"look\":{\"hair\":1,\"skin\":1,") && l.Contains("\"hairstyle\":2,"));
            game.Click("Картина");
            game.Click("Взять с мольберта");
            game.WaitFor("field \"Закат\"");
        }

        [Fact]
        public void WardrobeCrossUnderAnOutfitDeletesIt()
        {
            using var server = new ServerProcess();
            using var game = Start(server, "look");
            server.Send("{\"t\":\"my_look\",\"look\":{\"hair\":1,\"skin\":1,\"body_set\":true,\"wardrobe\":[{\"shirt\":2},{\"shirt\":4}]}}");
            game.Click("Меню");
            game.Send("wait 0.5");
            game.Send("key Alpha4");
            game.Click("Одежда");
            // WaitFor returns the frame's lines, and SkipWhile drops every line before the
            // wardrobe heading. That way the First calls below find only that row's buttons.
            var row = game.WaitFor("Гардероб").SkipWhile(l => !l.Contains("Гардероб")).ToList();
            // Box reads a line's x,y,w,h. The first unlabelled button is the first outfit, and the
            // first «×» is a delete button.
            int[] outfit = GameProcess.Box(row.First(l => l.StartsWith("button \"\""))), del = GameProcess.Box(row.First(l => l.StartsWith("button \"×\"")));
            // The click lands at the first outfit's centre x and the delete button's centre y,
            // which is the «×» under that outfit.
            game.Send("click " + (outfit[0] + outfit[2] / 2) + " " + (del[1] + del[3] / 2));   // under the first outfit's middle
            // The saved wardrobe now begins with shirt 4, so the outfit with shirt 2 was removed.
            server.WaitLine(l => l.StartsWith("{\"t\":\"set_look\"") && l.Contains("\"wardrobe\":[{\"shirt\":4,"));
        }

        [Fact]
        public void AlbumShowsCaughtAndMissingEntries()
        {
            using var server = new ServerProcess();
            using var game = Start(server, "album");
            game.Click("Альбом");
            server.WaitLine(l => l == "{\"t\":\"album_open\"}");
            // The first entry has agot 2, so it is caught. The second has none, so it is missing
            // and is marked rare.
            server.Send("{\"t\":\"album\",\"album_title\":\"рыболов\",\"entries\":[{\"aname\":\"Карась\",\"akind\":\"fish\",\"awhen\":\"днём\",\"agot\":2},"
                + "{\"aname\":\"Светляк\",\"akind\":\"bug\",\"awhen\":\"ночью\",\"arare\":true}]}");
            // The heading counts 1 of the 2 entries and shows album_title.
            var frame = game.WaitFor("Альбом находок · 1 из 2 · титул: рыболов");
            Assert.Contains(frame, l => l.Contains("Карась ×2"));
            // The missing entry hides its name as «???», shows ★ for arare, and keeps its time of
            // day.
            Assert.Contains(frame, l => l.Contains("??? ★ · ночью"));
        }

        [Fact]
        public void TwoFriendsArrivingAtOnceAreTwoMomentsInTheirShape()
        {
            using var server = new ServerProcess();
            using var game = Start(server, "album");
            server.Send("{\"t\":\"friends\",\"list\":[{\"id\":2,\"name\":\"Оля\"},{\"id\":3,\"name\":\"Петя\"}]}");
            const string me = "{\"id\":1,\"name\":\"Игрок 1\",\"x\":50}";
            // The first view shows only the own hero. The next one adds two friends, and the
            // difference between them counts as the arrivals.
            server.Send(Plot.Insert(Plot.Length - 1, ",\"heroes\":[" + me + "]"));
            server.Send(Plot.Insert(Plot.Length - 1, ",\"heroes\":[" + me + ",{\"id\":2,\"name\":\"Оля\",\"x\":30},{\"id\":3,\"name\":\"Петя\",\"x\":70}]"));
            game.Send("wait 4");   // each is caught 2.5 s after the arrival, within the same second
            game.Click("Альбом");
            game.Click("Моменты");
            var frame = game.WaitFor("В гости пришёл друг: Оля");
            // Each moment is saved as a PNG under the game's home, in the Unity config folder's
            // moments directory. The two arrivals must give exactly two files.
            Assert.Equal(2, System.IO.Directory.GetFiles(System.IO.Path.Combine(game.Home, ".config", "unity3d", "GarriTec", "GarriTec", "moments"), "*.png").Length);
            // The line just before the caption is its picture.
            string picture = frame[frame.FindIndex(l => l.Contains("В гости пришёл друг: Оля")) - 1];   // texture WxH x,y,w,h
            int[] size = System.Array.ConvertAll(picture.Split(' ')[1].Split('x'), int.Parse), shown = GameProcess.Box(picture);
            // The expected height is width × texture height ÷ texture width, and ±1 allows for
            // integer rounding.
            Assert.InRange(shown[3], shown[2] * size[1] / size[0] - 1, shown[2] * size[1] / size[0] + 1);   // the picture keeps its aspect ratio
        }

        [Fact]
        public void FocusStartsAndCountsDown()
        {
            using var server = new ServerProcess();
            using var game = Start(server, "focus");
            // With today 1 and max 4, the strip button reads «Фокус 1/4».
            server.Send("{\"t\":\"focus\",\"active\":false,\"today\":1,\"max\":4}");
            game.Click("Фокус 1/4");
            server.WaitLine(l => l == "{\"t\":\"focus_start\"}");
            // 1500 s is 25:00. A moment later the button reads 24:5x, so the prefix «Фокус 24:5»
            // matches any time from 24:50 to 24:59.
            server.Send("{\"t\":\"focus\",\"active\":true,\"secs_left\":1500,\"today\":1,\"max\":4}");
            // 25:00 counting down on the strip button that now stops the session
            Assert.Contains(game.WaitFor("Фокус 24:5"), l => l.Contains("Фокус 24:5") && l.Contains(" · стоп"));
        }

        [Fact]
        public void HookOverThePondHooksRatherThanCasts()
        {
            using var server = new ServerProcess();
            using var game = Start(server);
            // the own hero (1) fishing at 66 facing right: its float, and «! Подсечь» over it, lie on the pond at 70
            server.Send(Plot.TrimEnd('}') + ",\"heroes\":[{\"id\":1,\"name\":\"Игрок 1\",\"anim\":\"fish\",\"x\":66,\"to\":66,\"dir\":1}],"
                + "\"yard\":[{\"ykind\":\"pond\",\"yspot\":0,\"yx\":70}]}");
            // TrimEnd above removes the Plot's one closing brace, so heroes and yard are added
            // inside the same object. The bite opens a 30-unit window for the hook.
            server.Send("{\"t\":\"fish_bite\",\"window\":30}");
            game.Click("! Подсечь");
            // WaitLine returns the first fish_ message, so if the click had cast instead, the
            // equality would fail.
            Assert.Equal("{\"t\":\"fish_hook\"}", server.WaitLine(l => l.StartsWith("{\"t\":\"fish_")));
        }

        [Fact]
        public void DogBringsTheTossedBallToItsOwner()
        {
            using var server = new ServerProcess();
            using var game = Start(server);
            // alone on the plot with a dog, at 60 facing right; the ball lies beside the hut, at about 13
            server.Send(Plot.TrimEnd('}') + ",\"heroes\":[{\"id\":1,\"name\":\"Игрок 1\",\"anim\":\"idle\",\"x\":60,\"to\":60,\"dir\":1,"
                + "\"pet\":{\"pkind\":\"dog\",\"pname\":\"Бим\",\"pmood\":80}}]}");
            // The ball is the 7×7 texture.
            game.ClickAt("click", "texture 7x7 ");   // a simple click tosses it up; the dog runs for it
            // The second argument lets the wait run up to 30 before it fails. Only a throw with
            // pet true, the dog's return, is accepted.
            string drop = server.WaitLine(l => l.StartsWith("{\"t\":\"ball_throw\"") && l.Contains("\"pet\":true"), 30);
            // The x value is cut out of the raw JSON and parsed with the invariant culture, so a
            // decimal point parses the same under any locale.
            float x = float.Parse(drop.Split(new[] { "\"x\":" }, 0)[1].Split(',')[0], System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(x, 57f, 68f);   // at the owner's side (62.5), not where it was picked up
        }
    }
}
