using System;

namespace GarriTec.Net
{
    /// <summary>One message from the server; which fields are set
    /// depends on t.</summary>
    [Serializable]
    public class ServerMsg
    {
        // the pet
        public PetView pet;
        /// <summary>
        /// The fields are public and unpropertied because JsonUtility serialises only public fields
        /// on a Serializable class; a missing key leaves its field at the default value.
        /// </summary>
        public float window;

        // the album
        public AlbumEntry[] entries;
        public string album_title;
        public string day_title;
        public string day_text;

        // bugs and requests
        public BugView[] bugs;
        public ReqView[] reqs;

        // achievements and todos
        public AchView[] ach;
        public TodoView[] todos;
        public int streak;

        /// <summary>
        /// The message type; it decides which of the other fields are filled.
        /// </summary>
        public string t;

        // welcome
        public int you;
        /// <summary>
        /// JsonUtility matches by field name, so these names must equal the server's JSON keys
        /// exactly.
        /// </summary>
        public string token, name, code;
        public bool fresh;

        // plots
        public PlotInfo[] left, right;
        public int plot;
        public bool home;      // at your own house
        public string owner;   // whose land this is

        // the door signs
        public string door_left, door_right;

        public string hero_at;

        public HouseView house;

        // look
        public bool follow;
        public HeroView[] heroes;

        // on the land
        public BuildingView[] buildings;
        public int slots;
        public ItemStack[] expand;
        public ChestView[] chests;
        public LotView[] shop;

        public MasterLot[] master;
        public MasterShop[] masters;
        public SignView sign;
        /// <summary>
        /// The @ lets the field be named after the C# keyword, so it still maps to the JSON key
        /// "event".
        /// </summary>
        public EventView @event;
        public YardView[] yard;

        // trouble at the bins
        public RaccoonView[] raccoons;

        // where My House is pointing, if it is not this land
        public int house_of;
        public string house_owner;
        public string home_kind;

        // the inside of a house
        public RoomView[] rooms;
        public int cozy;
        public int cozy_bonus;
        public bool can_edit;

        // Like
        public bool liked;

        // the Street
        public bool has_street;
        public StreetView street;
        public StreetInviteView[] street_invites;

        public SeasonView season;

        // While you were away
        public long away_secs; // how long

        // near
        public bool near_on;
        public MutedView[] muted;
        public MailView[] mails;

        // the current goal and its steps
        public string[] lines;
        public int goal_step, goal_total;
        public string goal, goal_hint;
        public string goal_tab; // which tab it points at, so tapping it goes there
        public string[] goal_open;
        public string[] owned;

        // the easel and what has hung on it
        public CanvasView easel;
        public string easel_title;

        // the house interior
        public RThing[] things;
        public RSlime[] slimes;
        public int floor, floors;
        public float pause;
        public RFx[] fx;

        public KitchenView kitchen;

        // the week's gifts
        public int week_day;
        public bool week_ready;
        public string[] week_gifts;   // one gift per day
        public long week_next_in;     // seconds until the next day

        // the chore list
        public int task_day;          // which day of the week you are on
        public int path_step;         // how many of this week's steps are done
        public int path_total;        // in all
        public string task_goal;      // what this week is for, in a line
        public string task_hint;      // what to do next today
        public string task_tab;       // which tab that is, so tapping it goes there

        // the raid's season this week
        public string raid_season;

        // your pockets
        public ItemStack[] items;
        public long cap;
        public DefView[] defs;

        public RecipeView[] recipes;

        public ItemName[] item_names;
        public PriceView[] prices;

        // the palette the game draws from, and what it swaps between
        public string[] colors;
        public string[] styles;
        public PaletteView[] palettes;

        // your own look
        public LookData look;
        public int[] unlocked;

        // moderation
        public int reports;
        public bool hidden;

        public bool active;
        public bool on_break;
        public float secs_left;
        public int today, max;
        public string main, second;
        public ProfView[] profs;
        public long change_in;

        // which copy of a place this is, the group in it, and where they are
        public int instance;
        public int from;
        public SquareMember[] members;
        public SkewerView[] skewers;
        public string item;

        // trades and challenges
        public DealView[] orders;
        public int id;
        public string from_name, to_name;
        public ItemStack[] give, want;
        public bool accepted, mine;
        public string text;

        // the kitchen
        public bool srv;

        // co-op
        public int raid, host_id;
        public string host_name;
        public string[] names;
        public bool open, matched;
        public QueueView[] q;
        public PerkView[] offers;
        public string[] taken;

        // raid
        public int w, h;
        /// <summary>
        /// The board's tiles carried as one string.
        /// </summary>
        public string tiles;
        public RaidPlayerView[] rp;
        public RCell[] bombs, flames, danger;
        public BossView boss;
        public float time;
        public bool win;
        public string mode, info;
        public RCell[] mobs;
        public int bag_cap;

        // friends
        public FriendView[] list;

        /// <summary>
        /// These short field names must match the server's keys; they are taken as they stand.
        /// </summary>
        public float bx, bh, bvx, bvy, bage;
        public int bby, brally;
        public bool bheld;
    }

    /// <summary>One friend and how they are doing.</summary>
    [Serializable]
    public class FriendView
    {
        public int id;
        public string name;
        public int level, points, next;
        public bool online, bot, in_raid;
        public int rally;
    }

    /// <summary>One Hero in a raid.</summary>
    [Serializable]
    public class RaidPlayerView
    {
        public int id;
        public string name, body, hair;
        public float x, y, dir;
        public bool alive;
        public int bag, charges;
    }

    /// <summary>One cell on the board.</summary>
    [Serializable]
    public class RCell
    {
        public int x, y;
        /// <summary>
        /// Set for bombs; other cell lists leave it at zero.
        /// </summary>
        public float fuse;
    }

    /// <summary>One co-op queue: its kind, difficulty and how many wait in it.</summary>
    [Serializable]
    public class QueueView
    {
        public string qkind, qdiff;
        public int qn;
    }

    /// <summary>A raid prize to pick between.</summary>
    [Serializable]
    public class PerkView
    {
        public string perk, pname, pabout, prof;
    }

    /// <summary>One slime in the house interior.</summary>
    [Serializable]
    public class RSlime
    {
        public int id;
        public float x, y;
    }

    /// <summary>Something on the interior's floor you can take.</summary>
    [Serializable]
    public class RThing
    {
        public int id;
        public string k;
        public int x, y;
        public bool falling;
        public float burn;
    }

    [Serializable]
    public class RFx
    {
        public string k;
        public int x, y;
    }

    /// <summary>The kitchen: its orders, work spots and what each
    /// player holds.</summary>
    [Serializable]
    public class KitchenView
    {
        public KOrder[] orders;
        public KSpot[] boards, pots, counters;
        public KHand[] hands;
        /// <summary>
        /// Counts for the current shift.
        /// </summary>
        public int served, quota, missed, misses_max, menu;
    }

    [Serializable]
    public class KOrder
    {
        public int oid, dish;
        /// <summary>
        /// Time remaining and the starting time for this order.
        /// </summary>
        public float left, total;
    }
    [Serializable]
    public class KSpot
    {
        public int x, y;
        public string what, state;
        public float prog;
    }
    [Serializable]
    public class KHand
    {
        public int id;
        public string what;
    }

    /// <summary>The raid's boss.</summary>
    [Serializable]
    public class BossView
    {
        public int x, y, hp, max;
        public bool warn;
    }

    /// <summary>A muted player.</summary>
    [Serializable]
    public class MutedView
    {
        public int mid;
        public string mname;
    }

    /// <summary>An animal in the yard.</summary>
    [Serializable]
    public class YardView
    {
        public string ykind;
        public int yspot;
        public float yx;
    }

    /// <summary>A raccoon at the bins.</summary>
    [Serializable]
    public class RaccoonView
    {
        public int rid;
        public float rx, rto, rspeed;
        public int rhp;
        public bool rcarry, rscared;
    }

    /// <summary>Something happening on the land.</summary>
    [Serializable]
    public class EventView
    {
        public int eid;
        public string ekind, etext;
        public float ex;
    }

    /// <summary>A mail from another player.</summary>
    [Serializable]
    public class MailView
    {
        public int mfrom;
        public string mname, mtext;
        /// <summary>
        /// A long, so it can hold large time values without overflow.
        /// </summary>
        public long mat;
    }
}
