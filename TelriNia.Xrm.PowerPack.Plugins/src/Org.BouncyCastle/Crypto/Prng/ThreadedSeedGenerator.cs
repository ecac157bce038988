/*
 * Produces seed bytes from timing jitter. A thread-pool work item spins, incrementing a shared
 * counter, while the calling thread sleeps in 1 ms steps and samples the counter each time it has
 * moved. Each GenerateSeed call uses a new SeedGenerator, so counter and stop state never carry
 * over between calls.
 */
using System;
using System.Threading;

namespace Org.BouncyCastle.Crypto.Prng
{
    public class ThreadedSeedGenerator
	{
		public ThreadedSeedGenerator()
		{
		}

		public byte[] GenerateSeed(int numBytes, bool fast)
		{
            return new SeedGenerator().GenerateSeed(numBytes, fast);
		}

        private class SeedGenerator
        {
            /// <summary>
            /// Both fields are volatile so that the worker's increments and the caller's stop flag
            /// are seen across threads.
            /// </summary>
            private volatile int counter = 0;
            private volatile bool stop = false;

            public SeedGenerator()
            {
            }
            private void Run(object o)
            {
                while(!stop)
                {
                    counter++;
                }
            }

            public byte[] GenerateSeed(int numBytes, bool fast)
            {
                counter = 0;
                stop = false;

                byte[] result = new byte[numBytes];
                int last = 0;
                // In fast mode there is one sample per byte; otherwise there is one sample per
                // bit, so numBytes 4 needs 32 samples.
                int end = fast ? numBytes : numBytes * 8;

                ThreadPool.QueueUserWorkItem(Run);

                for (int i = 0; i < end; ++i)
                {
                    // Can't be any more random than the clock...
                    while ((counter == last)) {
                        try {
                            // Exceptions from Sleep are ignored and the wait simply repeats until
                            // the counter changes.
                            Thread.Sleep(1);
                         } catch (Exception) {
                            // ignore
                        }
                    }
 
                    last = counter;

                    if (fast)
                    {
                        result[i] = (byte)last;
                    }
                    else
                    {
                        int b1 = i / 8;
                        // Shifts the byte left and appends the sample's low bit; samples i = 0..7
                        // fill result[0], samples 8..15 fill result[1], and so on.
                        result[b1] = (byte)((result[b1] << 1) | (last & 1));
                    }
                }

                // Lets Run leave its loop; with numBytes 0 the sampling loop is skipped and the
                // worker is stopped at once.
                stop = true;

                return result;
            }

         }
    }
}
