/*
 * Describes one inventory filter: a type, a condition, a result and a list of values it compares
 * against. SetData fills it from arguments, Parse copies another filter or resets when given null,
 * and IsHaveFilter reports whether it is complete enough to apply.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Studio
{
    namespace BC
    {
        public class FilterData
        {
            #region Propertie
            public EnumFilterResult FilterResult;
            public EnumFilterType FilterType;
            public EnumFilterCondition FilterCondition;
            private List<object> _filterValues;
            #endregion
            #region Constructor
            public FilterData()
            {
            }

            public FilterData(EnumFilterType type, EnumFilterCondition condition, EnumFilterResult result, object value)
            {
                SetData(type, condition, result, value);
            }

            public FilterData(EnumFilterType type, EnumFilterCondition condition, EnumFilterResult result, List<object> values)
            {
                SetData(type, condition, result, values);
            }
            #endregion
            #region Getter Setter
            /// <summary>
            /// Lazily created; the setter stores the caller's list by reference, unlike SetData and
            /// Parse, which copy elements into the held list.
            /// </summary>
            public List<object> FilterValues
            {
                get
                {
                    if (_filterValues == null)
                    {
                        _filterValues = new List<object>();
                    }
                    return _filterValues;
                }


                set
                {
                    _filterValues = value;
                }
            }
            #endregion
            #region Method
            /// <summary>
            /// Wraps a single value as a one-element list, replacing any earlier values.
            /// </summary>
            public void SetData(EnumFilterType type, EnumFilterCondition condition, EnumFilterResult result, object value)
            {
                FilterType = type;
                FilterResult = result;
                FilterCondition = condition;
                FilterValues.Clear();
                FilterValues.Add(value);
            }

            /// <summary>
            /// Copies the elements of values, so later changes to the caller's list do not reach
            /// this filter; a null list makes AddRange throw ArgumentNullException.
            /// </summary>
            public void SetData(EnumFilterType type, EnumFilterCondition condition, EnumFilterResult result, List<object> values)
            {
                FilterType = type;
                FilterCondition = condition;
                FilterResult = result;
                FilterValues.Clear();
                FilterValues.AddRange(values);
            }

            /// <summary>
            /// A null source returns this filter to its reset state instead of throwing.
            /// </summary>
            public void Parse(FilterData data)
            {
                if(data == null)
                {
                    Reset();
                    return;
                }
                FilterResult = data.FilterResult;
                FilterType = data.FilterType;
                FilterCondition = data.FilterCondition;
                FilterValues.Clear();
                FilterValues.AddRange(data.FilterValues);
            }

            public void Reset()
            {
                FilterResult = EnumFilterResult.None;
                // Reset leaves FilterType at FilterIn rather than a None value, while result and
                // condition go to None.
                FilterType = EnumFilterType.FilterIn;
                FilterCondition = EnumFilterCondition.None;
                FilterValues.Clear();
            }

            public bool IsHaveFilter()
            {
                // True only when result and condition are both set and at least one value exists;
                // e.g. a freshly reset filter, or one with an empty value list, reports false.
                return !(FilterResult == EnumFilterResult.None || FilterCondition == EnumFilterCondition.None || FilterValues.Count <= 0);
            }
            #endregion
        }
    }
}
