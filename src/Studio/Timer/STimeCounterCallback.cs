/*
 * Callback signature for a timer counter, which receives a TimerResult when invoked.
 */
namespace Studio.Timer
{
    public delegate void STimeCounterCallback(TimerResult timerResult);
}
