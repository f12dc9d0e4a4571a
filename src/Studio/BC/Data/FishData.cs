/*
 * Parses fish and fish-path definitions from dictionaries and answers lookups by kind for
 * animation frames, effect placement, size, gold and collider shape. FishData.Parse indexes each
 * entry of the "data" list by its integer kind, and its getters read those raw dictionaries,
 * turning "x:y:z" strings into Vector3 values. FishPathData.Parse builds one FishPathChild for
 * each entry, keyed by a string kind. Each Parse must run before its getters, because they read
 * Data without a null check.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Studio.BC
{
	public class FishData
	{
		/// <summary>
		/// Raw entry dictionaries keyed by the integer "kind" field; stays null until Parse
		/// succeeds.
		/// </summary>
		public Dictionary<int, Dictionary<string, object>> Data;

		public FishData()
		{
		}
		#region Use
		/// <summary>
		/// A null or empty input returns null and leaves Data untouched. Otherwise Data is
		/// replaced, and a kind that appears twice makes Dictionary.Add throw ArgumentException.
		/// </summary>
		public FishData Parse(Dictionary<string, object> dic)
		{
			if (Utils.IsDicNullOrEmpty(dic, string.Empty))
				return null;
			
			
			Data = new Dictionary<int, Dictionary<string, object>>();
			var list = Utils.Get<List<object>>(dic, "data");
			foreach (Dictionary<string, object> item in list)
			{
				int kind = Utils.Get<int>(item, "kind");

				Data.Add(kind, item);
			}

			return this;
		}

		/// <summary>
		/// Maps each anim_name in the kind's "property" list to its start and end times. An unknown
		/// kind gives an empty dictionary, and an anim_name repeated within one kind throws.
		/// </summary>
		public Dictionary<string, FrameInfo> GetFishDataFromKind(int kind)
		{
			var returnDic = new Dictionary<string, FrameInfo>();
			if (Data.ContainsKey(kind))
			{
				
				var proList = Utils.Get<List<object>>(Data[kind], "property");
				foreach (Dictionary<string, object> item in proList)
				{
					string anim_name = Utils.Get<string>(item, "anim_name");
					float start = Utils.Get<float>(item, "start_time");
					float end = Utils.Get<float>(item, "end_time");

                    returnDic.Add(anim_name, new FrameInfo{Start = start, End = end});
				}
			}

			return returnDic;
		}

		/// <summary>
		/// Starts from zero scale, zero position and identity rotation, and overwrites scale and
		/// position only when their keys exist. GetSlowStats and GetCrownStats follow the same
		/// pattern with their own keys.
		/// </summary>
		public EffectStats GetFreezeStats(int kind)
		{
			var getValues = new string[2];
			var eff = new EffectStats(Vector3.zero, Vector3.zero, Quaternion.identity);
			if (Data.ContainsKey(kind) && Data[kind].ContainsKey("scale_freeze"))
			{
				getValues[0] = Utils.Get<string>(Data[kind], "scale_freeze");
				eff.Scale = StringConverter(getValues[0]);
			}

			if (Data.ContainsKey(kind) && Data[kind].ContainsKey("pos_freeze"))
			{
				getValues[1] = Utils.Get<string>(Data[kind], "pos_freeze");
				eff.Pos = StringConverter(getValues[1]);
			}

			return eff;
		}

		public EffectStats GetSlowStats(int kind)
		{
			var getValues = new string[2];
			var eff = new EffectStats(Vector3.zero, Vector3.zero, Quaternion.identity);
            if (Data.ContainsKey(kind) && Data[kind].ContainsKey("scale_slow"))
			{
				getValues[0] = Utils.Get<string>(Data[kind], "scale_slow");
				eff.Scale = StringConverter(getValues[0]);
			}

			if (Data.ContainsKey(kind) && Data[kind].ContainsKey("pos_slow"))
			{
				getValues[1] = Utils.Get<string>(Data[kind], "pos_slow");
				eff.Pos = StringConverter(getValues[1]);
			}

			return eff;
		}

		public EffectStats GetCrownStats(int kind)
		{
			var getValues = new string[2];
            var eff = new EffectStats(Vector3.zero, Vector3.zero, Quaternion.identity);

            // Crown keys put the word "crown" first, unlike the freeze and slow keys, which put it
            // last.
            if (Data.ContainsKey(kind) && Data[kind].ContainsKey("crown_scale"))
            {
                getValues[0] = Utils.Get<string>(Data[kind], "crown_scale");
				eff.Scale = StringConverter(getValues[0]);
			}

            if (Data.ContainsKey(kind) && Data[kind].ContainsKey("crown_pos"))
            {
                getValues[1] = Utils.Get<string>(Data[kind], "crown_pos");
                eff.Pos = StringConverter(getValues[1]);
            }

			return eff;
		}

		/// <summary>
		/// An unknown kind falls back to FISH_SIZE.SMALL; a known kind casts its stored int to the
		/// enum.
		/// </summary>
		public FISH_SIZE GetFishSize(int kind)
		{
            if (Data.ContainsKey(kind))
            {
                return (FISH_SIZE)Utils.Get<int>(Data[kind], "size");
            }

            return FISH_SIZE.SMALL;
		}

		/// <summary>
		/// Returns 0 when the kind or its "gold" key is missing.
		/// </summary>
		public int GetFishGold(int kind)
		{
            if (Data.ContainsKey(kind) && Data[kind].ContainsKey("gold"))
            {
                return Utils.Get<int>(Data[kind], "gold");
            }

			return 0;
		}

		public Vector3 GetColSize(int kind)
		{
            if (Data.ContainsKey(kind) && Data[kind].ContainsKey("col_size"))
            {
                // Collider strings go through Utils.ToVector3 rather than the local
                // StringConverter.
                return Utils.ToVector3(Utils.Get<string>(Data[kind], "col_size"));
            }

            return Vector3.zero;
		}

		public Vector3 GetColCenter(int kind)
		{
            if (Data.ContainsKey(kind) && Data[kind].ContainsKey("col_center"))
            {
                return Utils.ToVector3(Utils.Get<string>(Data[kind], "col_center"));
            }

            return Vector3.zero;
		}
		#endregion

		/// <summary>
		/// Splits on ':' and needs at least three parts, otherwise it returns Vector3.zero; parts
		/// after the third are ignored. Invariant culture makes "0.8:1.5:0" parse to (0.8, 1.5, 0)
		/// whatever the device locale. A part that is not numeric makes float.Parse throw
		/// FormatException.
		/// </summary>
		private Vector3 StringConverter(string input)
		{
			string[] splited = input.Split(':');
			var eff = Vector3.zero;
			if (splited.Length > 2)
			{
				eff = new Vector3(float.Parse(splited[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(splited[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(splited[2], System.Globalization.CultureInfo.InvariantCulture));
			}

			return eff;
		}
	}

	[System.Serializable]
	public class FrameInfo
	{
		public string AnimName;
		public float Start;
		public float End;

		/// <summary>
		/// Length of the frame range, for example End 1.2 minus Start 0.4 gives 0.8.
		/// </summary>
		public float GetDistance()
		{
			return End - Start;
		}
	}

	public class FishPathChild
	{
		public bool IsLeft;
		public List<FrameInfo> FunList;
		public bool IsSpecial;
		public Vector3 PathStartPos;
		public Vector3 PathScale;
		public float FishScalePerUnit;
		public float FishMinScale;
		public float FishMaxScale;
		public int FishNum;

		public FishPathChild()
		{
		}

		/// <summary>
		/// Null or empty input returns null. The "isLeft" and "special" ints become bools through
		/// Utils.ToBool. FunList is created only when "property" exists, so it may stay null.
		/// </summary>
		public FishPathChild Parse(Dictionary<string, object> dic)
		{
			if (Utils.IsDicNullOrEmpty(dic))
				return null;

			IsLeft = Utils.ToBool(Utils.Get<int>(dic, "isLeft"));
			IsSpecial = Utils.ToBool(Utils.Get<int>(dic, "special"));
			if (dic.ContainsKey("property"))
			{
				FunList = new List<FrameInfo>();
				List<object> datalist = Utils.Get<List<object> >(dic, "property");
				foreach (Dictionary<string, object> data in datalist)
				{
					FunList.Add(new FrameInfo
					{
						AnimName = Utils.Get<string>(data, "anim_name"),
						Start = Utils.Get<float>(data, "start_time"),
						End = Utils.Get<float>(data, "end_time")
					});
				}
			}

			if (dic.ContainsKey("path_start_pos"))
			{
				PathStartPos = Utils.ToVector3(Utils.Get<string>(dic, "path_start_pos"));
			}
			else
			{
				PathStartPos = Vector3.zero;
			}

			if (dic.ContainsKey("path_scale"))
			{
				PathScale = Utils.ToVector3(Utils.Get<string>(dic, "path_scale"));
			}
			else
			{
				// With no "path_scale" key the scale defaults to one, which leaves the path
				// unscaled.
				PathScale = Vector3.one;
			}

			FishScalePerUnit = Utils.Get<float>(dic, "fish_scale_per_unit");
			FishMinScale = Utils.Get<float>(dic, "fish_min_scale");
			FishMaxScale = Utils.Get<float>(dic, "fish_max_scale");
			FishNum = Utils.Get<int>(dic, "fish_num");
			return this;
		}
	}

	public class FishPathData
	{
		public Dictionary<string, FishPathChild> Data;

		public FishPathData()
		{
		}

		/// <summary>
		/// Null or empty input returns null. When a kind appears more than once, the first entry is
		/// kept and later ones are parsed but discarded. An entry whose own Parse returns null is
		/// stored as null.
		/// </summary>
		public FishPathData Parse(Dictionary<string, object> dic)
		{
			if (Utils.IsDicNullOrEmpty(dic))
				return null;
			
			Data = new Dictionary<string, FishPathChild>();
			var list = Utils.Get<List<object>>(dic, "data");
			foreach (Dictionary<string, object> item in list)
			{
				string kind = Utils.Get<string>(item, "kind");
				FishPathChild f = new FishPathChild().Parse(item);
				if (!Data.ContainsKey(kind))
				{
					Data.Add(kind, f);
				}
			}

			return this;
		}

		/// <summary>
		/// Returns null for an unknown kind rather than throwing.
		/// </summary>
		public FishPathChild GetFishPathFromKind(string kind)
		{
			if (!Data.ContainsKey(kind))
			{
				return null;
			}
			return Data[kind];
		}

		public Vector3 GetPathStartPos(string kind)
        {
            if (Data.ContainsKey(kind))
            {
                return Data[kind].PathStartPos;
            }
            return Vector3.zero;
		}

		/// <summary>
		/// An unknown kind yields Vector3.zero.
		/// </summary>
		public Vector3 GetPathScale(string kind)
		{
			if (Data.ContainsKey(kind))
			{
				return Data[kind].PathScale;
			}
			return Vector3.zero;
		}
	}

	public class EffectStats
	{
		public Vector3 Scale;
		public Vector3 Pos;
		public Quaternion Rotation;

		/// <summary>
		/// A null rotation becomes Quaternion.identity.
		/// </summary>
		public EffectStats(Vector3 scale, Vector3 pos, Quaternion? rotation)
		{
			Scale = scale;
			Pos = pos;
			Rotation = rotation.HasValue ? rotation.Value : Quaternion.identity;
		}

		public EffectStats()
		{
			Scale = Vector3.zero;
			Pos = Vector3.zero;
			Rotation = Quaternion.identity;
		}
	}
}
