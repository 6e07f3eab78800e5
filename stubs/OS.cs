// Stand-in for Mono.Android's Android.OS: Bundle, IBinder, and a Handler that runs posted work
// later on a timer thread.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Java.Lang;

namespace Android.OS
{
    public class Bundle
    {
        private readonly Dictionary<string, bool> booleans = new Dictionary<string, bool>();

        public void PutBoolean(string key, bool value) => booleans[key] = value;

        public bool GetBoolean(string key) => booleans.TryGetValue(key, out bool value) && value;
    }

    public interface IBinder
    {
    }

    public class Handler
    {
        /// <summary>Every delay asked for since the app started, in order.</summary>
        public static readonly List<long> Delays = new List<long>();
        private static CancellationTokenSource pending = new CancellationTokenSource();

        public bool PostDelayed(IRunnable r, long delayMillis)
        {
            lock (Delays)
            {
                Delays.Add(delayMillis);
            }
            Task.Delay((int)delayMillis, pending.Token).ContinueWith(t => r.Run(), TaskContinuationOptions.OnlyOnRanToCompletion);
            return true;
        }

        // The app's process ends: what was posted never runs.
        internal static void Reset()
        {
            pending.Cancel();
            pending = new CancellationTokenSource();
            lock (Delays)
            {
                Delays.Clear();
            }
        }
    }
}
