/*
 * Runs a callback once after a fixed delay in milliseconds, built on a System.Threading.Timer that
 * is created disarmed. Start arms it, and calling Start again before it fires restarts the delay.
 * Abort disarms it. The callback runs on a thread-pool thread, not the caller's.
 */
using System.Threading;

namespace TALVITOR.Utilities
{

    /// <summary>
    /// A Timeout timer is a one-shot timer implementation
    /// </summary>
    public class TimeoutTimer
    {
        #region Private member and constants
        private TimeoutCallback _callback;
        private Timer _timer;
        private int _timeout = 0;

        #endregion

        #region Public delegates
        public delegate void TimeoutCallback();
        #endregion

        #region Constructor
        public TimeoutTimer(int timeout, TimeoutCallback cb)
        {
            // A due time of Infinite keeps the timer from firing until Start; a period of 0 means
            // it fires once and never repeats.
            _timer = new Timer(_timer_Tick, null, Timeout.Infinite, 0);
            _timeout = timeout;
            _callback = cb;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Starts the one-shot timer
        /// </summary>
        public void Start()
        {
            _timer.Change(_timeout, 0);
        }


        /// <summary>
        /// Aborts the one-shot timer
        /// </summary>
        public void Abort()
        {
            // Only prevents a pending tick; a callback that is already running is not stopped.
            _timer.Change(Timeout.Infinite, 0);
        }
        #endregion

        #region Private methods
        private void _timer_Tick(object state)
        {
            _callback();
        }
        #endregion
    }
}
