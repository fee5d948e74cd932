/*
 * Defines the messages exchanged with the game server. The view classes are [Serializable] bags of
 * public fields, the shape Unity's JsonUtility maps to and from JSON by field name. LookData,
 * CanvasData and OutfitData are the pieces the client serializes itself. The static Cmd class
 * turns each player action into one outgoing JSON command string, built by hand as an object whose
 * first key "t" names the message type, followed by its arguments. Strings go through S for
 * quoting and escaping, floats through invariant-culture formats, and Gift and OpenChest carry a
 * fresh op id from Op.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace GarriTec.Net
{
    /// <summary>
    /// One hero as the server describes it. The nested look and pet are their own serializable
    /// classes. If a key is absent from the JSON, JsonUtility leaves that field at its default: 0,
    /// false or null.
    /// </summary>
    [Serializable]
    public class HeroView
    {
        public int id;
        public string name;
        public string anim;
        public string bubble;
        public string bot;
        public HeroLook look;
        /// <summary>
        /// x, to and dir are plain floats with no unit or range enforced here.
        /// </summary>
        public float x;
        public float to;
        public float dir;
        public bool guest;
        public bool focus;
        public PetView pet;
        public string title;   // your chosen nickname (empty if none)
        public int task;       // the zone this hero is chopping
        public string act;     // what they are doing: rest, eat, draw, say …
        public bool joy;       // radiating joy (focus goal finished)
    }

    /// <summary>
    /// JSON keys must be exactly bid, bkind and bx for JsonUtility to fill these fields, since
    /// mapping is by field name.
    /// </summary>
    [Serializable]
    public class BugView    { public int bid; public string bkind; public float bx; }

    /// <summary>
    /// Every key carries the a prefix (aid, aname, akind, awhen, agot, arare). Incoming JSON must
    /// use these names, or the fields stay at their defaults.
    /// </summary>
    [Serializable]
    public class AlbumEntry
    {
        /// <summary>
        /// awhen is kept as a string and is not parsed into a date here.
        /// </summary>
        public string aid, aname, akind, awhen;
        public int agot;
        public bool arare;
    }

    [Serializable]
    public class PetView
    {
        /// <summary>
        /// The p prefix is part of each key. paway_min is an int count held as sent.
        /// </summary>
        public string pkind, pname, pacc;
        public int pcoat, pmood, plevel, paway_min;
    }

    /// <summary>
    /// rpay is a long, like the other money amounts in this file.
    /// </summary>
    [Serializable]
    public class ReqView    { public int rbot; public string rname, rtext, rwant; public long rpay; public bool rdone; }
    [Serializable]
    public class AchView    { public string achid, achname; public bool achdone; }
    [Serializable]
    public class TodoView   { public string ttext; public bool tdone; }
    /// <summary>
    /// An item id paired with a count. DefView.cost and RecipeView.inputs reuse it as arrays of
    /// these pairs.
    /// </summary>
    [Serializable]
    public class ItemStack  { public string item; public long n; }
    /// <summary>
    /// Pairs an item id with its display name.
    /// </summary>
    [Serializable]
    public class ItemName   { public string item, name; }

    /// <summary>
    /// A picture as received. colors holds the palette entries as strings and pixels holds the
    /// cells. Contrast CanvasData, the outgoing form, whose palette is an int array of indices.
    /// </summary>
    [Serializable]
    public class CanvasView
    {
        public int w, h;
        public string[] colors;
        public string pixels;
    }

    /// <summary>
    /// Received appearance. The colours here are strings, while the matching LookData fields the
    /// client sends are ints, so the two classes cannot be copied field for field.
    /// </summary>
    [Serializable]
    public class HeroLook
    {
        public string hair, skin, shirt, pants, shoes, hat, acc_color;
        public CanvasView emblem;  // what the hero wears on their chest
        public int body;           // skin-colored body silhouette
        public int hairstyle;      // 0 none · 1 bob · 2 pony · 3 bun · 4 curly
        public int glasses;        // 0 none · 1 round · 2 square · 3 tiny
        public int top;            // 0 none · 1 vest · 2 stripe · 3 ribbon
        public int pattern;        // 0 none · 1 dots · 2 stripes · 3 diamonds
        public int bottom;         // 0 none · 1 shorts · 2 skirt · 3 overalls
        public int eyes;           // 0 dot · 1 round · 2 lash · 3 sleepy
        public int acc;            // TOOL accessory: 0 none · 1 quiver · 2 dice · 3 brush …
        public bool blush;
        public bool freckles;
        public bool lashes;        // makeup: long lashes/brows change the face
    }

    /// <summary>
    /// One row of the season pass. free and premium are claimed independently, each with its own
    /// flag; Cmd.PassClaim picks the track with its premium bool.
    /// </summary>
    [Serializable]
    public class PassRewardView
    {
        public int level;
        public string free;      // item id or "" for nothing
        public string premium;
        public bool free_claimed;
        public bool premium_claimed;
    }

    [Serializable]
    public class ShopItemView
    {
        public string id;
        public string name;
        /// <summary>
        /// Amounts here are longs, so large star totals do not wrap as an int would.
        /// </summary>
        public long price;       // stars
        public bool owned;
    }

    [Serializable]
    public class FairDemandView
    {
        public string item;
        public long price;       // stars per unit
    }

    [Serializable]
    public class FairRankView
    {
        public string name;
        public long points;
        public bool mine;
    }

    /// <summary>
    /// Fair state nested inside SeasonView. demand and ranking are arrays and stay null if the JSON
    /// leaves them out.
    /// </summary>
    [Serializable]
    public class FairView
    {
        public bool active;
        public bool in_street;
        /// <summary>
        /// secs, sold_today and cap are longs taken as sent; no check here keeps sold_today at or
        /// below cap.
        /// </summary>
        public long secs;
        public long sold_today;
        public long cap;
        public FairDemandView[] demand;
        public FairRankView[] ranking;
    }

    [Serializable]
    public class SeasonView
    {
        public string id;
        public string name;
        public string resource;
        public string decor;
        public string raid;
        public string raid_mode;
        /// <summary>
        /// Several ints declared on one line. Each is still its own JSON key: day, days, xp, level,
        /// per_level and max_level.
        /// </summary>
        public int day, days, xp, level, per_level, max_level;
        public bool premium;
        public bool dev_store;
        /// <summary>
        /// pass_price is a long price shown for the premium pass; buying goes through the commands,
        /// not through this field.
        /// </summary>
        public long pass_price;
        public PassRewardView[] rewards;
        public ShopItemView[] shop;
        public string[] packs;       // star packs: "idx,stars,bonus,price"
        public FairView fair;
    }

    [Serializable]
    public class HouseView
    {
        public int style;
        public string roof, wall, trim, door, theme;
        public CanvasView emblem;
        public CanvasView flag;    // chest flag
        public string[] trophies;  // gotcha ids: beetle,butterfly,fish … (empty = none)
    }

    // ---------- profile / upkeep ----------

    // One colour combination on the palette grid: first index + how many make it up
    // + its colour name + what it costs to unlock.
    [Serializable]
    public class PaletteView
    {
        /// <summary>
        /// first and count mark a run of palette indices. For example, first 4 with count 3 covers
        /// indices 4, 5 and 6.
        /// </summary>
        public int id;
        public int first;
        public int count;
        public string name;
        public long dye;
    }

    /// <summary>
    /// The outgoing picture that PaintArt and StreetEmblem serialize with JsonUtility.ToJson,
    /// producing the keys w, h, palette and pixels.
    /// </summary>
    [Serializable]
    public class CanvasData
    {
        public int w, h;
        /// <summary>
        /// Starts as an empty array rather than null, so a freshly made canvas can be read without
        /// a null check.
        /// </summary>
        public int[] palette = new int[0];  // indices into the same 14-colour base
        /// <summary>
        /// Pixels are laid out as w*h characters. For example, w 3 and h 2 needs exactly 6
        /// characters, such as "012..3".
        /// </summary>
        public string pixels = "";          // w*h chars — 0..13 paint, '.' empty
    }

    [Serializable]
    public class LookData
    {
        /// <summary>
        /// Unlike HeroLook, the colours are ints here.
        /// </summary>
        public int hair, skin, shirt, pants, shoes;
        public int body, hairstyle, glasses;
        public bool body_set;               // backward compat: only applied when set
        public int top, pattern, bottom, eyes, lashes;
        public bool no_blush, freckles;
        /// <summary>
        /// acc_color starts at 3 for a fresh LookData, the same default OutfitData uses.
        /// </summary>
        public int acc, acc_color = 3;
        public int style, roof, wall, trim, door;
        public string hat = "";
        /// <summary>
        /// The @ lets the C# keyword serve as a field name, so the JSON key written by SetLook is
        /// plain "public".
        /// </summary>
        public bool @public;                // visitable
        /// <summary>
        /// The wardrobe and the three canvases are created with the object. This gives SetLook's
        /// ToJson concrete nested data to write, instead of null members.
        /// </summary>
        public List<OutfitData> wardrobe = new();
        public CanvasData emblem  = new();
        public CanvasData flag    = new();
        public CanvasData house_emblem = new();
        public string theme = "meadow";     // porch/ground scenery key
    }

    // One saved outfit, worn by name from anywhere.
    [Serializable]
    public class OutfitData
    {
        /// <summary>
        /// A subset of LookData's clothing fields only. Body, hair and face are not part of an
        /// outfit.
        /// </summary>
        public int shirt, pants, shoes;
        public int top, pattern, bottom;
        public int acc;
        public int acc_color = 3;
        public string hat = "";
    }

    // ---------- shop / market ----------

    [Serializable]
    public class LotView
    {
        public int id;
        public string item;
        public long n;
        /// <summary>
        /// For example, a lot showing price 90 and full_price 100 shows 100 struck through and
        /// charges 90. The difference is whatever tax applies.
        /// </summary>
        public long price;       // what the buyer pays — already taxed
        public long full_price;  // what the lot would cost untaxed (for the strikethrough)
    }

    [Serializable]
    public class PriceView
    {
        public string item;
        public long @base;       // printed on the item — what the game believes
        public long npc;         // what Bob offers today — the range's floor
        public long guild;       // what the guild quoted today — the range's ceiling
        public long min, max;    // the range a price may legally sit in
    }

    // ---------- home: rooms & home pages ----------

    [Serializable]
    public class DecorCell
    {
        /// <summary>
        /// decor is empty for a free spot. author, title and art then carry nothing.
        /// </summary>
        public string decor;   // "" = empty spot
        public string author;
        public string title;
        public CanvasView art;
    }

    /// <summary>
    /// A room keeps separate floor and wall cell arrays.
    /// </summary>
    [Serializable]
    public class RoomView
    {
        public string name;
        public DecorCell[] floor;
        public DecorCell[] wall;
    }

    /// <summary>
    /// One home page's sign: its name, level and emblem.
    /// </summary>
    [Serializable]
    public class SignView
    {
        public string name;
        public int level;
        public CanvasView emblem;  // the sign under the home page's roof
    }

    // ---------- street: projects ----------

    [Serializable]
    public class NeedView
    {
        /// <summary>
        /// Progress on one item. have and need are longs, so have reaching need is the comparison a
        /// caller would make.
        /// </summary>
        public string item;
        public long have;
        public long need;
    }

    [Serializable]
    public class StreetInviteView
    {
        public int id;
        public string name;
        public int members;
    }

    /// <summary>
    /// The street's full state in one object. residents, journal, need and museum are arrays that
    /// stay null when absent from the JSON.
    /// </summary>
    [Serializable]
    public class StreetView
    {
        public int id;
        public int level;
        public int max_level;
        public int bonus;        // +% to your tools while you live here
        public string name;
        public string founder;
        public string project;
        public string project_info;
        public bool is_founder;
        public bool festival;    // a jam is running here just now
        public int festivals;    // how many jams this street has held
        public int festival_left; // seconds of jam left (0 = none)
        public CanvasView emblem; // what this street stands for
        public string[] residents;
        public string[] journal;  // who added what, who built, who pitched in (newest first)
        public NeedView[] need;
        // The street's own collection — only filled when a curator asks.
        // The server holds it; the market fetches it.
        public bool museum_open;
        /// <summary>
        /// museum_bonus is an int taken as sent.
        /// </summary>
        public int museum_bonus;
        public ExhibitView[] museum;
    }

    [Serializable]
    public class ExhibitView
    {
        public string item;
        public string donor;
        public int n;
    }

    [Serializable]
    public class BuildingView
    {
        /// <summary>
        /// id names the building; slot and width place it along the row.
        /// </summary>
        public int id, slot, width, level;
        public string upgrade;    // what the next level asks, e.g. "wood+stone" ("" = maxed)
        /// <summary>
        /// salvage sits next to upgrade: one is read while levels remain, the other once the level
        /// is maxed.
        /// </summary>
        public string salvage;   // when the level is maxed: what pulling it down gives back
        public string crop;      // a plot's field: seeds|grain|fruit (empty = not a plot)
        public int age_days;     // how old the structure is — shown on the site info
        public string kind;      // which building this is (empty = road/plot)
        public bool site;        // still being built
        public bool started;     // its first hammer swing has landed
        public float progress;   // 0..1 — drives the spinning gear
        public string need;      // what it still asks, e.g. "wood2+stone1" ("" = done)
        /// <summary>
        /// buffer and cap are longs. No clamp here keeps buffer within cap.
        /// </summary>
        public long buffer;      // the building's own store — eats the guild lets through
        public long cap;         // how much it holds
        public string @out;      // what a round just made, waiting to be taken ("" = nothing)
        public string recipe;    // the station's cook ("" = none asked)
        public int inspired;     // crew in the house right now (+speed each)
        // A plot's fertilizer: 1 = as planted, higher = faster.
        public float fert;
    }

    /// <summary>
    /// Definition of a buildable kind. width matches BuildingView.width, and cost lists the item
    /// stacks it asks for.
    /// </summary>
    [Serializable]
    public class DefView
    {
        public string kind, name, locked, info;
        public int width;
        public ItemStack[] cost;
        public float build_secs;
        public bool home;  // built somewhere else to belong to me; only moved
    }

    [Serializable]
    public class RecipeView
    {
        /// <summary>
        /// station and prof are plain strings naming where the recipe is made and by which
        /// profession.
        /// </summary>
        public string id, station, prof;
        public string output, season;  // season = "" (any) | spring summer fall winter
        public int level;
        public long n;
        /// <summary>
        /// secs is a float duration, and n is the output count for one round.
        /// </summary>
        public float secs;
        public ItemStack[] inputs;
    }

    // ---------- masters (shops) ----------

    [Serializable]
    // A trade with a named owner.
    public class MasterShop
    {
        /// <summary>
        /// bot is the owner's numeric id, which BuyMaster sends back as bot.
        /// </summary>
        public int bot;
        public string name, prof;
        public MasterLot[] lots;
    }

    [Serializable]
    public class ProfView
    {
        /// <summary>
        /// xp, level, cap and next are ints, kept as the server reports them.
        /// </summary>
        public string id, name;
        public int xp, level, cap, next;
    }

    [Serializable]
    public class MasterLot
    {
        /// <summary>
        /// price is cash here, not stars.
        /// </summary>
        public string item;
        public long price;   // cash
        public long left;
    }

    [Serializable]
    public class SquareMember
    {
        /// <summary>
        /// One person in the square. look reuses the full HeroLook.
        /// </summary>
        public int id;
        public string name;
        public HeroLook look;
        /// <summary>
        /// friend, focus and auto are three flags declared together.
        /// </summary>
        public bool friend, focus, auto;
        public string spot;      // hover ring here: kiosk wares | coffee
        public float since;      // seconds already sat there (the countdown)
        public float x;          // 0..1 across the block — shown, not server-held
    }

    [Serializable]
    public class SkewerView
    {
        /// <summary>
        /// sid identifies the skewer; cook and burn are floats taken as sent.
        /// </summary>
        public int sid;
        public string owner;
        public float cook;
        public float burn;
        public bool turning;
    }

    [Serializable]
    public class DealView
    {
        public int id;
        public string owner;
        /// <summary>
        /// side is a free string, the same form PlaceOrder sends as side.
        /// </summary>
        public string side;
        public string item;
        public long n, price;
        public bool mine;
    }

    [Serializable]
    public class ChestView
    {
        /// <summary>
        /// x is a float position sent alongside id; OpenChest sends only the id.
        /// </summary>
        public int id;
        public float x;
        public string from;
        /// <summary>
        /// items is one display string, not an array. Reading counts out of it would need parsing.
        /// </summary>
        public string items; // "berry:3, fish:1" — what is waiting inside
    }

    /// <summary>
    /// Builds outgoing commands. In the $-strings, doubled braces emit literal { and }. In the
    /// @-strings, a doubled "" emits one quote. Ints and longs go in unquoted, bools as literal
    /// true or false, and strings through S.
    /// </summary>
    public static class Cmd
    {
        /// <summary>
        /// Wraps a value in quotes around WsConnection.Escape's output. A null becomes the empty
        /// string first, so S(null) yields "" in the JSON rather than the word null.
        /// </summary>
        static string S(string s) => "\"" + WsConnection.Escape(s ?? "") + "\"";

        /// <summary>
        /// A fresh Guid in the "N" format: 32 hex digits with no hyphens, quoted. Every call makes
        /// a new one, so two Gift calls never share an op.
        /// </summary>
        static string Op() => S(Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The greeting, carrying token, name and lang. All three are quoted through S.
        /// </summary>
        public static string Hello(string token, string name, string lang) =>
            $"{{\"t\":\"hello\",\"token\":{S(token)},\"name\":{S(name)},\"lang\":{S(lang)}}}";
        public static string Visit(int to) => $"{{\"t\":\"visit\",\"to\":{to}}}";
        public static string Home() => "{\"t\":\"home\"}";
        public static string Focus(int target) => $"{{\"t\":\"focus\",\"target\":{target}}}";
        public static string Build(string kind, int slot) =>
            $"{{\"t\":\"build\",\"kind\":{S(kind)},\"slot\":{slot}}}";
        public static string Deliver(int site) => $"{{\"t\":\"deliver\",\"site\":{site}}}";
        public static string CancelSite(int site) => $"{{\"t\":\"cancel_site\",\"site\":{site}}}";
        public static string Move(int building, int slot) =>
            $"{{\"t\":\"move\",\"building\":{building},\"slot\":{slot}}}";
        public static string SetCrop(int building, string crop) =>
            $"{{\"t\":\"set_crop\",\"building\":{building},\"crop\":\"{crop}\"}}";
        public static string Upgrade(int building) => $"{{\"t\":\"upgrade\",\"building\":{building}}}";
        public static string Demolish(int building) => $"{{\"t\":\"demolish\",\"building\":{building}}}";
        /// <summary>
        /// An empty or null recipe sends JSON null; anything else is sent quoted. For example,
        /// Recipe(5, "") gives "recipe":null, and Recipe(5, "bread") gives "recipe":"bread".
        /// </summary>
        public static string Recipe(int building, string recipe) =>
            $"{{\"t\":\"recipe\",\"building\":{building},\"recipe\":{(string.IsNullOrEmpty(recipe) ? "null" : S(recipe))}}}";
        /// <summary>
        /// Keeps only positive counts. For example, {wood:2, stone:0} becomes items
        /// [{"item":"wood","n":2}]. Empty input still sends the message with "items":[] and a new
        /// op.
        /// </summary>
        public static string Gift(IEnumerable<KeyValuePair<string, int>> items)
        {
            var list = new List<string>();
            foreach (var kv in items)
                if (kv.Value > 0) list.Add($"{{\"item\":{S(kv.Key)},\"n\":{kv.Value}}}");
            return $"{{\"t\":\"gift\",\"op\":{Op()},\"items\":[{string.Join(",", list)}]}}";
        }
        public static string OpenChest(int chest) =>
            $"{{\"t\":\"open_chest\",\"chest\":{chest},\"op\":{Op()}}}";
        public static string Emote(string text) => $"{{\"t\":\"emote\",\"text\":{S(text)}}}";
        public static string Chat(string text) => $"{{\"t\":\"chat\",\"text\":{S(text)}}}";
        public static string Watch(bool follow) => $"{{\"t\":\"watch\",\"follow\":{(follow ? "true" : "false")}}}";

        // ---------- raids ----------
        public static string RaidOpen() => @"{""t"":""raid_open""}";
        /// <summary>
        /// diff defaults to "normal". The companion key is written only when true. For example,
        /// RaidOpen("cave") gives {"t":"raid_open","kind":"cave","diff":"normal"}.
        /// </summary>
        public static string RaidOpen(string kind, string diff = "normal", bool companion = false) =>
            @"{""t"":""raid_open"",""kind"":" + S(kind) + @",""diff"":" + S(diff) + (companion ? @",""companion"":true" : "") + "}";
        public static string RaidCompanion() => @"{""t"":""raid_companion""}";
        public static string RaidUse(string item) => @"{""t"":""raid_use"",""item"":" + S(item) + "}";
        public static string RaidJoin(int raid) => $"{{\"t\":\"raid_join\",\"raid\":{raid}}}";
        public static string RaidCall(int to) => $"{{\"t\":\"raid_call\",\"to\":{to}}}";
        public static string RaidQueue(string kind, string diff) =>
            $"{{\"t\":\"raid_queue\",\"kind\":{S(kind)},\"diff\":{S(diff)}}}";
        public static string RaidPerk(int pick) => $"{{\"t\":\"raid_perk\",\"pick\":{pick}}}";
        public static string RaidStart() => "{\"t\":\"raid_start\"}";
        public static string RaidLeave() => "{\"t\":\"raid_leave\"}";
        /// <summary>
        /// dx and dy are ints sent as given; no range is enforced here.
        /// </summary>
        public static string RaidInput(int dx, int dy) =>
            $"{{\"t\":\"raid_input\",\"dx\":{dx},\"dy\":{dy}}}";
        public static string RaidBomb() => "{\"t\":\"raid_bomb\"}";
        /// <summary>
        /// Builds one {"item":..,"n":..} element for TradeOffer's give and want arrays.
        /// </summary>
        static string Stack(string item, long n) => $"{{\"item\":{S(item)},\"n\":{n}}}";
        public static string SellNpc(string item, long n) =>
            $"{{\"t\":\"sell_npc\",\"item\":{S(item)},\"n\":{n}}}";
        public static string BuyGuild(string item, long n) =>
            $"{{\"t\":\"buy_guild\",\"item\":{S(item)},\"n\":{n}}}";
        public static string ShopPut(string item, long n, long price) =>
            $"{{\"t\":\"shop_put\",\"item\":{S(item)},\"n\":{n},\"price\":{price}}}";
        public static string ShopTake(int lot) => $"{{\"t\":\"shop_take\",\"lot\":{lot}}}";
        public static string ShopBuy(int owner, int lot, long n) =>
            $"{{\"t\":\"shop_buy\",\"owner\":{owner},\"lot\":{lot},\"n\":{n}}}";
        /// <summary>
        /// Each side becomes an empty array when its item is empty or its count is not positive.
        /// For example, TradeOffer(7, "wood", 3, "", 0) sends give [{"item":"wood","n":3}] and want
        /// [].
        /// </summary>
        public static string TradeOffer(int to, string giveItem, long giveN, string wantItem, long wantN) =>
            $"{{\"t\":\"trade_offer\",\"to\":{to},\"give\":[{(string.IsNullOrEmpty(giveItem) || giveN <= 0 ? "" : Stack(giveItem, giveN))}],\"want\":[{(string.IsNullOrEmpty(wantItem) || wantN <= 0 ? "" : Stack(wantItem, wantN))}]}}";
        public static string TradeAccept(int trade) => $"{{\"t\":\"trade_accept\",\"trade\":{trade}}}";
        public static string TradeConfirm(int trade) => $"{{\"t\":\"trade_confirm\",\"trade\":{trade}}}";
        public static string TradeCancel(int trade) => $"{{\"t\":\"trade_cancel\",\"trade\":{trade}}}";
        /// <summary>
        /// Embeds JsonUtility.ToJson's object unquoted. Nested wardrobe and canvases are written
        /// too, with keys taken from the field names.
        /// </summary>
        public static string SetLook(LookData look) =>
            $"{{\"t\":\"set_look\",\"look\":{JsonUtility.ToJson(look)}}}";
        public static string UnlockPalette(int palette) =>
            $"{{\"t\":\"unlock_palette\",\"palette\":{palette}}}";
        public static string Report(int player) => $"{{\"t\":\"report\",\"player\":{player}}}";
        public static string FocusStart() => "{\"t\":\"focus_start\"}";
        public static string WeekClaim() => "{\"t\":\"week_claim\"}";
        public static string TutorialSkip() => "{\"t\":\"tutorial_skip\"}";
        public static string Rename(string name) => $"{{\"t\":\"rename\",\"name\":{S(name)}}}";

        // ---------- nearby / near share ----------
        public static string PetFeed(string item) => $"{{\"t\":\"pet_feed\",\"item\":\"{item}\"}}";

        // Invariant culture so `.` stays a decimal point on EVERY machine: a
        // European host must not turn x:0.5 into x:0,5 — invalid JSON, dropped.
        static string Num(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>
        /// The h argument goes out under the key "y". held and pet are always written, with pet
        /// defaulting to false.
        /// </summary>
        public static string BallThrow(float x, float h, float vx, float vy, bool held, bool pet = false) =>
            "{\"t\":\"ball_throw\",\"x\":" + Num(x) + ",\"y\":" + Num(h) + ",\"vx\":" + Num(vx) + ",\"vy\":" + Num(vy) +
            ",\"held\":" + (held ? "true" : "false") + ",\"pet\":" + (pet ? "true" : "false") + "}";
        public static string BallAsk() => @"{""t"":""ball_ask""}";
        public static string Gesture(int to, string kind) =>
            $"{{\"t\":\"gesture\",\"to\":{to},\"kind\":\"{kind}\"}}";
        /// <summary>
        /// Rounded to one decimal with invariant culture. For example, 3.14 gives "3.1", and 2
        /// gives "2.0".
        /// </summary>
        public static string HeroDrop(float x) =>
            "{\"t\":\"hero_drop\",\"x\":" + x.ToString("0.0", CultureInfo.InvariantCulture) + "}";
        public static string FishCast() => "{\"t\":\"fish_cast\"}";
        public static string FishHook() => "{\"t\":\"fish_hook\"}";
        public static string BugCatch(int id) => $"{{\"t\":\"bug_catch\",\"id\":{id}}}";
        /// <summary>
        /// hours is an int sent as given.
        /// </summary>
        public static string PetTrip(int hours) => $"{{\"t\":\"pet_trip\",\"hours\":{hours}}}";

        // ---------- guild board & work-all-day ----------
        public static string ReqGive(int bot) => $"{{\"t\":\"req_give\",\"bot\":{bot}}}";
        public static string TodoDone(int idx) => $"{{\"t\":\"todo_done\",\"idx\":{idx}}}";
        public static string TodoSet(string[] todos)
        {
            var ts = new List<string>();
            foreach (var s in todos) if (!string.IsNullOrWhiteSpace(s)) ts.Add(S(s));
            return $"{{\"t\":\"todo_set\",\"todos\":[{string.Join(",", ts)}]}}";
        }
        // ---------- collection & play ----------
        public static string AlbumOpen() => "{\"t\":\"album_open\"}";
        public static string PetPat(int owner) => $"{{\"t\":\"pet_pat\",\"owner\":{owner}}}";

        public static string PetName(string name) => $"{{\"t\":\"pet_name\",\"name\":{S(name)}}}";
        public static string PetStyle(int coat, string acc) => $"{{\"t\":\"pet_style\",\"coat\":{coat},\"acc\":{S(acc)}}}";
        public static string ChooseBody(int body) => $"{{\"t\":\"choose_body\",\"body\":{body}}}";
        public static string FocusStop() => "{\"t\":\"focus_stop\"}";
        public static string Inspire(int building) => $"{{\"t\":\"inspire\",\"building\":{building}}}";
        /// <summary>
        /// An empty second profession sends JSON null; main is always quoted.
        /// </summary>
        public static string ChooseProfs(string main, string second) =>
            $"{{\"t\":\"choose_profs\",\"main\":{S(main)},\"second\":{(string.IsNullOrEmpty(second) ? "null" : S(second))}}}";
        public static string Feed(string item) => $"{{\"t\":\"feed\",\"item\":{S(item)}}}";
        public static string Cheer() => "{\"t\":\"cheer\"}";
        /// <summary>
        /// Item defaults to "fertilizer", so Fertilize(3) sends that id. Passing another item
        /// overrides it.
        /// </summary>
        public static string Fertilize(int building, string item = "fertilizer") =>
            $"{{\"t\":\"fertilize\",\"building\":{building},\"item\":{S(item)}}}";
        /// <summary>
        /// Same pattern as Fertilize, with "potion" as the default item.
        /// </summary>
        public static string UsePotion(int site, string item = "potion") =>
            $"{{\"t\":\"use_potion\",\"site\":{site},\"item\":{S(item)}}}";
        public static string UsePlenty() => "{\"t\":\"use_plenty\"}";
        public static string Masters() => "{\"t\":\"masters\"}";
        public static string BuyMaster(int bot, string item, long n) =>
            $"{{\"t\":\"buy_master\",\"bot\":{bot},\"item\":{S(item)},\"n\":{n}}}";
        public static string SquareEnter() => "{\"t\":\"square_enter\"}";
        public static string SquareLeave() => "{\"t\":\"square_leave\"}";
        public static string SquareChat(string text) => $"{{\"t\":\"square_chat\",\"text\":{S(text)}}}";

        // ---------- friends ----------
        public static string FriendAsk(int to) => $"{{\"t\":\"friend_ask\",\"to\":{to}}}";
        public static string FriendAccept(int from) => $"{{\"t\":\"friend_accept\",\"from\":{from}}}";
        public static string FriendDecline(int from) => $"{{\"t\":\"friend_decline\",\"from\":{from}}}";

        // ---------- the Central Exchange ----------
        public static string PlaceOrder(string side, string item, long n, long price) =>
            $"{{\"t\":\"place_order\",\"side\":{S(side)},\"item\":{S(item)},\"n\":{n},\"price\":{price}}}";
        public static string CancelOrder(int order) => $"{{\"t\":\"cancel_order\",\"order\":{order}}}";
        public static string BoardOpen() => "{\"t\":\"board_open\"}";
        public static string DealsOpen() => "{\"t\":\"deals_open\"}";
        /// <summary>
        /// n is a long count taken from the order.
        /// </summary>
        public static string OrderTake(int order, long n) => $"{{\"t\":\"order_take\",\"order\":{order},\"n\":{n}}}";
        public static string BoardPost(string item, long n, long reward) =>
            $"{{\"t\":\"board_post\",\"item\":{S(item)},\"n\":{n},\"reward\":{reward}}}";
        public static string BoardFill(int post) => $"{{\"t\":\"board_fill\",\"post\":{post}}}";
        public static string BoardCancel(int post) => $"{{\"t\":\"board_cancel\",\"post\":{post}}}";

        // ---------- home: look & ideas ----------
        public static string HouseOpen(int plot) => $"{{\"t\":\"house_open\",\"plot\":{plot}}}";
        public static string HouseClose() => "{\"t\":\"house_close\"}";
        public static string HouseLike(int plot) => $"{{\"t\":\"house_like\",\"plot\":{plot}}}";
        /// <summary>
        /// DecorPlace and DecorTake send the same room, wall and cell keys; DecorPlace adds the
        /// decor id. wall is written as a JSON boolean.
        /// </summary>
        public static string DecorPlace(int room, bool wall, int cell, string decor) =>
            $"{{\"t\":\"decor_place\",\"room\":{room},\"wall\":{(wall ? "true" : "false")},\"cell\":{cell},\"decor\":{S(decor)}}}";
        public static string DecorTake(int room, bool wall, int cell) =>
            $"{{\"t\":\"decor_take\",\"room\":{room},\"wall\":{(wall ? "true" : "false")},\"cell\":{cell}}}";

        // ---------- street: projects & invites ----------
        public static string StreetCreate(string name) => $"{{\"t\":\"street_create\",\"name\":{S(name)}}}";
        public static string StreetInvite(int to) => $"{{\"t\":\"street_invite\",\"to\":{to}}}";
        public static string StreetJoin(int street) => $"{{\"t\":\"street_join\",\"street\":{street}}}";
        public static string StreetLeave() => "{\"t\":\"street_leave\"}";
        public static string StreetRename(string name) => $"{{\"t\":\"street_rename\",\"name\":{S(name)}}}";
        /// <summary>
        /// The canvas is embedded as JsonUtility output, with keys w, h, palette and pixels,
        /// followed by the quoted title.
        /// </summary>
        public static string PaintArt(CanvasData canvas, string title) =>
            $"{{\"t\":\"paint_art\",\"canvas\":{JsonUtility.ToJson(canvas)},\"title\":{S(title)}}}";
        public static string StreetEmblem(CanvasData emblem) =>
            $"{{\"t\":\"street_emblem\",\"emblem\":{JsonUtility.ToJson(emblem)}}}";
        // ---------- season ----------
        public static string SeasonOpen() => "{\"t\":\"season_open\"}";
        /// <summary>
        /// premium selects which track of the level is claimed.
        /// </summary>
        public static string PassClaim(int level, bool premium) =>
            $"{{\"t\":\"pass_claim\",\"level\":{level},\"premium\":{(premium ? "true" : "false")}}}";
        public static string StarBuy(string what) => $"{{\"t\":\"star_buy\",\"what\":{S(what)}}}";
        /// <summary>
        /// Takes an integer pack number, the same kind of value as the idx that leads each
        /// SeasonView.packs entry.
        /// </summary>
        public static string BuyStars(int pack) => $"{{\"t\":\"buy_stars\",\"pack\":{pack}}}";
        // what you may sell is asked, not decreed: the server refuses the
        // unwanted and the hoarded with a reason each, and the answer is a screen
        public static string FairSell(string item, long n) =>
            $"{{\"t\":\"fair_sell\",\"item\":{S(item)},\"n\":{n}}}";
        /// <summary>
        /// Reuses the raid_open type with a seasonal flag instead of kind and diff.
        /// </summary>
        public static string RaidOpenSeasonal() => "{\"t\":\"raid_open\",\"seasonal\":true}";
        public static string StreetDonate(string item, long n) =>
            $"{{\"t\":\"street_donate\",\"item\":{S(item)},\"n\":{n}}}";
        public static string ExpandPlot() => "{\"t\":\"expand_plot\"}";

        public static string MuseumDonate(string item) => $"{{\"t\":\"museum_donate\",\"item\":{S(item)}}}";
        public static string AddFriend(string code) => $"{{\"t\":\"add_friend\",\"code\":{S(code)}}}";
        public static string NearMove(int id) => $"{{\"t\":\"near_move\",\"id\":{id}}}";
        /// <summary>
        /// on is written as a literal boolean.
        /// </summary>
        public static string Mute(int id, bool on) => $"{{\"t\":\"mute\",\"id\":{id},\"on\":{(on ? "true" : "false")}}}";
        public static string MailSend(int to, string text) =>
            $"{{\"t\":\"mail_send\",\"to\":{to},\"text\":{S(text)}}}";
        public static string YardPlace(string kind, int spot) => $"{{\"t\":\"yard_place\",\"kind\":{S(kind)},\"spot\":{spot}}}";
        public static string YardTake(int spot) => $"{{\"t\":\"yard_take\",\"spot\":{spot}}}";
        public static string EventTake(int id) => $"{{\"t\":\"event_take\",\"id\":{id}}}";
        public static string Shoo(int id) => $"{{\"t\":\"shoo\",\"id\":{id}}}";
        public static string MailClear() => "{\"t\":\"mail_clear\"}";
        /// <summary>
        /// dir is an int passed through unchanged.
        /// </summary>
        public static string StreetMove(int id, int dir) => $"{{\"t\":\"street_move\",\"id\":{id},\"dir\":{dir}}}";
        public static string Unfriend(int id) => $"{{\"t\":\"unfriend\",\"id\":{id}}}";
        public static string NearSet(bool on) => $"{{\"t\":\"near_set\",\"on\":{(on ? "true" : "false")}}}";
        /// <summary>
        /// tz is an int sent as given; no unit or range is checked here.
        /// </summary>
        public static string SetTz(int tz) => $"{{\"t\":\"set_tz\",\"tz\":{tz}}}";
        public static string ForestEnter() => @"{""t"":""forest_enter""}";
        public static string ForestLeave() => @"{""t"":""forest_leave""}";
        public static string ForestSpot(string spot) => $"{{\"t\":\"forest_spot\",\"spot\":{S(spot)}}}";
        /// <summary>
        /// Sends the same forest_spot type as ForestSpot, with spot fixed to "walk" plus an x
        /// rounded to one decimal. For example, 4.27 gives "x":4.3.
        /// </summary>
        public static string ForestStand(float x) => "{\"t\":\"forest_spot\",\"spot\":\"walk\",\"x\":" + x.ToString("0.0", CultureInfo.InvariantCulture) + "}";
        public static string ForestGrill() => "{\"t\":\"forest_grill\"}";
        public static string ForestServe() => "{\"t\":\"forest_serve\"}";
        public static string ForestJump() => "{\"t\":\"forest_jump\"}";
    }
}
