/*
 * Fills this component's fields from a string-keyed dictionary and returns itself so the call can
 * be chained; the non-battle list reads these fields to display each entry and to decide what a
 * click does.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
	public class NonBattleData : MonoBehaviour
	{
		public int ID;
		public string Name;
		public string Asset2d;
		public string StateName;
		public int NotifyType;

		public NonBattleData Parse(Dictionary<string,object> data)
		{
			ID = Utils.Get<int>(data, "id");
			Name = Utils.Get<string>(data, "name");
			Asset2d= Utils.Get<string>(data, "asset2d");
			this.StateName = Utils.Get<string>(data, "StateName");
			this.NotifyType = Utils.Get<int>(data, "NotifyType");
			return this;
		}
	}
}
