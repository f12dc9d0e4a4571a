namespace Studio.Timer
{
    /// <summary>
    /// Holds a whole number of intervals, not the raw elapsed time.
    /// </summary>
    public class TimerResult
    {
        // seconds counted since Start
        public float Duration;
    }
}
