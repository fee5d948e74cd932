using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace GarriTec.Tests
{
    // A: start-up, connection and identity, through the player and the server stand-in.
    public class StartTests
    {
        [Fact]
        public void WelcomeTokenIsSavedAndReusedOnTheNextStart()
        {
            using var server = new ServerProcess();
            string home;
            using (var game = new GameProcess(server))
            {
                home = game.Home;
                // An empty token in the first hello shows the home holds no saved identity yet.
                server.WaitLine(l => l.Contains("\"t\":\"hello\"") && l.Contains("\"token\":\"\""));
                game.WaitFor("Сейчас ты — Игрок 1");
                game.Quit();
            }
            string token = File.ReadAllText(Path.Combine(home, ".config", "unity3d", "GarriTec", "GarriTec", "profile-t.token")).Trim();
            Assert.Equal(32, token.Length);
            using (var again = new GameProcess(server, home))
            {
                server.WaitLine(l => l.Contains("\"t\":\"hello\"") && l.Contains("\"token\":\"" + token + "\""));
                again.Quit();
            }
        }
    }
}
