using System;
using Microsoft.Xna.Framework;

namespace LGSE.Live
{
    /// <summary>
    /// Carries the finished operation's result to the OperationCompleted handlers.
    /// </summary>
    public class OperationCompletedEventArgs : EventArgs
    {
        public OperationCompletedEventArgs(IAsyncResult asyncResult)
        {
            AsyncResult = asyncResult;
        }

        public IAsyncResult AsyncResult { get; private set; }
    }

    /// <summary>
    /// Watches an asynchronous operation from the game loop, so its completion is handled on the game
    /// thread: Update raises OperationCompleted once, on the first update after it has completed.
    /// </summary>
    public class ThreadSession
    {
        IAsyncResult asyncResult;
        bool hasCompleted;

        public event EventHandler<OperationCompletedEventArgs> OperationCompleted;

        public bool HasCompleted { get { return hasCompleted; } }

        public ThreadSession(IAsyncResult asyncResult)
        {
            this.asyncResult = asyncResult;
        }

        public void Update(Game game)
        {
            if (hasCompleted || !asyncResult.IsCompleted)
            {
                return;
            }

            hasCompleted = true;
            if (OperationCompleted != null)
            {
                OperationCompleted(this, new OperationCompletedEventArgs(asyncResult));
            }
        }
    }
}
