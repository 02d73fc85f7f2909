/*
 * Tests the helper library that the screens rest on: new-press detection on the pads, the fade
 * timer, integer appending to a StringBuilder, message box answers and thread session completion.
 * SetPad writes into InputState's static arrays, so every test rewrites all four pads before it
 * runs. Each update uses Frame, which advances 0.3 seconds.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using LGSE.Globals;
using LGSE.Helpers;
using LGSE.Live;
using LGSE.MessageBoxes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MessageBox = LGSE.MessageBoxes.MessageBox;
using Xunit;

namespace FPS.Tests
{
    /// <summary>
    /// The rules of the helper library the screens rest on. Pad states are written straight into
    /// InputState's arrays, as InputState.Update would leave them.
    /// </summary>
    public class LgseTests
    {
        /// <summary>
        /// Total time zero and 0.3 seconds elapsed, so each update moves a one-second fade by 0.3.
        /// </summary>
        static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.3));

        /// <summary>
        /// Every pad up, then the given pad's last and current buttons.
        /// </summary>
        static void SetPad(PlayerIndex pad, Buttons[] last, Buttons[] now)
        {
            for (int i = 0; i < 4; i++)
            {
                // Clears every pad so that presses left by an earlier test cannot leak into this
                // one.
                InputState.LastGamePadStates[i] = InputState.CurrentGamePadStates[i] = new GamePadState();
            }
            // Both sticks and both triggers are zero; only the buttons differ between the last and
            // current states.
            InputState.LastGamePadStates[(int)pad] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, last);
            InputState.CurrentGamePadStates[(int)pad] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, now);
        }

        [Fact]
        public void HeldButtonIsNoNewPress()
        {
            SetPad(PlayerIndex.One, new[] { Buttons.A }, new[] { Buttons.A });
            // A new press needs the button up in the last state and down in the current one.
            Assert.False(InputState.IsNewButtonPress(Buttons.A, PlayerIndex.One));

            SetPad(PlayerIndex.One, new Buttons[0], new[] { Buttons.A });
            Assert.True(InputState.IsNewButtonPress(Buttons.A, PlayerIndex.One));
        }

        [Fact]
        public void AnyPadSaysWhichPad()
        {
            SetPad(PlayerIndex.Three, new Buttons[0], new[] { Buttons.Start });
            PlayerIndex pad;
            // A null pad means any pad, and the out parameter reports the pad that was pressed.
            Assert.True(InputState.IsNewButtonPress(Buttons.Start, null, out pad));
            Assert.Equal(PlayerIndex.Three, pad);
            // Only pad Three is pressed, so asking pad One gives false.
            Assert.False(InputState.IsNewButtonPress(Buttons.Start, PlayerIndex.One));
        }

        [Fact]
        public void FadeTimerStopsAtItsEndsAndFollowsDirection()
        {
            FadeTimer timer = new FadeTimer();
            // Traced: direction 1 gives 0.3; three more steps reach 1.2, which is held at 1.
            // Direction -1 then gives 0.7, and three more steps are held at 0.
            timer.UpdateTransition(Frame, TimeSpan.FromSeconds(1), 1);
            Assert.Equal(0.3f, timer.TransitionPosition, 3);
            for (int i = 0; i < 3; i++)
            {
                timer.UpdateTransition(Frame, TimeSpan.FromSeconds(1), true);
            }
            Assert.Equal(1f, timer.TransitionPosition);

            timer.UpdateTransition(Frame, TimeSpan.FromSeconds(1), -1);
            Assert.Equal(0.7f, timer.TransitionPosition, 3);
            for (int i = 0; i < 3; i++)
            {
                timer.UpdateTransition(Frame, TimeSpan.FromSeconds(1), false);
            }
            Assert.Equal(0f, timer.TransitionPosition);

            // A pulse turns at the top and comes back down.
            for (int i = 0; i < 5; i++)
            {
                // Traced from 0: 0.3, 0.6, 0.9, then held at 1, then turning back down to 0.7.
                timer.PulseTransition(Frame, TimeSpan.FromSeconds(1));
            }
            Assert.Equal(0.7f, timer.TransitionPosition, 3);
        }

        [Fact]
        public void AppendWithoutGarbageWritesZeroAndSign()
        {
            StringBuilder text = new StringBuilder("x");
            // Zero must still write "0", and a negative number must write its minus sign.
            text.AppendWithoutGarbage(0);
            text.AppendWithoutGarbage(-305);
            Assert.Equal("x0-305", text.ToString());
        }

        [Fact]
        public void OkBoxAnswersAOnceAndGoes()
        {
            GameHelper.ControllingPlayer = PlayerIndex.One;
            SetPad(PlayerIndex.One, new Buttons[0], new[] { Buttons.A });
            MessageBoxManager manager = new MessageBoxManager();
            MessageBox box = new MessageBox("Exit", "Sure?", MessageBoxButtons.OK);
            int answers = 0;
            box.ButtonPressed += (sender, button) => { Assert.Equal(Buttons.A, button); answers++; };

            manager.AddMessageBox(box);
            manager.Update(Frame);
            // The first update does not count A as an answer; by the third update the box has
            // taken it once and closed.
            Assert.Equal(0, answers); // the press that opened it does not answer it
            manager.Update(Frame);
            manager.Update(Frame);
            Assert.Equal(1, answers);
            Assert.False(manager.isMessageDisplayed);
        }

        [Fact]
        public void OkCancelBoxAnswersB()
        {
            GameHelper.ControllingPlayer = PlayerIndex.One;
            SetPad(PlayerIndex.One, new Buttons[0], new[] { Buttons.B });
            MessageBoxManager manager = new MessageBoxManager();
            // An OK/Cancel box answers B, and it closes within two updates.
            MessageBox box = new MessageBox("Exit", "Sure?", MessageBoxButtons.OKCancel, Color.Blue);
            Buttons? answer = null;
            box.ButtonPressed += (sender, button) => answer = button;

            manager.AddMessageBox(box);
            manager.Update(Frame);
            manager.Update(Frame);
            Assert.Equal(Buttons.B, answer);
            Assert.False(manager.isMessageDisplayed);
        }

        [Fact]
        public void NoneBoxIgnoresAAndGoesWhenDeleted()
        {
            GameHelper.ControllingPlayer = PlayerIndex.One;
            SetPad(PlayerIndex.One, new Buttons[0], new[] { Buttons.A });
            MessageBoxManager manager = new MessageBoxManager();
            MessageBox box = new MessageBox("Searching", "Searching...", MessageBoxButtons.None);
            // The handler fails the test if a box without buttons ever takes a press.
            box.ButtonPressed += (sender, button) => Assert.Fail("a box without buttons took " + button);

            manager.AddMessageBox(box);
            manager.Update(Frame);
            manager.Update(Frame);
            Assert.True(manager.isMessageDisplayed);

            // Setting Delete removes the box on the next update.
            box.Delete = true;
            manager.Update(Frame);
            Assert.False(manager.isMessageDisplayed);
        }

        [Fact]
        public void ThreadSessionFiresOnceWhenDone()
        {
            TaskCompletionSource<bool> operation = new TaskCompletionSource<bool>();
            // ThreadSession polls the task on each Update; a Task is an IAsyncResult, so the event
            // passes back the task itself.
            ThreadSession session = new ThreadSession(operation.Task);
            int fired = 0;
            session.OperationCompleted += (sender, e) => { Assert.Same(operation.Task, e.AsyncResult); fired++; };

            session.Update(null);
            Assert.Equal(0, fired);
            operation.SetResult(true);
            session.Update(null);
            // A second update after completion must not fire the event again.
            session.Update(null);
            Assert.Equal(1, fired);
        }
    }
}
