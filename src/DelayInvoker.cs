using System;
using System.Windows;
using System.Windows.Threading;

namespace WindowsUI
{
    /// <summary>
    /// Runs an action once typing has paused: each ResetDelay restarts the timer. While
    /// DelayPredicate is set and false, ResetDelay runs the action at once.
    /// </summary>
    public class DelayInvoker
    {
        private static readonly TimeSpan kDelay = TimeSpan.FromMilliseconds(500);

        private readonly Action mAction;
        private readonly DispatcherTimer mTimer;

        public Func<bool> DelayPredicate { get; set; }

        public DelayInvoker(Action action, Window owner)
        {
            mAction = action;
            mTimer = new DispatcherTimer(DispatcherPriority.Input, owner.Dispatcher) { Interval = kDelay };
            mTimer.Tick += (sender, e) => { mTimer.Stop(); mAction(); };
            owner.Closed += (sender, e) => mTimer.Stop();
        }

        public void ResetDelay()
        {
            mTimer.Stop();
            if (DelayPredicate != null && !DelayPredicate())
                mAction();
            else
                mTimer.Start();
        }
    }
}
