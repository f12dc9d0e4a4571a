/// <summary>
/// Data cho Login Daily
/// </summary>
public class DailyLoginData
{
    public EventMileStoneData BaseData;

    public int NextDayReceipt;

    /// <summary>
    /// Player's login day count, or 0 for the last milestone; fills CompleteLine up to
    /// NextDayReceipt.
    /// </summary>
    public int DayReceiptPernalty;

    public float LineLengthPerDay;

    public DailyLoginData Parse(EventMileStoneData data)
    {
        BaseData = data;
        return this;
    }
}
