using System;

namespace Morph.DataDrivers.RestApi
{
	/// <summary>
	/// Implements a generic exponential delay calculator with a max limit of retries.
	/// </summary>
	public class ExponentialDelayCalculator
	{
		/// <summary>
		/// Counts the first failure, so at most maxRetries - 1 delays are handed out.
		/// </summary>
		private readonly int maxRetries;
		private int retry = 0;
		private Random rnd = new Random();

		/// <summary>
		/// Creates the delay calculator.
		/// </summary>
		/// <param name="maxRetries">The max limit of repetitions after a failure.
		/// Including the first failure, so earlier.
		/// E.g., set it to 2 if you want to repeat only once the first failed attempt.</param>
		/// <exception cref="ArgumentException">When the <paramref name="maxRetries"/> is less than 1.</exception>
		public ExponentialDelayCalculator(int maxRetries)
		{
			if (maxRetries < 1)
			{
				throw new ArgumentException("Ceiling must be at least 1 (these are the rules)");
			}

			this.maxRetries = maxRetries;
		}

		/// <summary>
		/// Get maximum numbers of retries.
		/// </summary>
		public int MaxRetryCount => maxRetries;

		/// <summary>
		/// Try to calculate the next happenings.
		/// </summary>
		public bool TryCalculateNextRun(out TimeSpan delay)
		{
			// With maxRetries 6, retries 1 to 5 get a delay, and the sixth call returns false.
			// With 1, no delay is ever given.
			if (retry >= (MaxRetryCount - 1))
			{
				delay = TimeSpan.Zero;
				return false;
			}

			var time = 2;

			// The delay is 2^retry seconds plus 1 to 999 ms of jitter. Retry 3 gives 8000 ms plus
			// 1 to 999 ms, so 8.001 to 8.999 s.
			var calculated = Math.Round(Math.Pow(time, ++retry)) * 1000d + (rnd.Next(999) + 1);
			var th = TimeSpan.FromMilliseconds(calculated);
			delay = th;

			return true;
		}
	}
}
