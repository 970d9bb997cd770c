using System;

namespace EvveLio.Utilities
{
    class BandwidthProgressBalancer
    {
        int _progressInterval;
        int _overlapThreshold;
        DateTime _lastUpdate;
        int _lastByteLength;
        int _minByteLength;
        DateTime _startTime;

        // For stats
        public long _bytesWritten;

        private const int MAX_NIBBLE_SIZE = 2 * 1024 * 1024;  // 2M MAX

        public BandwidthProgressBalancer(int progressInterval, int overlapThreshold, int inititialByteLength, int minByteLength)
        {
            _progressInterval = progressInterval;
            _overlapThreshold = overlapThreshold;
            _lastUpdate = DateTime.Now;
            _lastByteLength = inititialByteLength;
            _minByteLength = minByteLength;
            _startTime = _lastUpdate;
            _bytesWritten = 0;
        }

        /// <summary>
        /// Returns the next chunk size so that one chunk takes about progressInterval milliseconds
        /// between progress updates.
        /// </summary>
        public int GetNextByteLength()
        {
            var timeElapsed = DateTime.Now - _lastUpdate;
            // At least 1 ms is counted, so the division below never divides by zero.
            int timeElapsedMilliSec = Math.Max(1, (int)timeElapsed.TotalMilliseconds);

            _lastUpdate = DateTime.Now;

            // Says how far away are from progress
            int timeDifference = _progressInterval - timeElapsedMilliSec;
            // Within overlapThreshold of the target interval the size stays as it is.
            if (Math.Abs(timeDifference) < _overlapThreshold)
            {
                // No need to adjust
                return _lastByteLength;
            }

            // Scales by how far off the interval was: with a 1000 ms target, 500 ms elapsed and
            // 100,000 bytes, delta is 100,000 and the size becomes 150,000 after halving.
            int nextByteLengthDelta = (int)(((float)timeDifference / (float) timeElapsedMilliSec) * _lastByteLength);

            // Ensure that change never goes up at more than double previous value.
            _lastByteLength += nextByteLengthDelta / 2;

            if (_lastByteLength < _minByteLength)
            {
                _lastByteLength = _minByteLength;
            }

            // Always clamped between minByteLength and 2 MB.
            if (_lastByteLength > MAX_NIBBLE_SIZE)
            {
                _lastByteLength = MAX_NIBBLE_SIZE;
            }

            return _lastByteLength;
        }
    }
}
