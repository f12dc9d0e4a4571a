/*
 * A login panel that turns button clicks into game-service logins: account and password, Facebook,
 * or device quick play. Register and forgot-password clicks only invoke callbacks set by the
 * owner, so panel switching happens outside this class. Each time the panel is enabled, it either
 * shows the terms popup and stops, or, once the agreement key exists, prefills the fields from a
 * saved one-time login entry that it then deletes.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using static Facebook.Unity.FB;

namespace Studio.BC
{
public class BCLoginView : MonoBehaviour
{
    public InputField inputAccount;
    public InputField inputPass;
    public Text txtError;
    public Action OnRegisterAction;
    public Action OnForgotPassAction;

    #region Cached object
    [Header("Buttons")]
    public Button ForgorPassButton;        //  Quên mật khẩu
    public Button LoginButton;             //  Đăng nhập
    public Button RegisterButton;          //  Đăng ký
    public Button LoginFacebookButton;     //  Đăng nhập Facebook
    public Button QuickPlayButton;         //  Chơi thử
    public Button CloseButton;
    #endregion

    #region MonoBehavior

    void OnEnable()
    {
        txtError.gameObject.SetActive(false);
        bool hasAgreement = ObscuredPrefs.HasKey("condition_and_agreement");
        string agreementUrl = BCConfig.Api.ConditionAndAgreementUrl;
        // The popup appears only when no agreement is stored, a URL is configured and resources
        // are not local. Returning here skips the prefill below.
        if (!hasAgreement && !string.IsNullOrEmpty(agreementUrl) && !BCResource.Api.IsLocalResource)
        {
            // Neu  chua co key conditionAndAgreement thi show UI
            BCViewHelper.Api.PopupNotify.Show("GameCondition", (go) =>
            {
                GameConditionView gameConditionView = go.GetComponent<GameConditionView>();
                gameConditionView.SetData(agreementUrl);
            }, true);
            return;
        }

        // The agreement key is also required, so lastLogin stays stored until terms are accepted.
        // It is deleted after one use, so the fields are prefilled only once.
        if (ObscuredPrefs.HasKey("lastLogin") && hasAgreement)
        {
            Dictionary<string, object> vals = Utils.JsonToDictionary(ObscuredPrefs.GetString("lastLogin"));
            inputAccount.text = Utils.Get<string>(vals, "login_name");
            inputPass.text = Utils.Get<string>(vals, "login_pass");
            ObscuredPrefs.DeleteKey("lastLogin");
        }
    }

    void Awake()
    {
        BCUtils.AddClickListener(ForgorPassButton, GetType().Name, OnClickForgotPassword);
        BCUtils.AddClickListener(LoginButton, GetType().Name, OnClickLogin);
        BCUtils.AddClickListener(RegisterButton, GetType().Name, OnClickRegister);
        BCUtils.AddClickListener(LoginFacebookButton, GetType().Name, OnClickLoginFacebook);
        BCUtils.AddClickListener(QuickPlayButton, GetType().Name, OnClickQuickPlay);
        BCUtils.AddClickListener(CloseButton, GetType().Name, OnClickClose);
    }

    #endregion

    #region OnClick

    public void OnClickLogin()
    {
        BCSound.Api.PlaySound("button3");
        // Sends whatever the fields hold, including empty strings; nothing is validated locally
        // first.
        BCGameService.Api.LoginServer(inputAccount.text, inputPass.text, EnumUserType.Normal);
    }

    public void OnClickRegister()
    {
        BCSound.Api.PlaySound("button3");
        if (OnRegisterAction != null)
        {
            OnRegisterAction();
        }
    }

    public void OnClickLoginFacebook()
    {
        BCSound.Api.PlaySound("button3");
        // An empty token is passed here, whereas the scene's auto login passes the stored token.
        BCGameService.Api.LoginFacebook(string.Empty);
    }

    public void OnClickQuickPlay()
    {
        BCSound.Api.PlaySound("button3");
        // The login scene also calls this for saved Trial accounts, so the click sound plays then
        // as well.
        BCGameService.Api.LoginDevice();
    }

    public void OnClickForgotPassword()
    {
        BCSound.Api.PlaySound("button3");
        if (OnForgotPassAction != null)
        {
            OnForgotPassAction();
        }
    }

    /// <summary>
    /// Only hides this panel; no owner callback runs, unlike the register and forgot-password
    /// panels.
    /// </summary>
    public void OnClickClose()
    {
        gameObject.SetActive(false);
    }

    #endregion
}
}
