// Stand-in for MonoGame's Game: a WinForms window whose timer runs the frames; it draws nothing.
using System;
using System.Reflection;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        private readonly Form form = new Form { Text = Assembly.GetEntryAssembly()?.GetName().Name, ClientSize = new System.Drawing.Size(1280, 720) };
        private readonly Timer timer = new Timer { Interval = 16 };
        private bool initialized;

        public Game()
        {
            Window = new GameWindow(form);
            Input.Mouse.Window = form;
            timer.Tick += (sender, args) => Tick();
        }

        public GameWindow Window { get; }

        public ContentManager Content { get; } = new ContentManager();

        /// <summary>Initializes, then runs a frame on every timer tick until the window closes.</summary>
        public void Run()
        {
            EnsureInitialized();
            timer.Start();
            Application.Run(form);
        }

        /// <summary>Initializes if needed, then runs one frame.</summary>
        public void RunOneFrame()
        {
            EnsureInitialized();
            Tick();
        }

        /// <summary>One frame: Update, then Draw.</summary>
        public void Tick()
        {
            // Each frame gets an empty GameTime in this stub, and Update and Draw run exactly once
            // per Tick. MonoGame instead fills in elapsed and total time and, with a fixed time
            // step, may run several Updates before a Draw.
            var time = new GameTime();
            Update(time);
            Draw(time);
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
        }

        protected virtual void Draw(GameTime gameTime)
        {
        }

        public void Dispose()
        {
            timer.Dispose();
            form.Dispose();
        }

        private void EnsureInitialized()
        {
            if (!initialized)
            {
                initialized = true;
                Initialize();
            }
        }
    }

    public sealed class GameWindow
    {
        private readonly Form form;

        internal GameWindow(Form form)
        {
            this.form = form;
        }

        public IntPtr Handle => form.Handle;
    }

    public sealed class ContentManager
    {
        public string RootDirectory { get; set; }
    }

    public sealed class GameTime
    {
    }

    public record struct Point(int X, int Y);
}
