/*
 * Checks the installer two ways: by calling its private static Extract routine straight into a
 * temp folder, and by running the built Setup.exe under mono with HOME pointed at a temp folder,
 * then finding the game it started through /proc. Each test makes its own GUID-named folder under
 * the temp path and deletes it once the assertions pass.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace GarriTec.Tests
{
    public class InstallerTests
    {
        // Setup.cs is compiled into the tests too, over tests/data/game.zip, whose entries try to leave the folder.
        [Fact]
        public void ExtractStripsTheGameFolderAndSkipsEscapes()
        {
            // The target sits two levels below root, so an entry that climbs one or two folders
            // out of it still lands inside root, where the recursive search for evil* files can
            // find it.
            string root = Path.Combine(Path.GetTempPath(), "setup-" + Guid.NewGuid().ToString("N")), dir = Path.Combine(root, "a", "GarriTec");
            // Extract is non-public, so it is reached by reflection; the null target fits a static
            // method, and the progress callback is ignored.
            typeof(Setup).GetMethod("Extract", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { dir, (Action<double>)(p => { }) });
            // The executable must sit directly in the target folder with its expected contents,
            // and subfolders such as Resources/Lang and Other keep their relative layout.
            Assert.Equal("exe", File.ReadAllText(Path.Combine(dir, "GarriTec.exe")));
            Assert.True(File.Exists(Path.Combine(dir, "Resources", "Lang", "en.txt")));
            Assert.True(File.Exists(Path.Combine(dir, "Other", "b.txt")));
            Assert.Empty(Directory.GetFiles(root, "evil*", SearchOption.AllDirectories));
            Directory.Delete(root, true);
        }

        // The built Setup.exe, renamed as a friend's download, installs the game and starts it with the invite.
        [Fact]
        public void SetupInstallsAndStartsTheGameWithTheInvite()
        {
            string root = Path.Combine(Path.GetTempPath(), "setup-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            string setup = Path.Combine(root, "GarriTec-Setup-ab23cd (2).exe");
            File.Copy(Path.Combine(MonoProcess.Build, "..", "Setup", "bin", "Release", "Setup.exe"), setup);
            // The path is quoted because it holds spaces and parentheses; UseShellExecute must be
            // false for the EnvironmentVariables changes below to apply.
            var psi = new ProcessStartInfo("mono", "\"" + setup + "\"") { UseShellExecute = false };
            psi.EnvironmentVariables["HOME"] = root;
            psi.EnvironmentVariables.Remove("XDG_DATA_HOME");
            using (var p = Process.Start(psi)) Assert.True(p.WaitForExit(120000));
            string dir = Path.Combine(root, ".local", "share", "Programs", "GarriTec");
            Assert.True(File.Exists(Path.Combine(dir, "GarriTec.exe")));
            Assert.True(File.Exists(Path.Combine(dir, "Assembly-CSharp.dll")));
            Assert.True(File.Exists(Path.Combine(dir, "Resources", "Lang", "en.txt")));
            Process game = null;
            // The game is a separate process that may still be starting when Setup exits, so the
            // process list is polled up to 100 times, 100 ms apart, about ten seconds in all.
            for (int i = 0; i < 100 && game == null; i++, Thread.Sleep(100))
                game = Process.GetProcesses().FirstOrDefault(q => CommandLine(q).Contains(Path.Combine(dir, "GarriTec.exe")));
            Assert.NotNull(game);
            Assert.Contains("garritec://friend/AB23CD", CommandLine(game));
            game.Kill();
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Reads the Linux /proc command line, whose arguments are separated by NUL bytes, and
        /// joins them with spaces; a process that has gone or cannot be read yields "", so it never
        /// matches.
        /// </summary>
        static string CommandLine(Process p)
        {
            try { return File.ReadAllText("/proc/" + p.Id + "/cmdline").Replace('\0', ' '); }
            catch (IOException) { return ""; }
            catch (UnauthorizedAccessException) { return ""; }
        }
    }
}
