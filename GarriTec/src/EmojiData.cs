using System.Collections.Generic;

namespace GarriTec
{
    /// <summary>
    /// The chat smileys: an emoji typed in chat (or put there by the emoji row) and the 9x9 pixel
    /// face drawn in its place; the pixel font has no glyph for them, so plates show them as pills. Palette keys are the ones EmojiTex supplies: o outline, y body
    /// (from Body), k dark, w white, r red, b blue. The first entry is also the emoji button.
    /// </summary>
    public static class EmojiData
    {
        /// <summary>Chat code to pixel rows, in the order of the emoji row.</summary>
        public static readonly Dictionary<string, string[]> Names = new Dictionary<string, string[]>
        {
            { "🙂", new[] { "..ooooo..", ".oyyyyyo.", "oyykyykyo", "oyykyykyo", "oyyyyyyyo", "oykyyykyo", "oyykkkyyo", ".oyyyyyo.", "..ooooo.." } },
            { "😄", new[] { "..ooooo..", ".oyyyyyo.", "oyykyykyo", "oyykyykyo", "oyyyyyyyo", "oykkkkkyo", "oykwwwkyo", ".oykkkyo.", "..ooooo.." } },
            { "😉", new[] { "..ooooo..", ".oyyyyyo.", "oyyyyykyo", "oykkyykyo", "oyyyyyyyo", "oykyyykyo", "oyykkkyyo", ".oyyyyyo.", "..ooooo.." } },
            { "😛", new[] { "..ooooo..", ".oyyyyyo.", "oyykyykyo", "oyykyykyo", "oyyyyyyyo", "oykkkkkyo", "oyyyrryyo", ".oyyrryo.", "..ooooo.." } },
            { "😮", new[] { "..ooooo..", ".oyyyyyo.", "oyykyykyo", "oyykyykyo", "oyyyyyyyo", "oyyykyyyo", "oyykykyyo", ".oyykyyo.", "..ooooo.." } },
            { "🙁", new[] { "..ooooo..", ".oyyyyyo.", "oyykyykyo", "oyykyykyo", "oyyyyyyyo", "oyykkkyyo", "oykyyykyo", ".oyyyyyo.", "..ooooo.." } },
            { "😢", new[] { "..ooooo..", ".oyyyyyo.", "oykkykkyo", "oybyyybyo", "oybyyybyo", "oyykkkyyo", "oykyyykyo", ".oyyyyyo.", "..ooooo.." } },
            { "😠", new[] { "..ooooo..", ".oyyyyyo.", "oykyyykyo", "oyykykyyo", "oyykykyyo", "oyyyyyyyo", "oyykkkyyo", ".okyyyko.", "..ooooo.." } },
            { "❤", new[] { ".oo...oo.", "oyyo.oyyo", "oywyoyyyo", "oyyyyyyyo", "oyyyyyyyo", ".oyyyyyo.", "..oyyyo..", "...oyo...", "....o...." } },
        };

        /// <summary>Chat code to body colour (palette key 'y').</summary>
        public static readonly Dictionary<string, string> Body = new Dictionary<string, string>
        {
            { "🙂", "#f2c94c" }, { "😄", "#f2c94c" }, { "😉", "#f2c94c" }, { "😛", "#f2c94c" }, { "😮", "#f2c94c" },
            { "🙁", "#e8c25a" }, { "😢", "#e8c25a" }, { "😠", "#f0865a" }, { "❤", "#e0433a" },
        };
    }
}
