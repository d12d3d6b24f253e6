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

        // Walking rolls no encounter unless a test's dice say so.
        public class Dice : Random
        {
            int roll;
            public Dice(int roll) { this.roll = roll; }
            public override int Next(int maxValue) { return roll; }
        }

        // Hands the script on a line at a time; before the first line (the first frame has run)
        // and at each line "# <name>" it calls the test's step of that name.
        class Script : StringReader
        {
            Play play;
            bool started;
            public Script(Play play, string keys) : base(keys) { this.play = play; }
            public override string ReadLine()
            {
                if (!started)
                {
                    started = true;
                    play.Step("start");
                }
                string line = play.more.Count > 0 ? play.more.Dequeue() : base.ReadLine();
                if (line != null && line.StartsWith("# "))
                    play.Step(line.Substring(2));
                return line;
            }
        }

        Action<string, Main> steps;
        System.Collections.Generic.Queue<string> more = new System.Collections.Generic.Queue<string>();

        // The play running now; a step may put lines before the rest of the script.
        public static Play current;

        public void Then(string lines)
        {
            foreach (string line in lines.TrimEnd('\n').Split('\n'))
                more.Enqueue(line);
        }

        void Step(string name)
        {
            // The party walks with no encounters, from the start and again once a game has loaded.
            if (name == "start" || name == "loaded")
                game.players[0].random_encounter = new Dice(0);
            // One map load in five shows a load screen; Enter, a second after, dismisses it.
            if (name == "loaded" && game.current_state == Main.GameState.Load)
                Then("Enter\n");
            if (steps != null)
                steps(name, game);
        }

        public Play(string keys, string home = null, Action<string, Main> steps = null)
        {
            this.steps = steps;
            current = this;
            this.home = home ?? Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("HOME", this.home);
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            TextReader input = Console.In;
            TextWriter screen = Console.Out;
            StringReader script = new Script(this, keys);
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

        // A field of the game that it keeps to itself, such as its map.
        public T Get<T>(string field)
        {
            return (T)typeof(Main).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(game);
        }

        // A hand-made saved game in slot 0 of a new home: Saves/Base with the files of Saves/<name>
        // over it (the map and where the party stands), and the story flags given as flag, value.
        public static string Saved(string name, params int[] flags)
        {
            string home = Directory.CreateTempSubdirectory().FullName;
            string slot = Path.Combine(home, "SavedGames", "StarCross", "Data", "SavedGames");
            Directory.CreateDirectory(slot);
            foreach (string dir in new[] { "Base", name })
                foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Saves", dir)))
                    File.Copy(file, Path.Combine(slot, Path.GetFileName(file)), true);
            string[] events = File.ReadAllLines(Path.Combine(slot, "events_0.tea"));
            for (int i = 0; i < flags.Length; i += 2)
                events[9 + flags[i]] = flags[i + 1].ToString();
            File.WriteAllLines(Path.Combine(slot, "events_0.tea"), events);
            return home;
        }

        // After a map change: a second's wait, and a load screen dismissed if one shows.
        public const string Arrive = "wait 60\n# loaded\n";

        // Resume Story from slot 0, then its arrival.
        public const string Resume = "Space\nDown\nEnter\nEnter\n" + Arrive;

        // Begin Story, the prologue skipped, the Start dialogue paged through.
        public const string NewGame = "Space\nEnter\nBack\nwait 5\nEnter\nEnter\n";

        // The frames' text after the first line that holds marker.
        public string After(string marker)
        {
            int at = output.IndexOf(marker, StringComparison.Ordinal);
            return at < 0 ? "" : output.Substring(at);
        }
    }
}
