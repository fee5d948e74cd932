/*
 * Runs the client's standalone scripts in-process, without the game: Cmd builders and ServerMsg
 * parsing through JsonUtility, WsConnection against a ServerProcess, Loc tables, PixelArt and
 * PixelFont textures, synthesised Sfx and Music read out by reflection, the Stall watchdog, and
 * Migration of old save files. Loc's language and Console.Error are shared static state, so the
 * tests that change them put them back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GarriTec;
using GarriTec.Net;
using UnityEngine;
using Xunit;

namespace GarriTec.Tests
{
    // The scripts that stand alone: protocol, connection, localisation, art, sound, watchdog, migration.
    public class ScriptTests
    {
        [Fact]
        public void CommandsAreJsonAndServerMessagesParse()
        {
            // The token holds a quote, so reading it back unchanged through JsonUtility shows Cmd
            // escapes string values.
            var hello = JsonUtility.FromJson<ServerMsg>(Cmd.Hello("tok\"1", "Аня", "ru"));
            Assert.Equal(("hello", "tok\"1", "Аня"), (hello.t, hello.token, hello.name));
            // Numbers keep a decimal point whatever the culture, and both flags are written.
            Assert.Equal("{\"t\":\"ball_throw\",\"x\":0.5,\"y\":1,\"vx\":-2.25,\"vy\":0,\"held\":false,\"pet\":true}",
                         Cmd.BallThrow(0.5f, 1f, -2.25f, 0f, false, true));
            // The welcome message includes a nested array of players, parsed into ServerMsg.left.
            var msg = JsonUtility.FromJson<ServerMsg>(
                "{\"t\":\"welcome\",\"you\":7,\"token\":\"abc\",\"fresh\":true,\"left\":[{\"id\":3,\"name\":\"Оля\",\"online\":true}]}");
            Assert.Equal(7, msg.you);
            Assert.True(msg.fresh);
            Assert.Equal("Оля", msg.left[0].name);
            Assert.Null(msg.code);   // a missing key leaves the default
        }

        [Fact]
        public void ConnectionSendsReceivesAndReportsOffline()
        {
            using var server = new ServerProcess();
            using var conn = new WsConnection("ws://127.0.0.1:" + server.Port);
            // The hello is sent from the Connected event with an empty token, so the server treats
            // the player as new and the welcome carries fresh and a six-character code.
            conn.Connected += () => conn.Send(Cmd.Hello("", "Тест", "ru"));
            var welcome = JsonUtility.FromJson<ServerMsg>(Next(conn, "welcome"));
            Assert.True(welcome.fresh);
            Assert.Equal(6, welcome.code.Length);
            server.WaitLine(l => l.Contains("\"hello\"") && l.Contains("Тест"));
            server.Send("{\"t\":\"error\",\"text\":\"x\"}");
            Assert.Contains("\"x\"", Next(conn, "error"));
            server.Dispose();
            // Once the server is gone the connection itself puts an offline message in Incoming
            // and reports IsOpen false.
            Assert.Contains("offline", Next(conn, "offline"));
            Assert.False(conn.IsOpen);
        }

        /// <summary>
        /// Polls Incoming every 20 ms for up to 20 seconds and returns the first message whose type
        /// field equals type; messages of other types are dequeued and dropped, so a later call
        /// cannot see them. Throws TimeoutException when none arrives.
        /// </summary>
        static string Next(WsConnection conn, string type)
        {
            var until = DateTime.Now.AddSeconds(20);
            while (DateTime.Now < until)
            {
                if (conn.Incoming.TryDequeue(out var m) && m.Contains("\"t\":\"" + type + "\"")) return m;
                Thread.Sleep(20);
            }
            throw new TimeoutException("no " + type);
        }

        [Fact]
        public void LocLoadsEnglishAndFallsBack()
        {
            try
            {
                Loc.Set("de");   // no German table: English serves
                // Lang keeps the requested code even when another table serves the strings.
                Assert.Equal("de", Loc.Lang);
                Assert.Equal("connecting…", Loc.L("подключаюсь…"));
                // A string with no entry comes back as the Russian key itself.
                Assert.Equal("нет такой строки", Loc.L("нет такой строки"));
                Loc.Set("xx");   // an unknown code is Russian
                Assert.Equal("подключаюсь…", Loc.L("подключаюсь…"));
            }
            finally { Loc.Set("ru"); }
        }

        [Fact]
        public void ArtIsDrawnWhereTheRowsPutIt()
        {
            // A 2×2 grid becomes a 4×4 texture, one outline pixel added on every side.
            var tex = PixelArt.Outlined(new[] { "a.", ".." }, new Dictionary<char, string> { { 'a', "#ff0000" } });
            Assert.Equal((4, 4), (tex.width, tex.height));
            var px = tex.GetPixels32();
            // Texture row 0 is the bottom: grid (1,1) lands in texture row 2.
            Assert.Equal(new Color32(255, 0, 0, 255), px[2 * 4 + 1]);
            Assert.NotEqual(0, px[3 * 4 + 1].a);   // the outline above it
            // Index 3 is column 3 of row 0, the bottom-right corner.
            Assert.Equal(0, px[3].a);              // the far corner stays empty
        }

        [Fact]
        public void JoinedArtTablesDraw()
        {
            // Only checks that combining the table rows with the wood palette gives at least one
            // opaque pixel.
            var table = PixelArt.Refined(ArtData.TableArt, ArtData.WoodPal);
            Assert.Contains(table.GetPixels32(), p => p.a != 0);
            // CharacterArt keeps one top colour for each HeroArt.Top value.
            Assert.Equal(Enum.GetValues(typeof(HeroArt.Top)).Length, CharacterArt.TopColors.Length);
        }

        [Fact]
        public void PixelFontMeasuresAndDrawsText()
        {
            // Cyrillic letters including Ё, digits, a space and a colon are drawable; the snowman
            // is not.
            Assert.True(PixelFont.CanDraw("Ёлка 12:30"));
            Assert.False(PixelFont.CanDraw("снег ☃"));
            Assert.Equal(PixelFont.Width("O") * 2 + 1, PixelFont.Width("OO"));   // one pixel between glyphs
            var tex = PixelFont.Texture("ОК");
            // The texture is as wide as Width reports and 8 pixels tall.
            Assert.Equal((PixelFont.Width("ОК"), 8), (tex.width, tex.height));
            Assert.Contains(tex.GetPixels32(), p => p.a == 255 && p.r == 255);  // white ink, tinted by GUI.color
        }

        [Fact]
        public void SoundsAreSynthesised()
        {
            var host = new GameObject("sound");
            Sfx.Init(host);
            // Clips is a private static dictionary, read by reflection after Init has filled it.
            var clips = (Dictionary<string, AudioClip>)typeof(Sfx).GetField("Clips",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            var win = clips["win"];
            var data = new float[win.samples];
            win.GetData(data, 0);
            // 11025 to 44100 samples, half a second to two seconds at 22050 samples per second.
            Assert.InRange(win.samples, 22050 / 2, 22050 * 2);
            // At least one sample above 0.05 in size shows the clip is not silent.
            Assert.Contains(data, s => Math.Abs(s) > 0.05f);

            Music.Init(host, 0.5f);
            var source = (AudioSource)typeof(Music).GetField("s_source",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            Assert.Equal(0f, source.volume);   // it fades in to the setting
            var until = DateTime.Now.AddSeconds(60);
            // Update is called every 50 ms until the clip appears, for up to a minute.
            while (source.clip == null && DateTime.Now < until) { Music.Update(0.5f); Thread.Sleep(50); }
            // 22050 * 50 to 22050 * 51 samples, a track of 50 to 51 seconds at that rate.
            Assert.InRange(source.clip.samples, 22050 * 50, 22050 * 51);
            Assert.True(source.isPlaying);
        }

        [Fact]
        public void StallReportsTheStuckStage()
        {
            var err = new StringWriter();
            var old = Console.Error;
            // The watchdog writes from its own thread, so the capture is wrapped in a synchronized
            // writer.
            Console.SetError(TextWriter.Synchronized(err));
            try
            {
                Stall.Start();
                Stall.At("test-stage");
                // The test thread stays at the named stage for 2.8 seconds without reporting
                // progress; the warning and the stage name must appear within that time.
                Thread.Sleep(2800);
                Assert.Contains("main thread stuck", err.ToString());
                Assert.Contains("«test-stage»", err.ToString());
            }
            finally { Console.SetError(old); }
        }

        [Fact]
        public void MigrationCopiesAnOldFileOnce()
        {
            // A GUID file name keeps concurrent runs apart.
            string name = "migr-" + Guid.NewGuid().ToString("N") + ".token";
            // The old folder is found two levels above persistentDataPath, beside the current save
            // folder.
            string oldDir = Path.Combine(Directory.GetParent(Application.persistentDataPath).Parent.FullName, "Taskbar Town", "Taskbar Town");
            Directory.CreateDirectory(oldDir);
            string oldFile = Path.Combine(oldDir, name), newFile = Path.Combine(Application.persistentDataPath, name);
            File.WriteAllText(oldFile, "old");
            try
            {
                Migration.CopyOldFile(newFile);
                Assert.Equal("old", File.ReadAllText(newFile));
                File.WriteAllText(newFile, "new");
                Migration.CopyOldFile(newFile);   // an existing save is never overwritten
                Assert.Equal("new", File.ReadAllText(newFile));
            }
            finally { File.Delete(oldFile); File.Delete(newFile); }
        }
    }
}
