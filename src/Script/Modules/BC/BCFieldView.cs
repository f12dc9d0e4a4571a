/*
 * One input row of a form: the typed text, a valid icon, an invalid icon and a reason line.
 * SetStatus shows exactly one icon, and Reset hides both.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCFieldView : MonoBehaviour
    {
        public InputField InputField;
        public GameObject ValidIcon;
        public GameObject InvalidIcon;
        public Text ReasonText;

        public string GetText()
        {
            return InputField.text;
        }

        /// <summary>
        /// With isDeleteText false the typed text stays and only the verdict is cleared.
        /// </summary>
        public void Reset(bool isDeleteText)
        {
            if (isDeleteText)
            {
                InputField.text = string.Empty;
            }
            ValidIcon.SetActive(false);
            InvalidIcon.SetActive(false);
            ReasonText.text = string.Empty;
        }

        public void SetStatus(bool isValid, string reason = "")
        {
            ValidIcon.SetActive(isValid);
            InvalidIcon.SetActive(!isValid);
            // The reason is shown only for an invalid status.
            ReasonText.text = isValid ? string.Empty : reason;
        }
    }
}
