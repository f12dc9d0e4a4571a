/*
 * Represents one event parsed from a server dictionary: its ids, status, draw type, date range,
 * milestone list and raw reward data. Parse fills the fields and builds one milestone per
 * "details" entry, stamping each with the event's LocId. Update applies a progress payload
 * afterwards. It sorts the milestones by value and marks each one as received, active or not yet
 * reached.
 */
using System;
using System.Collections.Generic;
using Studio;

public class EventData
{
    public bool IsUpdatedData;
    public bool IsHaveGiftReceive;
    public bool IsHide;
    public int EventId;
    public int EventType;
    public string LocId;
    public List<object> Items;
    public List<object> RewardRawData;
    public EnumEventStatus Status;
    public EnumEventMileStoneDraw DrawType;
    public int DayCount;

    /// <summary>
    /// Created empty on first read; Parse appends to it without clearing, so parsing twice doubles
    /// the milestones.
    /// </summary>
    private List<EventMileStoneData> _milestones;
    public List<EventMileStoneData> MileStones
    {
        get
        {
            if (_milestones == null)
            {
                _milestones = new List<EventMileStoneData>();
            }
            return _milestones;
        }
    }

    private DateFormatData _startDate;
    public DateFormatData StartDate
    {
        get
        {
            if (_startDate == null)
            {
                _startDate = new DateFormatData();
            }
            return _startDate;
        }

        set
        {

        }
    }

    private DateFormatData _endDate;
    public DateFormatData EndDate
    {
        get
        {
            if (_endDate == null)
            {
                _endDate = new DateFormatData();
            }
            return _endDate;
        }

        set
        {

        }
    }
    public EventData()
    {

    }

    public EventData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    /// <summary>
    /// Reads ids and enums through Utils.Get. Date, day-count and details fields are optional;
    /// rewards are kept raw for callers to interpret.
    /// </summary>
    public void Parse(Dictionary<string, object> data)
    {
        EventId = Utils.Get<int>(data, "event_id");
        EventType = Utils.Get<int>(data, "type");
        Status = (EnumEventStatus)Utils.Get<int>(data, "status");
        LocId = Utils.Get<string>(data, "loc_id");
        DrawType = (EnumEventMileStoneDraw)Utils.Get<int>(data, "draw_type");

        // The date arrives as a list whose first element is read, so a present but empty list
        // throws; the lazily created object is filled in place.
        if (data.ContainsKey("startDate"))
        {
            List<object> startDates = Utils.Get<List<object>>(data, "startDate");
            StartDate.Parse(startDates[0] as Dictionary<string, object>);
        }

        if (data.ContainsKey("endDate"))
        {
            List<object> endDates = Utils.Get<List<object>>(data, "endDate");
            EndDate.Parse(endDates[0] as Dictionary<string, object>);
        }

        if (data.ContainsKey("day_count"))
        {
            DayCount = Utils.Get<int>(data, "day_count");
        }

        Items = Utils.Get<List<object>>(data, "details");
        if (Items != null)
        {
            foreach (Dictionary<string, object> item in Items)
            {
                var eventMileStone = new EventMileStoneData(item);
                // Milestones take the event's LocId, so LocId must be read before this loop.
                eventMileStone.LocId = LocId;
                MileStones.Add(eventMileStone);
            }
        }

        RewardRawData = Utils.Get<List<object>>(data, "rewards");
    }

    /// <summary>
    /// Sets IsUpdatedData, then classifies every milestone against the current point total and the
    /// list of detail ids already drawn.
    /// </summary>
    public void Update(Dictionary<string, object> data)
    {
        IsUpdatedData = true;
        int currentPoint = Utils.Get<int>(data, "current");
        List<object> raw = Utils.Get<List<object>>(data, "details");
        List<int> drawData = new List<int>();
        if (raw != null)
        {
            foreach (object item in raw)
            {
                drawData.Add(Utils.ToInt(item));
            }
        }

        // Sorting first leaves MileStones in ascending value order for callers.
        MileStones.Sort((EventMileStoneData a, EventMileStoneData b) =>
        {
            return a.MileStoneValue.CompareTo(b.MileStoneValue);
        });

        for (int i = 0; i < MileStones.Count; i++)
        {
            EventMileStoneData item = MileStones[i];
            // A drawn milestone stays Received even when its value exceeds current. For example,
            // with values 50, 100, 200, current 120 and only the first id drawn, the statuses
            // become Received, Active, None.
            if (drawData.Contains(item.EventDetailId))
            {
                item.Status = EnumMilestoneStatus.Received;
            }
            else if (item.MileStoneValue <= currentPoint)
            {
                item.Status = EnumMilestoneStatus.Active;
            }
            else
            {
                item.Status = EnumMilestoneStatus.None;

            }
        }
    }
}
