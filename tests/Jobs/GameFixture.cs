using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using VirtualPad;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FPS.Tests
{
    /// <summary>
    /// The one game of the test process, started as Program does (Main, the virtual pad, Run) on a
    /// thread of its own that owns the window and the GL context. The loop runs freely, as it does
    /// for a player; a component of the game runs the tests' work on that thread, one piece a frame,
    /// so a test waits for effects rather than counting frames.
    /// </summary>
    public sealed class GameFixture : GameComponent, IDisposable
    {
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly Thread thread;
        public Main Game { get; private set; }
        public string SaveFolder { get; } = Path.Combine(Path.GetTempPath(), "fps-tests-" + Environment.ProcessId);

        public GameFixture() : base(null)
        {
            Environment.SetEnvironmentVariable("FPS_SAVE_DIR", SaveFolder);
            if (Environment.GetEnvironmentVariable("FPS_NET_PORT") == null)
                Environment.SetEnvironmentVariable("FPS_NET_PORT", "31600");
            thread = new Thread(() =>
            {
                Game = new Main();
                VirtualGamePad.Attach(Game);
                Game.Components.Add(this);
                Game.Run();
            }) { IsBackground = true, Name = "Game" };
            thread.Start();
        }

        public override void Update(GameTime gameTime)
        {
            if (work.TryTake(out Action action))
                action();
        }

        /// <summary>Runs f on the game thread at the end of the next frame and returns what it gives.</summary>
        public T Run<T>(Func<T> f)
        {
            TaskCompletionSource<T> done = new TaskCompletionSource<T>();
            work.Add(() => { try { done.SetResult(f()); } catch (Exception e) { done.SetException(e); } });
            if (!done.Task.Wait(TimeSpan.FromMinutes(2)))
                throw new TimeoutException("the game loop stopped");
            return done.Task.Result;
        }

        public void Run(Action action) => Run(() => { action(); return 0; });

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Run(() => { });
        }

        /// <summary>Steps frames until the condition holds (checked on the game thread); false if it never did.</summary>
        public bool Until(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++)
                if (Run(condition))
                    return true;
            return false;
        }

        /// <summary>Waits for the program to end: the game's loop returns and its thread finishes.</summary>
        public bool Ended(TimeSpan timeout) => thread.Join(timeout);

        /// <summary>Holds the button for two frames, then lets it go for two.</summary>
        public void Press(Buttons button)
        {
            Run(() => VirtualGamePad.SetButton(button, true));
            Frames(2);
            Run(() => VirtualGamePad.SetButton(button, false));
            Frames(2);
        }

        /// <summary>A private field of the game (or of another object) by name.</summary>
        public T Field<T>(string name, object owner = null)
        {
            owner = owner ?? Game;
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>
        /// From any screen to the main menu, the way a player gets there: signed out back to the
        /// start screen if need be, then Start until the menu shows.
        /// </summary>
        public void ToMainMenu()
        {
            Assert(Until(() => Main.gameState != Main.GameState.loading, 3000), "content never finished loading");
            if (Main.gameState != Main.GameState.start)
            {
                GamerServicesComponent.SimulateSignOut();
                Assert(Until(() => Main.gameState == Main.GameState.start), "sign-out did not reach the start screen");
            }
            for (int i = 0; i < 3 && Main.gameState != Main.GameState.mainMenu; i++)
            {
                Press(Buttons.Start);
                Until(() => Main.gameState == Main.GameState.mainMenu && !Main.Fade.FadeToNewScene, 120);
            }
            Assert(Main.gameState == Main.GameState.mainMenu, "Start did not reach the main menu");
        }

        /// <summary>Moves the main menu's selection to the named entry with the D-pad, then presses A.</summary>
        public void Choose(string entry)
        {
            Menu menu = Field<Menu>("menuMainMenu");
            int index = menu.Buttons.FindIndex(b => b.Name == entry);
            Assert(index >= 0, entry + " is not on the main menu");
            while (menu.SelectedIndex != index)
                Press(Buttons.DPadDown);
            Press(Buttons.A);
        }

        static void Assert(bool condition, string message)
        {
            if (!condition)
                throw new Xunit.Sdk.XunitException(message);
        }

        public new void Dispose()
        {
            work.CompleteAdding();
        }
    }
}
