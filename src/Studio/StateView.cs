/*
 * Manages the named views under one parent. Each view is a GameObject, either instantiated from a
 * Resources prefab of that name or handed in, and registered in _views. _shown keeps the order in
 * which views were opened, so the last one still active is the current state. Show can first hide
 * every other view; Open then replaces any different object under the same name, activates the new
 * one above its siblings, and notifies its BaseView and the caller. Hide deactivates a view,
 * destroys it when asked or when it was registered that way, and fires its one-time hide callback
 * only if it was visible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Studio
{
	public class StateView : MonoBehaviour
	{
		class View
		{
			public GameObject Go;
			public Action OnHideCompleted;
			public bool IsBackable;
			public bool IsDestroyOnHide;
		}

		readonly Dictionary<string, View> _views = new Dictionary<string, View>();
		readonly List<string> _shown = new List<string>();

		public string CurrentState
		{
			get
			{
				// Entries whose view was removed, destroyed or deactivated elsewhere are pruned
				// first, so reading this getter also cleans the list.
				_shown.RemoveAll(name => { View view; return !_views.TryGetValue(name, out view) || view.Go == null || !view.Go.activeSelf; });
				return _shown.Count > 0 ? _shown[_shown.Count - 1] : null;
			}
		}

		internal BaseView BackView
		{
			get
			{
				var current = CurrentState;
				// CurrentState only returns names still in _views, so the indexer cannot miss. A
				// view registered with isBackable false gives null.
				return current != null && _views[current].IsBackable ? _views[current].Go.GetComponent<BaseView>() : null;
			}
		}

		public void Show(string name, Action<GameObject> onShowCompleted = null, bool isHideOthers = true, Action onHideCompleted = null, bool isTransition = true, bool isBackable = true, bool isDestroyOnHide = false)
		{
			if (isHideOthers)
			{
				HideOthers(name);
			}
			View view;
			// A registered object that was destroyed compares equal to null, so its prefab is
			// loaded again.
			GameObject go = _views.TryGetValue(name, out view) ? view.Go : null;
			if (go == null)
			{
				var prefab = Resources.Load<GameObject>(name);
				if (prefab == null)
				{
					DebugX.LogError("StateView " + this.name + ": no view prefab " + name);
					return;
				}
				go = Instantiate(prefab, transform);
				// Renamed to the key, dropping Unity's "(Clone)" suffix, so lookups by the
				// object's name match the registration.
				go.name = name;
			}
			Open(name, go, onShowCompleted, onHideCompleted, isTransition, isBackable, isDestroyOnHide);
		}

		public void Show(GameObject go, Action<GameObject> onShowCompleted = null, bool isHideOthers = true, Action onHideCompleted = null, bool isTransition = true, bool isBackable = true, bool isDestroyOnHide = false)
		{
			if (isHideOthers)
			{
				HideOthers(go.name);
			}
			// worldPositionStays false keeps the object's local layout under its new parent.
			go.transform.SetParent(transform, false);
			Open(go.name, go, onShowCompleted, onHideCompleted, isTransition, isBackable, isDestroyOnHide);
		}

		public void Hide(string name, bool isCallback = true, bool isDestroy = false)
		{
			View view;
			if (!_views.TryGetValue(name, out view))
			{
				return;
			}
			_shown.Remove(name);
			// Read before deactivating, so the callback fires only for a view that was actually
			// visible.
			bool wasShown = view.Go != null && view.Go.activeSelf;
			if (view.Go != null)
			{
				view.Go.SetActive(false);
			}
			// An entry whose object is already destroyed is removed from the registry as well.
			if (view.Go == null || isDestroy || view.IsDestroyOnHide)
			{
				DestroyState(name);
			}
			// Cleared before the call, so each registered callback fires at most once, even if it
			// re-enters Hide.
			var onHideCompleted = view.OnHideCompleted;
			view.OnHideCompleted = null;
			if (isCallback && wasShown && onHideCompleted != null)
			{
				onHideCompleted();
			}
		}

		public void Hide(bool isCallback = true, bool isDestroy = false)
		{
			// Iterates over a copy of the keys, because Hide can remove entries during the loop.
			foreach (var name in new List<string>(_views.Keys))
			{
				Hide(name, isCallback, isDestroy);
			}
		}

		public void HideAll()
		{
			// Hides every view without callbacks. Views registered with isDestroyOnHide are still
			// destroyed.
			Hide(false, false);
		}

		public void DestroyState(string name)
		{
			View view;
			if (!_views.TryGetValue(name, out view))
			{
				return;
			}
			_views.Remove(name);
			_shown.Remove(name);
			if (view.Go != null)
			{
				Destroy(view.Go);
			}
		}

		void HideOthers(string name)
		{
			foreach (var other in new List<string>(_views.Keys))
			{
				if (other != name)
				{
					Hide(other);
				}
			}
		}

		void Open(string name, GameObject go, Action<GameObject> onShowCompleted, Action onHideCompleted, bool isTransition, bool isBackable, bool isDestroyOnHide)
		{
			View old;
			// Reopening a name with a different object destroys the old object, while reopening
			// the same object keeps it.
			if (_views.TryGetValue(name, out old) && old.Go != null && old.Go != go)
			{
				Destroy(old.Go);
			}
			// The registration is rebuilt on every open, so the flags and hide callback from an
			// earlier Show are replaced.
			_views[name] = new View { Go = go, OnHideCompleted = onHideCompleted, IsBackable = isBackable, IsDestroyOnHide = isDestroyOnHide };
			// Remove followed by Add moves the name to the end, which makes it the CurrentState.
			_shown.Remove(name);
			_shown.Add(name);
			go.SetActive(true);
			go.transform.SetAsLastSibling();
			var baseView = go.GetComponent<BaseView>();
			if (baseView != null)
			{
				baseView.OnShown(this, name, isTransition);
			}
			if (onShowCompleted != null)
			{
				onShowCompleted(go);
			}
		}
	}
}
