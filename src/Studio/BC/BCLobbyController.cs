/*
 * Unity component exposing a static Api field that this class never assigns.
 */
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCLobbyController : MonoBehaviour
    {
        public static BCLobbyController Api;

    }
}
