/*
 * Draws the season screens and the world decorations with Unity's immediate-mode GUI. The screens
 * are pass reward cells, the cosmetics shop with star packs, cosmetic icons, and the fair with its
 * sell buttons and street ranking. The decorations are hats on heroes, seasonal ground effects,
 * raid floor colours and social props between nearby heroes. Animation comes from Time.time, and
 * positions come from Hash01 per index, so nothing depends on random state between frames. Buttons
 * act by calling Send with a Cmd. HandleSquareMsg folds square, friend-ask and deals messages into
 * fields the UI reads. Around each conditional button, GUI.enabled is lowered and then set back to
 * _guiBase.
 */
using System;
using System.Linq;
using GarriTec.Net;
using UnityEngine;

namespace GarriTec
{
public partial class StripClient : MonoBehaviour
{
    /// <summary>
    /// Draws one reward as a label and then either a received mark or a button that calls claim.
    /// The button can only be pressed while open is true, and it is disabled when the base GUI
    /// state is off.
    /// </summary>
    private void RewardCell(string text, bool open, bool claimed, bool available, Action claim, bool premium = false)
    {
        // S hands back one cached style per key, and free and premium cells each share one. That
        // is why the premium text colour is set again on every call instead of inside the factory.
        GUIStyle held = S("pass-" + (premium ? "prem" : "free"), () => new GUIStyle(premium ? _text : _text2)
        { wordWrap = true, alignment = TextAnchor.MiddleCenter, fontSize = U(11) });
        if (premium) held.normal.textColor = available ? Pal.GoldNum : Pal.Muted;
        GUILayout.Label(text, held, GUILayout.Height(U(30f)));
        if (claimed)
        {
            GUILayout.Label(L("✓ получено"), S("pass-got", () => new GUIStyle(_hint)
            { alignment = TextAnchor.MiddleCenter }));
            return;
        }
        // Restoring _guiBase after the button keeps the disable from leaking into the controls
        // drawn after this cell.
        GUI.enabled = _guiBase && open;
        // Label priority: an open cell offers claiming; a closed premium cell that is not
        // available reads as paid; anything else reads as closed.
        if (GUILayout.Button(open ? L("Забрать") : premium && !available ? L("платная") : L("закрыто"), open ? (premium ? _btnPrimary : _btnGreen) : _btn)) claim();
        GUI.enabled = _guiBase;
    }

    /// <summary>Front view of a hat: the hand-drawn one if the art has it, otherwise the left half
    /// mirrored onto the right; computed once per art.</summary>
    private static string[] FrontHat(string[] rows)
    {
        string[] f;
        // The cache is keyed by the rows array. The loop below matches other hats by reference
        // (==), not by content.
        if (FrontHats.TryGetValue(rows, out f)) return f;
        // Reuse the hand-drawn front when another hat shares the same art.
        foreach (var e in Hats)
            if (e.Value.rows == rows && FrontHatArt.TryGetValue(e.Key, out f))
                return FrontHats[rows] = f;
        // With no hand-drawn front, each row copies its left half over its right. For "abcde", j
        // runs 0..1 and gives "abcba"; on odd widths the middle column stays.
        f = new string[rows.Length];
        for (int i = 0; i < rows.Length; i++)
        {
            var ch = rows[i].ToCharArray();
            int n = ch.Length;
            for (int j = 0; j < n / 2; j++) ch[n - 1 - j] = ch[j];
            f[i] = new string(ch);
        }
        return FrontHats[rows] = f;
    }

    /// <summary>
    /// Splits the body into a 68%-wide scrolling grid of cosmetics and a card of star packs.
    /// </summary>
    private void DrawShopTab(SeasonView s)
    {
        GUILayout.BeginHorizontal(GUILayout.ExpandHeight(true));

        GUILayout.BeginVertical(GUILayout.Width(_bodyW * 0.68f));
        Heading(L("Косметика · только вид, никакой силы"));
        _shopScroll = GUILayout.BeginScrollView(_shopScroll, false, false, GUIStyle.none, GUI.skin.verticalScrollbar, GUIStyle.none);
        const int Cols = 3;
        // A null shop list is drawn as an empty grid.
        var items = s.shop ?? Array.Empty<ShopItemView>();
        // Steps through the items three at a time. With 7 items, rows start at 0, 3 and 6, and the
        // last row holds one card.
        for (int row = 0; row < items.Length; row += Cols)
        {
            GUILayout.BeginHorizontal();
            for (int c = row; c < row + Cols && c < items.Length; c++)
            {
                ShopItemView it = items[c];
                // Each card takes a third of the grid width, less U(14) for spacing between cards.
                GUILayout.BeginVertical(_card, GUILayout.Width(_bodyW * 0.68f / Cols - U(14)));
                GUILayout.BeginHorizontal();
                var swatch = GUILayoutUtility.GetRect(U(30f), U(26), GUILayout.Width(U(30f)), GUILayout.Height(U(26)));
                DrawCosmeticIcon(it.id, swatch);
                GUILayout.Label("<b>" + it.name + "</b>", _text);
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                // Ownership is checked first. An unowned item with price 0 can only be had through
                // the pass, so it shows no buy button.
                if (it.owned) GUILayout.Label(L("<color=#{0}>✓ есть</color>", Rgb(Pal.Green)), _text2);
                else if (it.price == 0) GUILayout.Label(L("в сезонном пропуске"), _muted);
                else
                {
                    GUILayout.Label($"<color=#{Rgb(Pal.GoldNum)}>{it.price} ★</color>", _mono, GUILayout.ExpandWidth(false));
                    GUILayout.FlexibleSpace();
                    // Buying is enabled only when the held star count covers the price. The button
                    // style then follows the resulting enabled state.
                    GUI.enabled = _guiBase && Have("star") >= it.price;
                    // Confirm is keyed per item id, so each card keeps its own confirmation.
                    if (Confirm("buy-" + it.id, L("Купить"), GUI.enabled ? _btnPrimary : _btn, GUILayout.ExpandWidth(false))) Send(Cmd.StarBuy(it.id));
                    GUI.enabled = _guiBase;
                }
                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }
        GUILayout.EndScrollView();
        GUILayout.EndVertical();

        GUILayout.Space(U(8));
        GUILayout.BeginVertical(_card, GUILayout.ExpandHeight(true));
        Heading(L("Звёзды"));
        GUILayout.Label(L("Звёзды дают сезонный пропуск и ярмарка. Их нельзя передать или продать"), S("muted-wrap", () => new GUIStyle(_muted) { wordWrap = true }));
        var packs = s.packs ?? Array.Empty<string>();
        for (int i = 0; i < packs.Length; i++)
        {
            // Only field 0 is parsed and sent. Stars, bonus and price are shown exactly as the
            // server wrote them.
            var p = packs[i].Split(',');   // idx,stars,bonus,price
            if (Confirm("pack-" + i, L("{0} ★ + {1} бонус · цена {2}", p[1], p[2], p[3]), _btn)) Send(Cmd.BuyStars(int.Parse(p[0])));
        }
        // dev_store picks between the free-stars stub notice and the not-yet-available notice.
        GUILayout.Label(s.dev_store ? L("Заглушка оплаты: звёзды начисляются без денег (--dev-store)") : L("Покупка появится вместе с выходом в Steam"),
            S("hint-wrap", () => new GUIStyle(_hint) { wordWrap = true }));
        GUILayout.EndVertical();

        GUILayout.EndHorizontal();
    }

    private void DrawCosmeticIcon(string id, Rect r)
    {
        // Textures are drawn only in the Repaint event; layout and input passes return early.
        if (Event.current.type != EventType.Repaint) return;
        Plate(r, Pal.Input, U(4));
        // cosmetics render as what they are on a hero: hats, pets, themes
        if (id.StartsWith("hat:") && Hats.TryGetValue(id, out var hp))
        {
            // Scale is floored to a whole number so hat pixels stay square. A 10x8 hat in a 30x26
            // box gets min(2.6, 2.75) = 2.6, which floors to 2.
            Texture2D ht = PixelArt.Get(hp.rows, hp.pal); float k = Mathf.Floor(Mathf.Min((r.width - 4) / ht.width, (r.height - 4) / ht.height));
            GUI.DrawTexture(new Rect(r.center.x - ht.width * k / 2, r.center.y - ht.height * k / 2, ht.width * k, ht.height * k), ht);
        }
        else if (id.StartsWith("pet:") || id.StartsWith("coat:"))
        {
            // The two coat ids select pet variants 3 and 4; pets and other coats use variant 0. A
            // pet id is passed on as the override, while coats pass null.
            int m = id == "coat:gold" ? 3 : id == "coat:snow" ? 4 : 0;
            var pal = PetSprite("cat", m, false, 0, PetPose.Sit).Item2;
            Texture2D pt = PetArt.Get("cat", m, pal, PetArt.Pose.Sit, 0, false, id.StartsWith("pet:") ? id : null);
            // Unlike hats, pets are scaled at least 1x even when the sprite is larger than the
            // box.
            float k = Mathf.Max(1, Mathf.Floor(Mathf.Min((r.width - 2) / pt.width, (r.height - 2) / pt.height)));
            GUI.DrawTexture(new Rect(r.center.x - pt.width * k / 2, r.center.y - pt.height * k / 2, pt.width * k, pt.height * k), pt);
        }
        else if (id.StartsWith("theme:") && PixelArt.Ground.TryGetValue(id.Substring(6), out var g))
        {
            // Substring(6) strips "theme:". The lower half of the box gets the theme's ground
            // colour g[1], and its tree is drawn at double size from the top.
            Plate(new Rect(r.x + 3, r.center.y, r.width - 6, r.height / 2 - 3), PixelArt.Hex(g[1]), 2f);
            Texture2D tr = PixelArt.Get(PixelArt.Tree, PixelArt.TreePalFor(id.Substring(6)));
            GUI.DrawTexture(new Rect(r.center.x - tr.width, r.y + 2f, tr.width * 2, tr.height * 2), tr);
        }
    }

    private void DrawFairTab(SeasonView s)
    {
        FairView f = s.fair;
        // With no fair data the whole tab is left blank.
        if (f == null) return;
        GUILayout.BeginHorizontal(GUILayout.ExpandHeight(true));

        GUILayout.BeginVertical(_card, GUILayout.Width(_bodyW * 0.56f), GUILayout.ExpandHeight(true));
        // Splits the remaining seconds into hours and minutes. For example, 5430 s gives 1 h 30
        // min.
        long hrs = f.secs / 3600, min = f.secs % 3600 / 60;
        Heading((f.active ? L("Ярмарка идёт · до конца {0} ч {1} мин", hrs, min) : L("Ярмарка по выходным · через {0} ч {1} мин", hrs, min)) + L(" · выручка {0}/{1}", f.sold_today, f.cap));
        foreach (FairDemandView d in f.demand ?? Array.Empty<FairDemandView>())
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(ItemName(d.item), _text, GUILayout.Width(U(150)));
            GUILayout.Label(L("<color=#{0}>{1} ◎</color> <color=#{2}>за штуку · есть {3}</color>", Rgb(Pal.GoldNum), d.price, Rgb(Pal.Muted), Have(d.item)), _text2, GUILayout.ExpandWidth(false));
            GUILayout.FlexibleSpace();
            // The units still allowed are the revenue left under the cap, divided by the unit
            // price with integer division. With cap 1000, sold 640 and price 45, that is 360/45 =
            // 8. Price 0 yields 0 units.
            long unitsCap = d.price > 0 ? (f.cap - f.sold_today) / d.price : 0, held = Have(d.item);
            // Sells as many as both the cap and the holding allow. Holding 5 against 8 allowed
            // sells 5.
            long n = Math.Min(unitsCap, held);
            // Selling is enabled only while the fair is active and at least one unit can go.
            GUI.enabled = _guiBase && f.active && n > 0;
            if (GUILayout.Button(n > 0 ? L("Продать {0}", n) : L("Продать"), GUI.enabled ? _btnPrimary : _btn, GUILayout.ExpandWidth(false)))
                Send(Cmd.FairSell(d.item, n));
            GUI.enabled = _guiBase;
            GUILayout.EndHorizontal();
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndVertical();

        GUILayout.Space(U(8));
        GUILayout.BeginVertical(_card, GUILayout.ExpandHeight(true));
        Heading(L("Улицы · призы продавцам: 10 ★ + кубок, 5 ★, 3 ★"));
        FairRankView[] rows = f.ranking ?? Array.Empty<FairRankView>();
        if (rows.Length == 0) GUILayout.Label(L("Пока никто не торговал"), _muted);
        for (int i = 0; i < rows.Length; i++)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label($"{i + 1}.", _mono, GUILayout.Width(U(24)));
            // The player's own street is shown bold in gold.
            GUILayout.Label(rows[i].mine ? L("<b><color=#{0}>ул. {1}</color></b>", Rgb(Pal.GoldNum), rows[i].name) : L("ул. {0}", rows[i].name), _text);
            GUILayout.FlexibleSpace();
            GUILayout.Label(rows[i].points.ToString(), _mono, GUILayout.ExpandWidth(false));
            GUILayout.EndHorizontal();
        }
        // Shown only when the player has no street.
        if (!f.in_street) GUILayout.Label(L("Продавать можно и без улицы, но очки идут только улицам — вкладка «Улица»"), S("muted-wrap", () => new GUIStyle(_muted) { wordWrap = true }));
        GUILayout.FlexibleSpace();
        GUILayout.BeginHorizontal();
        GUILayout.Label(L("Сезонный рейд «{0}»: {1} и кубок сезона", s.raid, ItemName(s.resource)), _hint, GUILayout.ExpandWidth(false));
        GUILayout.FlexibleSpace();
        if (GUILayout.Button(L("В рейд"), _btnDanger, GUILayout.ExpandWidth(false)))
        {
            WantRaid(); Send(Cmd.RaidOpenSeasonal()); SetMenu(false);
        }
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();

        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// A hat's bottom row is counted from the hero's hair line.
    /// </summary>
    private static int HatBottomRow(int bottom) { return HeroArt.HairLine + bottom; }
    private static float HatRisePx(string hat, float fp)
    {
        if (string.IsNullOrEmpty(hat) || !Hats.TryGetValue(hat, out var h)) return 0f;
        // Height of the hat above its bottom row, in screen pixels, never negative. A 12-row hat
        // whose bottom row lands at 9 rises 3*fp.
        return Mathf.Max(0f, h.rows.Length * fp - HatBottomRow(h.bottom) * fp);
    }

    private void DrawHat(string hat, Rect hero, float fp, bool flip, int bob = 0, bool front = false)
    {
        // Does nothing for no hat, an unknown hat, or non-Repaint events.
        if (string.IsNullOrEmpty(hat) || Event.current.type != EventType.Repaint || !Hats.TryGetValue(hat, out var h)) return;
        Texture2D t = PixelArt.Get(front ? FrontHat(h.rows) : h.rows, h.pal);
        // The front view is never flipped.
        if (front) flip = false;
        // Flipped and front hats are centred on column 10.5, others on HeadCenter. The bottom edge
        // sits at the hat's bottom row shifted by bob.
        float cx = hero.x + (flip || front ? 10.5f : HeroArt.HeadCenter) * fp, by = hero.y + (HatBottomRow(h.bottom) + bob) * fp;
        // Centres the texture on cx with its bottom at by. The position is rounded to whole pixels
        // so scaled art doesn't blur.
        var r = new Rect(Mathf.Round(cx - t.width * fp / 2), Mathf.Round(by - t.height * fp), t.width * fp, t.height * fp);
        if (!flip) GUI.DrawTexture(r, t);
        else GUI.DrawTextureWithTexCoords(r, t, new Rect(1, 0, -1, 1)); // matches hero texcoords flip
    }

    private void DrawSeasonGround(float W, float gy, int px)
    {
        string season = _season?.id;
        // No ground effect without a season, or while Away.
        if (string.IsNullOrEmpty(season) || Away) return;
        if (season == "autumn")
        {
            for (int i = 0; i < 90; i++)
            {
                // Leaves are placed by Hash01, so they stay put between frames. Heights range from
                // 0.2 px above gy to 1.0 px below it, and i%3 cycles the three colours.
                float lx = Hash01(i) * W, ly = gy - 0.2f * px + Hash01(i + 500) * 1.2f * px;
                Fill(new Rect(lx, ly, px, 0.6f * px), i % 3 == 0 ? "#c8661e" : (i % 3 == 1 ? "#e8a030" : "#a8401e"));
            }
        }
        else if (season == "winter")
        {
            // A snow band is laid along the ground line before the flakes.
            Fill(new Rect(0, gy - 0.5f * px, W, 0.8f * px), "#eef3f8");
            for (int i = 0; i < 40; i++)
            {
                // Each flake gets its own fall speed, 0.15 to 0.25 per second, and its own start
                // offset.
                float phase = Time.time * (0.15f + Hash01(i) * 0.10f) + Hash01(i + 77);
                // Flakes sway ±6 px around a hashed column, wrapped by W.
                float fx = (Hash01(i + 300) * W + Mathf.Sin(phase * 6f) * 6f * px) % W;
                // The fractional phase moves each flake from 0.8 screen heights above gy down to
                // gy, then wraps back to the top.
                float fy = gy - _height * 0.8f + (phase % 1f) * _height * 0.8f;
                Fill(new Rect(fx, fy, 0.6f * px, 0.6f * px), "#ffffffcc");
            }
        }
        else if (season == "spring")
        {
            for (int i = 0; i < 50; i++)
            {
                // Each of the 50 flowers is a green stem with a bloom above it; even ones are
                // yellow and odd ones pink.
                float sx = Hash01(i) * W;
                Fill(new Rect(sx, gy - 1.2f * px, 0.4f * px, px), "#3f9a4a");
                Fill(new Rect(sx - 0.3f * px, gy - 1.8f * px, px, 0.7f * px), i % 2 == 0 ? "#f2d04b" : "#f0a8c8");
            }
        }
    }

    /// <summary>Stable 0..1 pseudo-random value per index, so decorations never shimmer between frames.</summary>
    private static float Hash01(int i)
    {
        // The uint multiplies wrap modulo 2^32. The final mask keeps 16 bits, so the result lies
        // in [0, 1). Hash01(0) is 0, so decoration 0 sits at x = 0.
        uint x = (uint)i * 2654435761u;
        x = (x ^ (x >> 15)) * 2246822519u;
        x = (x ^ (x >> 13)) & 0xFFFF;
        return x / 65536f;
    }

    /// <summary>Checkerboard raid floor colour for the raid's season.</summary>
    private string RaidFloor(int x, int y)
    {
        // Squares alternate by the parity of x+y. A null raid state or unknown season falls to the
        // default colours.
        bool dark = ((x + y) & 1) == 0;
        switch (_raidState?.raid_season)
        {
            case "winter": return dark ? "#dfe8ef" : "#cfdae3";
            case "autumn": return dark ? "#b0763a" : "#a56b32";
            case "spring": return dark ? "#7cc86a" : "#6cb85a";
            case "summer": return dark ? "#c8b04a" : "#b8a03a";
            default: return dark ? "#57944a" : "#4f8a3f";
        }
    }

    /// <summary>
    /// eid 0 counts as no event, so only a live event of kind "star" returns true.
    /// </summary>
    private bool StarUp => _view?.@event != null && _view.@event.eid != 0 && _view.@event.ekind == "star";

    /// <summary>Where a hero is drawn on screen, in plot units 0..100.</summary>
    private float ShownUnits(HeroView h)
        => _shownX.TryGetValue(h.id, out var sx) ? sx : h.x;

    /// <summary>The other hero on screen within an arm's length — the social figures' shared ground.</summary>
    private HeroView Partner(HeroView h, Func<HeroView, bool> ok)
    {
        // Distances use shown positions, not server x. The first qualifying hero in list order
        // wins, within 20 of the 100 plot units.
        float mine = ShownUnits(h);
        foreach (HeroView o in _view?.heroes ?? Array.Empty<HeroView>())
            if (o.id != h.id && ok(o) && Mathf.Abs(ShownUnits(o) - mine) < 20f) return o;
        return null;
    }

    /// <summary>
    /// A resting hero counts as seated unless busy with a gesture other than sitting.
    /// </summary>
    private static bool Sitting(HeroView h) => h.anim == "rest" && (!IsGesture(h.act) || h.act == "sit");

    /// <summary>Remembers each hero's last anim; a hero who stops fishing with a bubble shows the catch
    /// for three seconds.</summary>
    private void SocialBefore(HeroView h)
    {
        // _prevAnim is read before it is overwritten, so the comparison is against this hero's
        // previous call. Only the fish-to-other change with a bubble starts the 3 s timer.
        if (_prevAnim.TryGetValue(h.id, out var was) && was == "fish" && h.anim != "fish" && !string.IsNullOrEmpty(h.bubble))
            _fishShow[h.id] = Time.time + 3f;
        _prevAnim[h.id] = h.anim;
    }

    /// <summary>During a star event an idle or sitting hero points up.</summary>
    private bool PointsUp(HeroView h) => StarUp && (h.anim == "idle" || Sitting(h));

    /// <summary>Social props around a hero: the fresh catch, a bolt between two at the same task, a
    /// tic-tac-toe stump between two seated heroes.</summary>
    private void DrawSocial(HeroView h, Rect rect, float x, float gy, int fp)
    {
        if (Event.current.type != EventType.Repaint) return;

        // A hero who just stopped fishing shows the catch, bobbing.
        if (_fishShow.TryGetValue(h.id, out var since) && since > Time.time)
        {
            // abs(sin) makes the catch dip between 0 and 2 fp, bouncing rather than swinging.
            float dip = Mathf.Abs(Mathf.Sin(Time.time * 6f)) * 2f * fp;
            PropSprite(FishArt, FishPal, x, rect.y - dip, fp, false);
        }

        // Two heroes working the same task: a bolt flickers in front of them.
        if (h.anim == "work" && h.task != 0)
        {
            var other = Partner(h, o => o.anim == "work" && o.task == h.task);
            // Toggles every half second. Adding the id makes heroes whose ids differ in parity
            // flicker on alternate halves.
            if (other != null && (Mathf.FloorToInt(Time.time * 2f) + h.id) % 2 == 0)
            {
                // The bolt sits 8 fp ahead of the hero in the way it faces.
                float fx = x + (h.dir < 0 ? -1 : 1) * 8 * fp, fy = rect.y + 4 * fp;
                PropSprite(BoltArt, BoltPal, fx, fy, fp, false);
            }
        }

        // Two seated heroes side by side play tic-tac-toe on a stump; the lower id draws it once, at the middle.
        var friend = Sitting(h) ? Partner(h, Sitting) : null;
        // Only the lower id of a pair draws, so the stump appears once.
        if (friend != null && h.id < friend.id)
        {
            // Converts the friend's plot units to pixels with Screen.width/PlotW and averages with
            // this hero's x.
            float mid = (x + ShownUnits(friend) * (Screen.width / PlotW)) / 2f;
            PropSprite(StumpArt, StumpPal, mid, gy, fp, false);
            // The 3x3 grid of 2.4 fp cells is centred on mid, with its bottom 6 fp above the
            // ground.
            float cell = 2.4f * fp, bx = mid - 1.5f * cell, by = gy - 6 * fp - 3 * cell;
            Fill(new Rect(bx - fp * 0.5f, by - fp * 0.5f, 3 * cell + fp, 3 * cell + fp), "#e8dcc0");
            // k = 1 and 2 draw the two interior vertical and horizontal lines.
            for (int k = 1; k < 3; k++)
            {
                Fill(new Rect(bx + k * cell - fp * 0.25f, by, fp * 0.5f, 3 * cell), "#8a6a3a");
                Fill(new Rect(bx, by + k * cell - fp * 0.25f, 3 * cell, fp * 0.5f), "#8a6a3a");
            }
            int N = TicTacMoves.Length;
            // Reveals one more mark every 1.2 s, up to all of TicTacMoves, then restarts when the
            // 13-second repeat window wraps. Adding h.id offsets each pair's game.
            int drawn = Mathf.Min(N, Mathf.FloorToInt(Mathf.Repeat(Time.time + h.id, 13f) / 1.2f));
            for (int j = 0; j < drawn; j++)
            {
                int m = TicTacMoves[j];
                // m%3 is the column and m/3 the row. Even moves are filled red squares. Odd moves
                // get a border width and corner radius, so they draw as outlined rounded blue
                // marks.
                GUI.DrawTexture(new Rect(bx + (m % 3) * cell + cell * 0.25f, by + (m / 3) * cell + cell * 0.25f, cell * 0.5f, cell * 0.5f),
                    Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, j % 2 == 0 ? new Color32(217, 83, 79, 255) : new Color32(47, 111, 196, 255), j % 2 == 0 ? 0f : fp * 0.4f, j % 2 == 0 ? 0f : cell * 0.25f);
            }
        }
    }

    private string ChatLine(HeroView h)
    {
        if (!Sitting(h)) return null;
        var friend = Partner(h, Sitting);
        if (friend == null) return null;
        // Both partners build the clock from the lower id, so they agree on whose turn it is.
        float clock = Time.time + Mathf.Min(h.id, friend.id);
        int exchange = Mathf.FloorToInt(clock / 4f);
        bool mine = h.id < friend.id;
        // The lower id speaks on even 4-second exchanges and the higher id on odd ones, each for
        // the first 2.5 s. A clock of 9.0 gives exchange 2, so the lower id speaks, and Repeat =
        // 1.0 keeps the line shown.
        if (((exchange % 2 == 0) != mine) || Mathf.Repeat(clock, 4f) > 2.5f) return null;
        // The index advances once per full back-and-forth, shifted per hero.
        return L(ChatLines[(exchange / 2 + h.id) % ChatLines.Length]);
    }

    /// <summary>Two pets of the same kind (dog or cat), content, awake and near each other, play together
    /// for a while: dogs run side by side, cats chase a moth.</summary>
    private bool PetPlay(HeroView h, float k, float gy, int px, ref float target, ref float speed)
    {
        PetView pv = h.pet;
        // Only dogs and cats play.
        if (pv == null || (pv.pkind != "dog" && pv.pkind != "cat")) return false;
        HeroView friend = null;
        // The friend's pet must be of the same kind, not away, and at mood 20 or more. The friend
        // must be awake and within 25 server units. The last such hero found wins.
        foreach (HeroView o in _view?.heroes ?? Array.Empty<HeroView>())
            if (o.id != h.id && o.pet != null && o.pet.pkind == pv.pkind && o.pet.paway_min <= 0 && o.pet.pmood >= 20 && o.anim != "sleep" && Mathf.Abs(o.x - h.x) < 25f) friend = o;
        if (friend == null) return false;
        // min+max is the same from both sides, so both pets of a pair share one phase.
        int seed = Mathf.Min(h.id, friend.id) + Mathf.Max(h.id, friend.id);
        // In each 45 s cycle, play runs for 9 s and settling for 2 s. For the rest, false hands
        // the pet back to its normal movement.
        float phase = Mathf.Repeat(Time.time + seed * 3.1f, 45f);
        // The meeting point is kept 8 units from either edge of the 0..100 plot.
        float mid = Mathf.Clamp((h.x + friend.x) / 2f, 8f, 92f);
        bool onLeft = h.id < friend.id; // fixed order so they run shoulder to shoulder rather than crossing
        if (phase < 9f)
        {
            speed = 10.0f;
            if (pv.pkind == "dog")
                target = mid + Mathf.Sin(Time.time * 1.6f + (onLeft ? 0f : Mathf.PI)) * 9f;
            else
            {
                // a moth: lazy drift between them, the cats follow it
                float a = mid + Mathf.Sin(Time.time * 1.1f + seed) * 10f;
                // The cats trail the moth 1.5 units to either side.
                target = a + (onLeft ? -1.5f : 1.5f);
                // Only the left cat draws the moth, once per pair and only on Repaint.
                if (onLeft && Event.current.type == EventType.Repaint)
                {
                    // Wings alternate between frames 0 and 1 twelve times a second, bobbing 9±3
                    // hero pixels above the ground.
                    int f = Mathf.FloorToInt(Time.time * 12f) % 2;
                    DrawSprite(PixelArt.Get(BugFramesStrip[f], MothPal), a * k,
                        gy - (9f + 3f * Mathf.Sin(Time.time * 4f)) * HeroPx(px), Mathf.Max(1f, px * 0.6f), false);
                }
            }
            return true;
        }
        if (phase < 11f)
        {
            // In the 2 s after play, the pets settle 2.5 units either side of mid at a slower
            // speed.
            target = mid + (onLeft ? -2.5f : 2.5f);
            speed = 4f;
            return true;
        }
        return false;
    }

    private bool InSquare => _squareId != 0;

    /// <summary>
    /// Returns true when the message type belongs to the square, so the caller can stop dispatching
    /// it.
    /// </summary>
    private bool HandleSquareMsg(ServerMsg m)
    {
        switch (m.t)
        {
            case "square":
                _squareId = m.instance;
                _square = m.members ?? Array.Empty<SquareMember>();
                // Entering a square closes the Bourse, Board and Person panels unless Away.
                if (!Away && (_panel == Panel.Bourse || _panel == Panel.Board || _panel == Panel.Person)) SetMenu(false);
                return true;
            case "friend_ask":
                // one pending ask per asker — a second ask replaces the first, never stacks shouts
                _friendAsks.RemoveAll(a => a.Item1 == m.from);
                // Added after the removal above, so each asker has at most one entry.
                _friendAsks.Add((m.from, m.name));
                Sfx.Play("order", 0.7f);
                return true;
            case "deals":
                // The whole deals message is kept as the board.
                _board = m;
                return true;
            default:
                return false;
        }
    }
}
}
