/*
 * Shows a message in a popup, and on a close click runs the optional callback passed to Init and
 * then destroys the popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
	/// <summary>
	/// Message box
	/// </summary>
	public class BCMessageBox : MonoBehaviour
	{
		// Member variables
		////////////////////////////////////////////////////////////////////
		public Text MessageText;
		public Button CloseButton;
		private Action _onCloseClickAction;

		// Public method
		////////////////////////////////////////////////////////////////////
		public void Init(string message, Action onCloseClickAction = null)
		{
			// Kept for OnCloseButtonClick; when it is null, closing only destroys the box.
			_onCloseClickAction = onCloseClickAction;

			MessageText.text = message;
			BCUtils.AddClickListener(CloseButton, "Force Update", OnCloseButtonClick);
		}

		public void OnCloseButtonClick()
		{
			if (_onCloseClickAction != null)
			{
				_onCloseClickAction();
			}

			Destroy(gameObject);
		}
	}
}
