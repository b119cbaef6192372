/*
 * Tracks reconnection attempts. Callers set Count, and IsFinished becomes true once Count reaches
 * Attempts. CurrentDelay gives the wait before the next try: FirstDelay (500) when Count is 0,
 * then Timeout while the last delay is at most Timeout.
 */
namespace Controllers
{
    public class RestoreParams
    {
        private int _lastDelay;

        public int Count { set; get; }
        public int Timeout { set; get; }
        public int Attempts { set; get; }
        public int FirstDelay { get; set; }

        public bool IsFinished { get { return Attempts <= Count; } }

        public RestoreParams()
        {
            FirstDelay = 500;
        }

        public void Reset()
        {
            Timeout = 6000;
            Attempts = 12;
        }

        public int CurrentDelay
        {
            get
            {
                if (Count == 0)
                {
                    _lastDelay = FirstDelay;
                    return FirstDelay;
                }
                
                if (_lastDelay <= Timeout)
                {
                    return Timeout;
                }

                // Only a FirstDelay above Timeout is halved, and each read halves it again; for
                // example, FirstDelay 20000 with Timeout 6000 gives 20000, then 10000, then 6000.
                _lastDelay /= 2;
                if (_lastDelay <= Timeout)
                {
                    return Timeout;
                }
                return _lastDelay;
            }
        }
    }
}
