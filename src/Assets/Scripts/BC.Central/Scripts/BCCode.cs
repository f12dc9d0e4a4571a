/*
 * Watches key presses every frame and moves through SECRET one character at a time; when the last
 * character is matched it shows the popup and starts over.
 */
using UnityEngine;

namespace Studio.BC
{
    // typing the secret word in the lobby opens the gift-code popup (BCUserGiftCodeView)
    public class BCCode : MonoBehaviour
    {
        private const string SECRET = "code";
        /// <summary>
        /// Number of SECRET characters matched so far; between frames it always stays below
        /// SECRET.Length.
        /// </summary>
        private int _index;

        private void Update()
        {
            if (!Input.anyKeyDown)
            {
                return;
            }
            if (!Input.GetKeyDown((KeyCode)SECRET[_index]))
            {
                // A wrong key restarts the match, but if that key is SECRET's first character it
                // counts as a new start, so typing c, c, o, d, e still succeeds.
                _index = Input.GetKeyDown((KeyCode)SECRET[0]) ? 1 : 0;
                return;
            }
            _index++;
            if (_index == SECRET.Length)
            {
                _index = 0;
                BCViewHelper.Api.PopupNotify.Show("GiftCodeView");
            }
        }
    }
}
