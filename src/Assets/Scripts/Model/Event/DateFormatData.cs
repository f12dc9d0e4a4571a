/*
 * Holds a date string and a time string taken from the "date" and "time" keys of a parsed
 * dictionary, with no conversion into any date or time type.
 */
using System.Collections.Generic;
using UnityEngine;

public class DateFormatData
{
    #region Constructor
    public DateFormatData()
    {
        
    }

    public DateFormatData(Dictionary<string, object> data)
    {
        Date = Utils.Get<string>(data, "date");
        Time = Utils.Get<string>(data, "time");
    }
    #endregion

    #region Getter/Setter
    public string Date { get; set; }

    public string Time { get; set; }
    #endregion

    #region Methods
    /// <summary>
    /// Refills an existing instance the same way as the dictionary constructor, overwriting both
    /// values.
    /// </summary>
    public void Parse(Dictionary<string, object> data)
    {
        Date = Utils.Get<string>(data, "date");
        Time = Utils.Get<string>(data, "time");
    }
    #endregion
}
