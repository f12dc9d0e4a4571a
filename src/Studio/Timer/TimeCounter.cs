/*
 * Runs its counting coroutine on the shared SCoroutineRunner, so counting survives scene loads
 * until Stop is called. Init stops any run and sets the interval, callback and repeat mode. Start
 * resets the reported duration and begins again. The same TimerResult object is passed to every
 * callback and changed afterwards.
 */
using System.Collections;
using UnityEngine;

namespace Studio.Timer
{
    // Calls back every interval seconds of game time (once only when not repeating), with the time counted so far
    public class TimeCounter
    {
        float _interval;
        bool _isRepeat;
        STimeCounterCallback _callback;
        Coroutine _routine;
        readonly TimerResult _result = new TimerResult();

        public bool IsRunning { get; private set; }

        public void Init(float interval, STimeCounterCallback callback, bool isRepeat)
        {
            Stop();
            // An interval of 0 or less becomes 0.001 s, so the catch-up loop always moves forward.
            _interval = Mathf.Max(interval, 0.001f);
            _callback = callback;
            _isRepeat = isRepeat;
        }

        public void Start()
        {
            Stop();
            // Duration counts whole intervals, not raw elapsed time.
            _result.Duration = 0f;
            IsRunning = true;
            _routine = SCoroutineRunner.Api.StartCoroutine(Count());
        }

        public void Stop()
        {
            IsRunning = false;
            if (_routine != null)
            {
                SCoroutineRunner.Api.StopCoroutine(_routine);
                _routine = null;
            }
        }

        IEnumerator Count()
        {
            float elapsed = 0f;
            while (IsRunning)
            {
                yield return null;
                elapsed += Time.deltaTime;
                // Catches up after a long frame. With interval 1 and a 2.5 s frame, the callback
                // fires twice, with Duration 1 and then 2, and the remaining 0.5 s carries over.
                while (IsRunning && elapsed >= _result.Duration + _interval)
                {
                    _result.Duration += _interval;
                    if (!_isRepeat)
                    {
                        // A one-shot run ends itself here, so both loops exit after this callback.
                        IsRunning = false;
                        _routine = null;
                    }
                    if (_callback != null)
                    {
                        _callback(_result);
                    }
                }
            }
        }
    }
}
