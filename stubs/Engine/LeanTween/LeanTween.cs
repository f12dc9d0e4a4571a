// Stand-in for LeanTween (Dented Pixel tweening library, global namespace): LeanTween, LTDescr, LTSeq, LeanTweenType.
// Tweens are stepped once a frame by Time.deltaTime from a hidden MonoBehaviour on a DontDestroyOnLoad GameObject ("~LeanTween")
// created on first use, so the engine's frame loop drives them. It runs a per-frame coroutine rather than an Update() because the
// engine stand-in sends Unity messages only to behaviours outside its own assembly. A tween whose GameObject was destroyed is dropped.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType { notUsed, linear, easeInBack, easeOutBack, easeInOutCirc, easeOutBounce }

public class LTDescr
{
	internal enum Kind { Value, DelayedCall, Move, MoveLocal, MoveLocalY, Scale }

	public int id { get; internal set; }
	public float time;
	public float delay;

	internal float passed;
	internal Vector3 from, to;
	internal GameObject gameObject;
	internal LeanTweenType tweenType = LeanTweenType.linear;
	internal Kind kind;
	internal bool hasGameObject, started, keepZ, destroyOnComplete, done;
	internal Action onComplete;
	internal Action<float> onUpdateFloat;
	internal Action<object> onUpdateObject;

	public LTDescr setEase(LeanTweenType easeType) { tweenType = easeType; return this; }
	public LTDescr setEaseOutBounce() { tweenType = LeanTweenType.easeOutBounce; return this; }
	public LTDescr setDelay(float delay) { this.delay = delay; return this; }
	public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
	public LTDescr setOnUpdate(Action<float> onUpdate) { onUpdateFloat = onUpdate; return this; }
	public LTDescr setOnUpdateObject(Action<object> onUpdate) { onUpdateObject = onUpdate; return this; }
	public LTDescr setDestroyOnComplete(bool doesDestroy) { destroyOnComplete = doesDestroy; return this; }

	// Advances by dt; returns false once the tween is over (completed, cancelled or its object destroyed).
	internal bool Step(float dt)
	{
		if (done) return false;
		if (hasGameObject && gameObject == null) { done = true; return false; }
		passed += dt;
		if (passed < delay) return true;
		if (!started) { started = true; Begin(); }
		float t = time <= 0f ? 1f : Mathf.Clamp01((passed - delay) / time);
		Apply(Ease(tweenType, t));
		if (t < 1f) return true;
		done = true;
		if (onComplete != null) onComplete();
		if (destroyOnComplete && hasGameObject && gameObject != null) UnityEngine.Object.Destroy(gameObject);
		return false;
	}

	private void Begin()
	{
		var tr = hasGameObject ? gameObject.transform : null;
		switch (kind)
		{
			case Kind.Move: from = tr.position; if (keepZ) to.z = from.z; break;
			case Kind.MoveLocal: from = tr.localPosition; break;
			case Kind.MoveLocalY: from = new Vector3(tr.localPosition.y, 0f, 0f); break;
			case Kind.Scale: from = tr.localScale; break;
		}
	}

	private void Apply(float e)
	{
		var v = new Vector3(from.x + (to.x - from.x) * e, from.y + (to.y - from.y) * e, from.z + (to.z - from.z) * e);
		var tr = hasGameObject ? gameObject.transform : null;
		object boxed = v;
		switch (kind)
		{
			case Kind.DelayedCall: return;
			case Kind.Value: boxed = v.x; break;
			case Kind.Move: tr.position = v; break;
			case Kind.MoveLocal: tr.localPosition = v; break;
			case Kind.MoveLocalY: var lp = tr.localPosition; lp.y = v.x; tr.localPosition = lp; boxed = v.x; break;
			case Kind.Scale: tr.localScale = v; break;
		}
		if (onUpdateFloat != null) onUpdateFloat(boxed is float f ? f : e);
		if (onUpdateObject != null) onUpdateObject(boxed);
	}

	internal static float Ease(LeanTweenType type, float t)
	{
		const float s = 1.70158f;
		switch (type)
		{
			case LeanTweenType.easeInBack: return t * t * ((s + 1f) * t - s);
			case LeanTweenType.easeOutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
			case LeanTweenType.easeInOutCirc:
				return t < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f : (Mathf.Sqrt(1f - (-2f * t + 2f) * (-2f * t + 2f)) + 1f) / 2f;
			case LeanTweenType.easeOutBounce:
				const float n = 7.5625f, d = 2.75f;
				if (t < 1f / d) return n * t * t;
				if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
				if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
				t -= 2.625f / d; return n * t * t + 0.984375f;
			default: return t;
		}
	}
}

public class LTSeq
{
	internal readonly List<LTDescr> tweens = new List<LTDescr>();
	internal float totalDelay;
	public int id { get; internal set; }
	// the first appended tween, as in LeanTween
	public LTDescr tween { get { return tweens.Count > 0 ? tweens[0] : null; } }

	// Appended tweens run one after another: each starts when the ones before it have ended.
	public LTSeq append(LTDescr tween)
	{
		tween.delay = totalDelay;
		totalDelay += tween.time;
		tweens.Add(tween);
		return this;
	}
}

public static class LeanTween
{
	private sealed class Runner : MonoBehaviour
	{
		internal IEnumerator EveryFrame()
		{
			while (true)
			{
				yield return null;
				LeanTween.update(Time.deltaTime);
			}
		}
	}

	private static readonly List<LTDescr> tweens = new List<LTDescr>();
	private static int lastId = 1 << 16; // ids sit above 65535 like LeanTween's (index | counter << 16)
	private static Runner runner;

	private static void EnsureRunner()
	{
		if (runner != null) return;
		if (!ReferenceEquals(runner, null)) tweens.Clear(); // the runner was destroyed with the world (engine reset): its tweens go too
		var go = new GameObject("~LeanTween");
		UnityEngine.Object.DontDestroyOnLoad(go);
		runner = go.AddComponent<Runner>();
		runner.StartCoroutine(runner.EveryFrame());
	}

	private static LTDescr Push(LTDescr.Kind kind, GameObject go, Vector3 to, float time)
	{
		EnsureRunner();
		var d = new LTDescr { id = ++lastId, kind = kind, gameObject = go, hasGameObject = go != null, to = to, time = time };
		tweens.Add(d);
		return d;
	}

	// Steps every tween by dt seconds (called once a frame by the hidden runner).
	private static void update(float dt)
	{
		foreach (var d in tweens.ToArray())
			if (!d.Step(dt)) tweens.Remove(d);
	}

	public static LTDescr move(GameObject gameObject, Vector3 to, float time) { return Push(LTDescr.Kind.Move, gameObject, to, time); }
	public static LTDescr move(GameObject gameObject, Vector2 to, float time)
	{
		var d = Push(LTDescr.Kind.Move, gameObject, new Vector3(to.x, to.y, 0f), time);
		d.keepZ = true;
		return d;
	}
	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) { return Push(LTDescr.Kind.MoveLocal, gameObject, to, time); }
	public static LTDescr moveLocalY(GameObject gameObject, float to, float time) { return Push(LTDescr.Kind.MoveLocalY, gameObject, new Vector3(to, 0f, 0f), time); }
	public static LTDescr scale(GameObject gameObject, Vector3 to, float time) { return Push(LTDescr.Kind.Scale, gameObject, to, time); }

	public static LTDescr value(float from, float to, float time) { return value(null, null, from, to, time); }
	public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
	{
		var d = Push(LTDescr.Kind.Value, gameObject, new Vector3(to, 0f, 0f), time);
		d.from = new Vector3(from, 0f, 0f);
		d.onUpdateFloat = callOnUpdate;
		return d;
	}

	public static LTDescr delayedCall(float delayTime, Action callback) { return delayedCall(null, delayTime, callback); }
	public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
	{
		return Push(LTDescr.Kind.DelayedCall, gameObject, Vector3.zero, delayTime).setOnComplete(callback);
	}

	public static LTSeq sequence(bool initSequence = true) { return new LTSeq { id = ++lastId }; }

	// The live tween with that id, else null.
	public static LTDescr descr(int uniqueId)
	{
		foreach (var d in tweens) if (d.id == uniqueId && !d.done) return d;
		return null;
	}

	// Stops the tween with that id without completing it. A sequence's id stops nothing: in LeanTween it reaches only the
	// sequence's empty tail step, so the appended tweens run on (the game's LeantweenController relies on that).
	public static void cancel(int uniqueId)
	{
		foreach (var d in tweens) if (d.id == uniqueId) d.done = true;
		tweens.RemoveAll(d => d.done);
	}

	public static void cancel(GameObject gameObject)
	{
		foreach (var d in tweens) if (d.hasGameObject && ReferenceEquals(d.gameObject, gameObject)) d.done = true;
		tweens.RemoveAll(d => d.done);
	}
}
