/*
 * Owns the layered StateView roots of a UI. On first access, each layer is found as the child of
 * the same name or created, and gets a StateView if it has none. Awake fills empty public
 * StateView fields of subclasses the same way, then orders the five built-in layers so System is
 * last. Update routes the Escape key to the topmost layer that is showing a view.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Studio
{
	public class ViewHelper : MonoBehaviour
	{
		StateView _main, _battle, _popup, _popupNotify, _system;

		public StateView Main { get { return GetState(ref _main, "Main"); } }

		public StateView Battle { get { return GetState(ref _battle, "Battle"); } }

		public StateView Popup { get { return GetState(ref _popup, "Popup"); } }

		public StateView PopupNotify { get { return GetState(ref _popupNotify, "PopupNotify"); } }

		public StateView System { get { return GetState(ref _system, "System"); } }

		protected virtual void Awake()
		{
			// StateView fields of a subclass (e.g. Web) left empty in the scene get their own state too
			foreach (var field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (field.FieldType == typeof(StateView) && field.GetValue(this) as StateView == null)
				{
					field.SetValue(this, CreateState(field.Name));
				}
			}
			foreach (var state in new[] { Main, Battle, Popup, PopupNotify, System })
			{
				// Sibling order sets draw order, so later layers cover earlier ones: Main, then
				// Battle, Popup, PopupNotify and finally System.
				state.transform.SetAsLastSibling();
			}
		}

		protected virtual void Start()
		{
		}

		/// <summary>
		/// Battle and System keep their views.
		/// </summary>
		public virtual void Reset()
		{
			Main.HideAll();
			Popup.HideAll();
			PopupNotify.HideAll();
		}

		public void ChangeScene(string sceneName)
		{
			SceneManager.LoadScene(sceneName);
		}

		void Update()
		{
			if (!Input.GetKeyDown(KeyCode.Escape))
			{
				return;
			}
			// Checked from the top down. The first layer with a current view takes the key even
			// when that view is not backable, so lower layers never see it.
			foreach (var state in new[] { PopupNotify, Popup, Main })
			{
				if (state.CurrentState != null)
				{
					var view = state.BackView;
					if (view != null)
					{
						view.OnBackFunction();
					}
					return;
				}
			}
		}

		StateView GetState(ref StateView state, string stateName)
		{
			if (state == null)
			{
				state = CreateState(stateName);
			}
			return state;
		}

		StateView CreateState(string stateName)
		{
			var root = transform.Find(stateName);
			if (root == null)
			{
				root = new GameObject(stateName).transform;
				root.SetParent(transform, false);
			}
			var view = root.GetComponent<StateView>();
			return view != null ? view : root.gameObject.AddComponent<StateView>();
		}
	}
}
