/*
 * Shows a message box with confirm and close buttons. Init sets the text and stores two optional
 * callbacks. Each button handler runs its callback, if one was given, and then destroys the whole
 * box, so the box answers only once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCConfirmBox : MonoBehaviour 
    {
        public Text MessageText;

        private Action _onConfirmAction;
        private Action _onCLoseAction;

        public void Init(string message, Action onConfirmAction = null, Action onCloseAction = null)
        { 
            _onConfirmAction = onConfirmAction;
            _onCLoseAction = onCloseAction;
            MessageText.text = message; 
        }

        public void OnConfirmButtonOnClick()
        {
            // Both callbacks may be null; the button then only closes the box.
            if(_onConfirmAction != null)
            {
                _onConfirmAction();
            }
            Destroy(gameObject);
        }

        public void OnCloseButtonOnClick()
        {
            if(_onCLoseAction != null)
            {
                _onCLoseAction();
            }
            Destroy(gameObject);
        }
    }
}
