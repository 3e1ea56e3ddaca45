/*
 * Measures elapsed time with a Stopwatch and reports it in nanoseconds or milliseconds, converting
 * raw ticks through the stopwatch frequency. Start restarts from zero, while Stop pauses and Reset
 * clears the count.
 */
using System.Diagnostics;

namespace TALVITOR.Utilities
{
    public class Chronometer
    {
        #region Private Members
        private Stopwatch _sw = new Stopwatch();
        /// <summary>
        /// Nanoseconds per tick; with a frequency of 10,000,000 ticks per second this is 100.
        /// </summary>
        private double _nanoSecsPerTick = (1000.0 * 1000 * 1000) / Stopwatch.Frequency;
        #endregion


        #region Public Properties
        public double ElapsedNanoSeconds { get { return _sw.ElapsedTicks * _nanoSecsPerTick; } }
        public double ElapsedMilliSeconds { get { return _sw.ElapsedTicks * _nanoSecsPerTick / (1000 * 1000); } }

        #endregion

        #region Constructor
        public Chronometer(bool start)
        {
            _sw = new Stopwatch();
            if (start)
                _sw.Start();
        }
        #endregion

        #region Public methods
        public void Stop()
        {
            _sw.Stop();
        }


        public void Reset()
        {
            _sw.Reset();
        }

        public void Start()
        {
            // Resetting first makes each Start measure from zero instead of adding to earlier
            // time.
            _sw.Reset();
            _sw.Start();
        }
        #endregion
    }
}
