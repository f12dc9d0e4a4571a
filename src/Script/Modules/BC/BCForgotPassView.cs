/*
 * Collects an account and an email from two field views and asks the game service to send a
 * password reset. The success callback hides the loading indicator, shows a localized confirmation
 * box and closes the panel. Closing deactivates the panel and then runs OnCloseAction, which the
 * login scene sets to reopen the login view.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Studio.BC
{
public class BCForgotPassView : MonoBehaviour
{
    [HideInInspector]
    public BCFieldView FAccount;
    [HideInInspector]
    public BCFieldView FEmail;
    public System.Action OnCloseAction;

    #region Cached object
    [Header("Buttons")]
    public Button CloseButton;         //Đóng
    public Button SendButton;         // Gửi
    #endregion



    #region MonoBehavior

    void Awake()
    {
        BCUtils.AddClickListener(CloseButton, GetType().Name, OnClickClose);
        BCUtils.AddClickListener(SendButton, GetType().Name, OnClickSend);
    }

    #endregion

    #region OnClick

    public void OnClickSend()
    {
        BCGameService.Api.ForgotPassword(FAccount.GetText(), FEmail.GetText(), () =>
        {
            BCViewHelper.Api.HideLoading();
            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_DONE_SEND_FORGOT_PASSWORD"));
            OnClickClose();
        });
    }

    public void OnClickClose()
    {
        gameObject.SetActive(false);
        if (OnCloseAction != null)
        {
            OnCloseAction();
        }
    }

    #endregion
}
}
