/*
 * Empty component whose game object the full info view toggles for the border tab.
 */
using WELRALIX.DynamicScroller;
using UnityEngine.UI;
using UnityEngine;

namespace Studio.BC
{
    public class BCUserInfoBorderView : MonoBehaviour
    {
        void Start()
        {
        }

        void Update()
        {
        }
    }
}
