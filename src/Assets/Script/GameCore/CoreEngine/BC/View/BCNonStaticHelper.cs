using UnityEngine;
using System.Collections;
using Beebyte.Obfuscator;
using System;
using Studio;
using System.Collections.Generic;

/// <summary>
/// Static call can't start courotine so in order to doing it we use this non-static instance class to support that
/// </summary>
public class BCNonStaticHelper : MonoBehaviour
{
    static BCNonStaticHelper _inst;

    /// <summary>
    /// Created lazily on first access. DontDestroyOnLoad keeps it, and every coroutine and tween
    /// run on it, alive across scene loads. Unity's null check recreates it if it was destroyed.
    /// </summary>
    public static BCNonStaticHelper Inst
    {
        get
        {
            if (_inst == null)
            {
                GameObject obj = new GameObject("_BCNonStaticHelper");
                _inst = obj.AddComponent<BCNonStaticHelper>();

                DontDestroyOnLoad(obj);
            }

            return _inst;
        }
    }

    /// <summary>
    /// Calls the courotine.
    /// </summary>
    /// <param name="cour">Cour.</param>
    public void CallCourotine(IEnumerator cour)
    {
        StartCoroutine(cour);
    }

    /// <summary>
    /// A null object is ignored. Unity completes the destruction after the current frame's update.
    /// </summary>
    public void DestroyObject(GameObject go)
    {
        if (go != null)
        {
            UnityEngine.Object.DestroyObject(go);
        }
    }

    /// <summary>
    /// Calls the courotine.
    /// </summary>
    /// <param name="cour">Cour.</param>
    /// <param name="onCompleteAction">On complete action.</param>
    public void CallCourotine(IEnumerator cour, Action onCompleteAction)
    {
        StartCoroutine(CallCourotineHelper(cour, onCompleteAction));
    }

    /// <summary>
    /// Calls the courotine.
    /// </summary>
    /// <returns>The courotine.</returns>
    /// <param name="cour">Cour.</param>
    /// <param name="onCompleteAction">On complete action.</param>
    private IEnumerator CallCourotineHelper(IEnumerator cour, Action onCompleteAction)
    {
        yield return cour;

        if (onCompleteAction != null)
        {
            onCompleteAction();
        }
    }

    /// <summary>
    /// Instantiates the object.
    /// </summary>
    /// <returns>The object.</returns>
    /// <param name="go">Go.</param>
    public GameObject InstantiateObj(GameObject go)
    {
        return GameObject.Instantiate(go);
    }

    /// <summary>
    /// Registers the lean tween.
    /// </summary>
    /// <param name="lt">Lt.</param>
    /// <param name="onUpdateAction">On update action.</param>
    /// <param name="onCompleteAction">On complete action.</param>
    public void RegisterLeanTween(LTDescr lt, Action<float> onUpdateAction = null, Action onCompleteAction = null)
    {
        lt
           .setOnUpdate(onUpdateAction)
            .setOnComplete(onCompleteAction);
    }

    /// <summary>
    /// Registers the lean tween as object.
    /// </summary>
    /// <param name="lt">Lt.</param>
    /// <param name="onUpdateAction">On update action.</param>
    /// <param name="onCompleteAction">On complete action.</param>
    public void RegisterLeanTweenAsObject(LTDescr lt, Action<object> onUpdateAction = null, Action onCompleteAction = null)
    {
        lt
           .setOnUpdateObject(onUpdateAction)
            .setOnComplete(onCompleteAction);
    }

    /// <summary>
    /// Registers the delay call.
    /// </summary>
    /// <param name="delay">Delay.</param>
    /// <param name="onCompleteAction">On complete action.</param>
    public void RegisterDelayCall(float delay, Action onCompleteAction = null)
    {
        LeanTween.delayedCall(gameObject, delay, onCompleteAction);
    }

    /// <summary>
    /// Registers the delay call.
    /// </summary>
    /// <param name="go">Go.</param>
    /// <param name="delay">Delay.</param>
    /// <param name="onCompleteAction">On complete action.</param>
    public void RegisterDelayCall(GameObject go, float delay, Action onCompleteAction = null)
    {
        LeanTween.delayedCall(go, delay, onCompleteAction);
    }

    /// <summary>
    /// Leans the tween cancel.
    /// </summary>
    public void LeanTweenCancel()
    {
        LeanTween.cancel(gameObject);
    }

    /// <summary>
    /// Registers the lean tween seq.
    /// </summary>
    /// <returns>The lean tween seq.</returns>
    public LTSeq RegisterLeanTweenSeq()
    {
        return LeanTween.sequence();
    }

    /// <summary>
    /// Registers the lean tween seq.
    /// </summary>
    /// <param name="lt">Lt.</param>
    /// <param name="onCompleteAction">On complete action.</param>
    public void RegisterLeanTweenSeq(LTSeq lt, Action onCompleteAction = null)
    {
    }
}
