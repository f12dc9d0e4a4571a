/*
 * Holds the numbers and the spawned GameObject for one skill effect. DestroyEffect hands that
 * object to BCObjectPool.Api.PushSkill under EffectName.
 */
using UnityEngine;
using Studio.BC;

namespace Studio.BC
{
	public class FishSkillEffect
	{
		public int Count;
		public float Value;
		public float LifeSpanTime;
		public string EffectName;
		public GameObject EffectGo;
		public void DestroyEffect()
		{
			BCObjectPool.Api.PushSkill(EffectName,EffectGo);
		}
	}
}
