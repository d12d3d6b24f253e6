// A stand-in for XNA Framework 3.1 (Microsoft.Xna.Framework): the game loop. No window opens; keys come from
// standard input a line at a time and the text drawn each frame goes to standard output.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }

    public class GameTime
    {
        public TimeSpan ElapsedGameTime { get; internal set; }
    }

    public class GameWindow
    {
        public string Title { get; set; }
    }

    public class Game : IDisposable
    {
        internal GraphicsDeviceManager graphics_manager;
        bool exiting;
        int frame;
        string last_text;
        readonly Queue<Keys[]> frames = new Queue<Keys[]>();

        public ContentManager Content { get; private set; }
        public GameWindow Window { get; private set; }

        public Game()
        {
            Content = new ContentManager(new GameServiceContainer());
            Window = new GameWindow();
        }

        public void Run()
        {
            if (graphics_manager != null)
                graphics_manager.CreateDevice();
            Initialize();
            GameTime time = new GameTime { ElapsedGameTime = TimeSpan.FromSeconds(1.0 / 60) };
            bool first = true;
            while (!exiting)
            {
                if (!first)
                {
                    // Every frame after the first waits until input plans it. At end of input the
                    // loop exits without another Update or Draw, while XNA keeps running until
                    // Exit.
                    while (frames.Count == 0)
                    {
                        string line = Console.In.ReadLine();
                        if (line == null) { Exit(); return; }
                        ReadLine(line.Trim());
                    }
                    Keyboard.down = frames.Dequeue();
                }
                first = false;
                SpriteBatch.drawn.Clear();
                Update(time);
                Draw(time);
                frame++;
                string text = string.Join("\n", SpriteBatch.drawn);
                if (text != last_text)
                {
                    Console.Out.WriteLine("--- frame " + frame + " ---");
                    if (text.Length > 0)
                        Console.Out.WriteLine(text);
                    Console.Out.Flush();
                    last_text = text;
                }
            }
        }

        // "Key [N]", "Key+Key [N]" or "wait N"; an empty line or a "#" line does nothing.
        void ReadLine(string line)
        {
            if (line.Length == 0 || line.StartsWith("#"))
                return;
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            int count = 1;
            if (words.Length > 1 && (!int.TryParse(words[1], out count) || count < 0))
            {
                Console.Error.WriteLine("bad count: " + line);
                return;
            }
            if (words[0] == "wait")
            {
                for (int i = 0; i < count; i++)
                    frames.Enqueue(new Keys[0]);
                return;
            }
            List<Keys> keys = new List<Keys>();
            foreach (string name in words[0].Split('+'))
            {
                Keys key;
                if (!Enum.TryParse(name, false, out key) || !Enum.IsDefined(typeof(Keys), key))
                {
                    Console.Error.WriteLine("unknown key: " + name);
                    return;
                }
                keys.Add(key);
            }
            for (int i = 0; i < count; i++)
                frames.Enqueue(keys.ToArray());
            // Each key line is followed by 30 frames with nothing held, so the next line's keys
            // start from released keys; XNA reads the real keyboard each frame instead.
            for (int i = 0; i < 30; i++)
                frames.Enqueue(new Keys[0]);
        }

        public void Exit() { exiting = true; }

        protected virtual void Initialize() { LoadContent(); }
        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        protected virtual void Update(GameTime gameTime) { }
        protected virtual void Draw(GameTime gameTime) { }

        public void Dispose() { UnloadContent(); }
    }

    internal class GameServiceContainer : IServiceProvider
    {
        /// <summary>
        /// Every lookup gives null here, unlike XNA's GameServiceContainer, which returns what
        /// AddService registered.
        /// </summary>
        public object GetService(Type serviceType) { return null; }
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDevice GraphicsDevice { get; private set; }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool IsFullScreen { get; set; }

        public GraphicsDeviceManager(Game game)
        {
            PreferredBackBufferWidth = 640;
            PreferredBackBufferHeight = 480;
            game.graphics_manager = this;
        }

        internal void CreateDevice() { GraphicsDevice = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight); }

        public void ApplyChanges()
        {
            if (GraphicsDevice != null)
                GraphicsDevice.Resize(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }
    }
}
