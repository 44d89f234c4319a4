/*
 * Measures elapsed time from construction with Stopwatch timestamps. When LogOnDispose is set,
 * Dispose writes the label and the elapsed milliseconds to Trace, so a using block times its own
 * body.
 */
using System;
using System.Diagnostics;

namespace Morph.DataServices.Aux.Utils.Dbg
{
    public struct ScopedTimer : IDisposable
    {
        private string _label;
        private string _format;
        private long _startTicks;

        /// <summary>
        /// Converts the tick difference to milliseconds. For example, with a Frequency of
        /// 10,000,000, a difference of 25,000 ticks gives 2.5 ms.
        /// </summary>
        public double ElapsedMS => ((Stopwatch.GetTimestamp() - _startTicks) * 1000.0) / Stopwatch.Frequency;
        public bool LogOnDispose;

        public ScopedTimer(string label, bool log = true, string format = "[{0}] {1:F3} ms") // format: label, ms
        {
            _label = label ?? "";
            _format = format ?? "[{0}] {1:F3} ms";
            _startTicks = Stopwatch.GetTimestamp();
            LogOnDispose = log;
        }

        public void Dispose()
        {
            if (!LogOnDispose) return;

            var ms = ElapsedMS;

            Trace.WriteLine(string.Format(_format, _label, ms));
        }
    }
}
