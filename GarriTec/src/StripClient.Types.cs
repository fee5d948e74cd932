/*
 * Declares the private nested types, palette and style helpers used by the rest of the partial
 * StripClient class. The creature and motion classes (Beast, Glide, Trail, Bird) are mutable
 * reference objects, so their fields can be updated in place. Flyer, Gait, GuidePage, Particle and
 * Speck are structs, so assigning one copies it. MomentData, MomentIndex and UpdateInfo are marked
 * Serializable. The enums share values on purpose: Panel.None equals Main, and LookTab.Draw equals
 * Hero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GarriTec.Net;

namespace GarriTec
{
    public partial class StripClient : MonoBehaviour
    {
        /// <summary>
        /// Each call builds a fresh GUIStyle from _label. The font size is 22 scaled by _ui, so it
        /// is 33 at a scale of 1.5.
        /// </summary>
        private GUIStyle BigLabelStyle() { return new GUIStyle(_label) { fontSize = Mathf.RoundToInt(22f * _ui), wordWrap = true }; }
        /// <summary>
        /// Copies _mono and changes only its weight to bold.
        /// </summary>
        private GUIStyle MonoBoldStyle() { return new GUIStyle(_mono) { fontStyle = FontStyle.Bold }; }

        private class Beast
        {
            public float x, dir;
            public float at, stopX;
            /// <summary>
            /// Starts at -1 rather than the default 0 that the other floats in the class get.
            /// </summary>
            public float scaredAt = -1f;
            public int hops;
            public Rect rect;
        }

        private sealed class Glide { public Vector2 shown, target; public float changedAt; public float speed; public float dir = 1f; }
        /// <summary>
        /// movedAt starts at -10 and dir at 1. The other fields start at 0 or false.
        /// </summary>
        private sealed class Trail { public float from, to, start; public bool walking; public float shown, walked; public float dir = 1f; public float movedAt = -10f; }
        /// <summary>
        /// A struct, so changing one element of a collection means writing the whole value back.
        /// </summary>
        private struct Flyer { public string item; public long n; public Vector2 from; public float start, dur, bend; }

        [Serializable] private class MomentData { public string file; public string text; public long at; }
        /// <summary>
        /// items is initialized, so a new index always starts with an empty, non-null list.
        /// </summary>
        [Serializable] private class MomentIndex { public List<MomentData> items = new List<MomentData>(); }

        private enum Panel
        {
            Main, Settings, Street, Season, Build, Building, Market, Shop, Exchange, Look, Profs, Bourse, Board, Person, Pick, People, Raid, Log, Album, Plots,
            /// <summary>
            /// None is an alias of Main (0). Hero and Pet take explicit values 1000 and 1001, far
            /// past the sequential panels.
            /// </summary>
            None = Main, Hero = 1000, Pet = 1001
        }

        private static class Pal
        {
            /// <summary>
            /// Every colour is parsed once through PixelArt.Hex, when the static readonly fields
            /// are first initialized.
            /// </summary>
            private static Color Hex(string s) { return PixelArt.Hex(s); }
            public static readonly Color Panel = Hex("#15171c");
            public static readonly Color Head = Hex("#111317");
            public static readonly Color Card = Hex("#1a1d23");
            public static readonly Color Line = Hex("#2c313b");
            public static readonly Color Btn = Hex("#252932");
            public static readonly Color BtnLine = Hex("#353b47");
            public static readonly Color BtnHover = Hex("#2d323d");
            public static readonly Color TabOn = Hex("#1d2027");
            public static readonly Color Gold = Hex("#e8b54a");
            public static readonly Color GoldHover = Hex("#f0c463");
            public static readonly Color GoldText = Hex("#1a1408");
            public static readonly Color GoldBg = Hex("#241f14");
            public static readonly Color GoldLine = Hex("#6b5526");
            public static readonly Color GoldNum = Hex("#f3cd78");
            public static readonly Color Green = Hex("#7cc58e");
            public static readonly Color GreenText = Hex("#0f1a12");
            public static readonly Color DangerBg = Hex("#3a1f1f");
            public static readonly Color DangerLine = Hex("#6b3434");
            public static readonly Color DangerText = Hex("#f0a8a8");
            public static readonly Color Input = Hex("#0f1114");
            public static readonly Color Text = Hex("#e7e9ee");
            public static readonly Color Text2 = Hex("#9aa1ad");
            public static readonly Color Muted = Hex("#6b7280");
        }

        private sealed class Bird
        {
            public Vector2 pos, vel;
            public int state;
            public float tx, next, peckUntil, leaveAt;
            public bool left;
        }

        [Serializable] private class UpdateInfo { public string version; public long size; public string sha256; }

        private enum Critter { None, Fox, Birds, Squirrel }

        private enum Fetch { None, Chase, Carry }

        private struct Gait
        {
            public string[][] frames;
            public Dictionary<char, string> pal;
            public float walk, run, stay, stepRate;
            public float every0, every1;
            public float lift;
            public int stayFrame;
            public float lookUp, curl;
            public int curlFrame;
            public bool dig;
        }

        private struct GuidePage { public string title; public string[] lines; public Action<Rect> art; public string feature; }

        private enum Hunt { None, Stalk, Wiggle, Pounce, Groom }

        /// <summary>
        /// Draw shares value 0 with Hero, so the two compare equal.
        /// </summary>
        private enum LookTab { Hero, Clothes, Emblem, House, HouseEmblem, Flag, Plot, Painting, Draw = Hero }

        /// <summary>Menu tabs in OpenTab's order; the guide card is on the home tab.</summary>
        private enum Tab { Guide, Market, Profs, Look, Settings, Street, Season }

        private struct Particle { public Vector2 pos, vel; public Color color; public float life, max, size, gravity; }

        private enum PetPose { Sit, Lie, Walk }

        /// <summary>
        /// Has exactly the same fields as Particle, but it is a separate type and the two cannot be
        /// assigned to each other.
        /// </summary>
        private struct Speck { public Vector2 pos, vel; public Color color; public float life, max, size, gravity; }
    }
}
