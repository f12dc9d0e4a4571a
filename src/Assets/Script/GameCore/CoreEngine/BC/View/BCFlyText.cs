/*
 * Sets a Text component's string, colour and size; the component is cached in OnEnable, so SetData
 * must follow enabling.
 */
using UnityEngine;
using UnityEngine.UI;
using Studio;

public class BCFlyText : MonoBehaviour
{
    Text txtFly;

    void OnEnable()
    {

        txtFly = GetComponent<Text>();

    }

    #region Public
    public void SetData(string text, Color fontColor, int fontSize)
    {
        txtFly.text = text;
        txtFly.color = fontColor;
        txtFly.fontSize = fontSize;

    }
    #endregion
}
