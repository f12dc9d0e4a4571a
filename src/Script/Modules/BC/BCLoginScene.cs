/*
 * Wires the login screen's panels together and decides whether to log in without user input. Awake
 * gives each panel callbacks that swap which panel is active, and it hides the Facebook, sign-up
 * and quick-play entry points according to configuration. It also loads a pooled tap-to-start text
 * and, when auto login is configured and saved credentials load, starts the login that matches the
 * stored login type. IsAutoLogin fills the shared account model from saved prefs as a side effect,
 * so the switch in Awake reads values that IsAutoLogin has just written.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine.Events;
using System;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;
using Random = UnityEngine.Random;

namespace Studio.BC
{
public class BCLoginScene : MonoBehaviour
{


    public GameObject LoginFacebookGo;
    public GameObject QuickPlayGo;
    public GameObject RegisterGo;
    public GameObject goStart;
    public Transform txtStartContainer;
    public BCLoginView LoginView;
    public BCRegisterView RegisterView;
    public BCForgotPassView ForgotPassView;
    [Header("Buttons")]
    public Button StartButton;
    GameObject _effectFX;

    // // Use this for initialization
    void Awake()
    {
        LoginView.OnForgotPassAction = OnClickForgotPass;
        LoginView.OnRegisterAction = OnClickRegister;
        // Closing either the register panel or the forgot-password panel through its close path
        // reopens the login view.
        RegisterView.OnCloseAction = OnClickStart;
        ForgotPassView.OnCloseAction = OnClickStart;
        RegisterView.OnRegisterSuccess = OnRegisterSuccess;
        LoginFacebookGo.SetActive(BCConfig.Api.IsShowLoginFacebook);
        RegisterGo.SetActive(BCConfig.Api.IsShowSignUp);
        QuickPlayGo.SetActive(BCConfig.Api.IsShowQuickPlay);
        BCUtils.AddClickListener(StartButton, GetType().Name, OnClickStart);
        if (_effectFX == null)
        {
            // The container is emptied before the pooled effect is requested, so an old text
            // object does not sit under the new one.
            Utils.ClearAllChild(txtStartContainer);
            // The callback parents the pooled object to the container, resets its scale to one and
            // its position to the container origin, then localizes its text and restyles its
            // outline.
            BCObjectPool.Api.GetEffectAsync("PoppingText", (GameObject go) =>
            {
                go.transform.SetParent(txtStartContainer);
                go.transform.localScale = new Vector3(1f, 1f, 1f);
                go.transform.localPosition = new Vector3(0f, 0f, 0f);
                go.SetActive(true);
                Text2 txt = go.GetComponent<Text2>();
                txt.SetLocalize("ID_GUI_TAP_TO_START");
                Outline outline = go.GetComponent<Outline>();
                outline.effectDistance = new Vector2(2f, -2f);
                Color textColor;
                ColorUtility.TryParseHtmlString("#22A7EA80", out textColor);
                outline.effectColor = textColor;
            });
        }

        // IsAutoLogin is evaluated second, so the account model is loaded from prefs only when the
        // config flag is on.
        if (BCConfig.Api.IsAutoLogin && IsAutoLogin())
        {
            switch (BCModel.Api.AccountInfo.UserLoginType)
            {
                case EnumUserType.Normal:
                    BCGameService.Api.LoginServer(BCModel.Api.AccountInfo.BaseUserName, BCModel.Api.AccountInfo.BasePassword, EnumUserType.Normal);
                    break;
                case EnumUserType.Facebook:
                    BCGameService.Api.LoginFacebook(BCModel.Api.AccountInfo.FBAccessToken);
                    break;
                // Trial accounts reuse the quick-play button path, which logs in by device rather
                // than by the stored name.
                case EnumUserType.Trial:
                    LoginView.OnClickQuickPlay();
                    break;
                // Sdk logins start nothing here.
                case EnumUserType.Sdk:
                    break;
            }
        }
    }

    /// <summary>
    /// The register panel calls this after a successful sign-up. It fills the login fields with the
    /// new credentials, submits them at once, then shows a localized success box.
    /// </summary>
    void OnRegisterSuccess(string account, string password)
    {
        LoginView.inputAccount.text = account;
        LoginView.inputPass.text = password;
        LoginView.OnClickLogin();
        BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_REGISTER_SUCCESS"), null);
    }

    #region OnClick
    public void OnClickStart()
    {
        LoginView.gameObject.SetActive(true);
    }

    void OnClickRegister()
    {
        LoginView.gameObject.SetActive(false);
        RegisterView.gameObject.SetActive(true);
    }

    void OnClickForgotPass()
    {
        LoginView.gameObject.SetActive(false);
        ForgotPassView.gameObject.SetActive(true);
    }

    #endregion

    /// <summary>
    /// Returns true only when a saved login exists and the agreement key is absent. On true, it has
    /// already copied name, password and login type from the saved JSON into the account model.
    /// </summary>
    bool IsAutoLogin()
    {
        if (!ObscuredPrefs.HasKey("login"))
        {
            return false;
        }
        if (ObscuredPrefs.HasKey("condition_and_agreement"))
        {
            return false;
        }

        Dictionary<string, object> vals = Utils.JsonToDictionary(ObscuredPrefs.GetString("login"));
        BCModel.Api.AccountInfo.BaseUserName = Utils.Get<string>(vals, "login_name");
        BCModel.Api.AccountInfo.BasePassword = Utils.Get<string>(vals, "login_pass");
        BCModel.Api.AccountInfo.UserLoginType = (EnumUserType)Utils.Get<int>(vals, "login_type");

        // The Facebook token loads separately. If the expiry string fails to parse, TryParse
        // leaves DateTime.MinValue, which is earlier than now, so the token is cleared. An expiry
        // one hour in the past clears it too, and the Facebook case in Awake then logs in with an
        // empty token.
        string fbDatas = ObscuredPrefs.GetString("facebook");
        if (!string.IsNullOrEmpty(fbDatas))
        {
            vals = Utils.JsonToDictionary(fbDatas);
            BCModel.Api.AccountInfo.FBAccessToken = Utils.Get<string>(vals, "fbToken");
            string expired = Utils.Get<string>(vals, "fbTokenExpiration");
            DateTime.TryParse(expired, out BCModel.Api.AccountInfo.FBTokenExpiredTime);
            if (BCModel.Api.AccountInfo.FBTokenExpiredTime < DateTime.Now)
            {
                BCModel.Api.AccountInfo.FBAccessToken = string.Empty;
            }
        }
        return true;
    }
}
}
