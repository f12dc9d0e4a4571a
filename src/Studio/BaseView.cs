/*
 * Base for views shown by a StateView. OnShown records the state and name, then either fades the
 * CanvasGroup in or, for a preloading view, keeps it transparent until OnPreloadComplete.
 * OnTransitionInComplete runs once the view is fully visible. Close hands the view back to its
 * StateView when it has one.
 */
using System.Collections;
using UnityEngine;

namespace Studio
{
	public class BaseView : MonoBehaviour
	{
		const float TransitionTime = 0.2f;

		// the view stays transparent after it is shown until it calls OnPreloadComplete
		public bool IsPreload;

		CanvasGroup _canvGroup;
		StateView _state;
		string _stateName;
		bool _isPreloaded, _isWaitingPreload, _isTransition;
		Coroutine _transition;

		/// <summary>
		/// Adds a CanvasGroup when the object has none, so alpha can always be set.
		/// </summary>
		public CanvasGroup CanvGroup
		{
			get
			{
				if (_canvGroup == null)
				{
					_canvGroup = GetComponent<CanvasGroup>();
					if (_canvGroup == null)
					{
						_canvGroup = gameObject.AddComponent<CanvasGroup>();
					}
				}
				return _canvGroup;
			}
		}

		protected virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
		}

		/// <summary>
		/// Unity stops coroutines when the object is disabled, so a running fade is dropped and the
		/// view is left opaque. OnTransitionInComplete is not called in that case.
		/// </summary>
		protected virtual void OnDisable()
		{
			if (_transition != null)
			{
				_transition = null;
				CanvGroup.alpha = 1;
			}
		}

		protected virtual void Update()
		{
		}

		public virtual void OnBackFunction()
		{
		}

		public virtual void OnTransitionInComplete()
		{
		}

		public void OnPreloadComplete()
		{
			// The flag stays set, so later showings of this view no longer wait for a preload.
			_isPreloaded = true;
			if (_isWaitingPreload)
			{
				_isWaitingPreload = false;
				TransitionIn();
			}
		}

		public void Close(bool isCallback = true, bool isDestroy = false)
		{
			if (_state != null)
			{
				_state.Hide(_stateName, isCallback, isDestroy);
				return;
			}
			gameObject.SetActive(false);
			if (isDestroy)
			{
				Destroy(gameObject);
			}
		}

		internal void OnShown(StateView state, string stateName, bool isTransition)
		{
			_state = state;
			_stateName = stateName;
			_isTransition = isTransition;
			// Example: with IsPreload true and no preload yet, alpha is set to 0 and no transition
			// runs until OnPreloadComplete.
			_isWaitingPreload = IsPreload && !_isPreloaded;
			if (_isWaitingPreload)
			{
				CanvGroup.alpha = 0;
				return;
			}
			TransitionIn();
		}

		void TransitionIn()
		{
			if (_transition != null)
			{
				StopCoroutine(_transition);
				_transition = null;
			}
			// An inactive view cannot run coroutines, so it is shown at once.
			if (_isTransition && isActiveAndEnabled)
			{
				_transition = StartCoroutine(FadeIn());
				return;
			}
			CanvGroup.alpha = 1;
			OnTransitionInComplete();
		}

		IEnumerator FadeIn()
		{
			// Unscaled time keeps the fade running while timeScale is 0; over 0.2 seconds, alpha
			// rises from 0 toward 1.
			for (float time = 0; time < TransitionTime; time += Time.unscaledDeltaTime)
			{
				CanvGroup.alpha = time / TransitionTime;
				yield return null;
			}
			CanvGroup.alpha = 1;
			_transition = null;
			OnTransitionInComplete();
		}
	}
}
