/*
 * Gives a UI element hover and press feedback by tweening its scale with LeanTween. Enter grows it
 * to ScaleOver and Down shrinks it to ScalePress, each over TimeAnimation seconds. Exit and Up
 * always tween back to Vector3.one. A non-interactable Button blocks only the grow and shrink, so
 * the element can still return to normal size.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCButtonAnimation : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        private Button btn;
        public float TimeAnimation = 0.1f;
        public float ScaleOver = 1.1f;
        public float ScalePress = 0.9f;

        private void Awake()
        {
            // If there is no Button on the object, btn stays null and the interactable checks are
            // skipped, so every pointer event animates.
            btn = GetComponent<Button>();
        }

        public void OnPointerEnter(PointerEventData evt)
        {
            if (btn != null)
            {
                if (!btn.interactable)
                    return;
            }

            LeanTween.scale(gameObject, new Vector3(ScaleOver, ScaleOver, 1f), TimeAnimation);
        }

        public void OnPointerExit(PointerEventData evt)
        {
            LeanTween.scale(gameObject, Vector3.one, TimeAnimation);
        }

        public void OnPointerDown(PointerEventData evt)
        {
            if (btn != null)
            {
                if (!btn.interactable)
                    return;
            }

            LeanTween.scale(gameObject, new Vector3(ScalePress, ScalePress, 1f), TimeAnimation);
        }
        public void OnPointerUp(PointerEventData evt)
        {
            LeanTween.scale(gameObject, Vector3.one, TimeAnimation);
        }
    }
}
