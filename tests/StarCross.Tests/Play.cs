using System;
using System.IO;
using TEA;

namespace StarCross.Tests
{
    /// <summary>
    /// Runs the game as Program.Main does, on a key script, in the folder it ships in, with HOME
    /// (where the saved games lie) in a folder of the test's own.
    /// </summary>
    public class Play
    {
        public Main game;
        public string output;
        public string unread;
        public string home;

        public Play(string keys, string home = null)
        {
            this.home = home ?? Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("HOME", this.home);
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            TextReader input = Console.In;
            TextWriter screen = Console.Out;
            StringReader script = new StringReader(keys);
            StringWriter text = new StringWriter();
            Console.SetIn(script);
            Console.SetOut(text);
            try
            {
                using (game = new Main())
                {
                    game.Run();
                }
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(screen);
            }
            output = text.ToString();
            unread = script.ReadToEnd();
        }

        // The frames' text after the first line that holds marker.
        public string After(string marker)
        {
            int at = output.IndexOf(marker, StringComparison.Ordinal);
            return at < 0 ? "" : output.Substring(at);
        }
    }
}
