namespace Morph.Agent
{
    /// <summary>
    /// Consume / Heat functions
    /// </summary>
    public static class CpuLoad
    {
        /// <summary> 
        /// Occupies a given percentage of a CPU core.
        /// Yields asynchronously between busy periods.
        /// </summary>
        public static async Task ConsumeCPU(int percentage)
        {
            // Each cycle lasts about 100 ms: it spins for `percentage` ms, then yields the rest.
            // For example, 30 gives a 30 ms spin and a 70 ms delay. It never returns.
            var stopwatch = new System.Diagnostics.Stopwatch();
            if (percentage < 0 || percentage > 100)
                throw new ArgumentException("percentage");
            stopwatch.Start();
            while (true)
            {
                if (stopwatch.ElapsedMilliseconds > percentage)
                {
                    await Task.Delay(100 - percentage);
                    stopwatch.Reset();
                    stopwatch.Start();
                }
            }
        }

    }
}
