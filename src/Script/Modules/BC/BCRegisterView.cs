/*
 * A sign-up form that fetches a captcha, checks that key fields are filled, submits the
 * registration and maps server errors back onto individual fields. Enabling the panel resets every
 * field and requests a new captcha. The service callback stores the captcha id, and a coroutine
 * downloads its image into imgCaptcha before hiding the loading indicator. On success, the account
 * and password go to OnRegisterSuccess when it is set, and the panel hides without running
 * OnCloseAction; otherwise the panel closes through OnClickClose.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

namespace Studio.BC
{
public class BCRegisterView : MonoBehaviour
{
    [HideInInspector]
    public BCFieldView FAccount;
    [HideInInspector]
    public BCFieldView FNick;
    [HideInInspector]
    public BCFieldView FPass;
    [HideInInspector]
    public BCFieldView FRePass;
    [HideInInspector]
    public BCFieldView FPhone;
    [HideInInspector]
    public BCFieldView FEmail;
    [HideInInspector]
    public BCFieldView FCaptcha;
    public Image imgCaptcha;
    public Action OnCloseAction;
    public Action<string, string> OnRegisterSuccess;
    #region Cached object
    [Header("Buttons")]
    public Button CloseButton;
    public Button RegisterButton;
    public Button CapchaRefreshButton;
    #endregion
    #region Variables

    /// <summary>
    /// The id of the captcha currently shown, sent along with the typed answer; registration is
    /// blocked while it is empty.
    /// </summary>
    string captchaId;

    #endregion

    #region MonoBehavior

    void Awake()
    {
        BCUtils.AddClickListener(CloseButton, GetType().Name, OnClickClose);
        BCUtils.AddClickListener(RegisterButton, GetType().Name, OnClickRegister);
        BCUtils.AddClickListener(CapchaRefreshButton, GetType().Name, OnClickRefreshCapcha);
    }

    void OnEnable()
    {
        imgCaptcha.gameObject.SetActive(false);
        // The panel is reset with true when it opens, while RegisterCallback resets with false
        // before marking errors.
        ResetField(true);
        OnClickRefreshCapcha();
    }

    void ResetField(bool deleteText)
    {
        FAccount.Reset(deleteText);
        FNick.Reset(deleteText);
        FPass.Reset(deleteText);
        FRePass.Reset(deleteText);
        FPhone.Reset(deleteText);
        FEmail.Reset(deleteText);
        FCaptcha.Reset(deleteText);
    }

    #endregion

    #region GetCapcha

    public void OnClickRefreshCapcha()
    {
        BCViewHelper.Api.ShowLoading();
        BCGameService.Api.GetCaptcha(GetCaptchaResponse);
    }

    void GetCaptchaResponse(string id, string url)
    {
        // Unity's overloaded == makes a destroyed component compare equal to null, so the callback
        // stops here if the panel was destroyed while waiting.
        if (this == null)  // This object was destroyed somewhere
        {
            return;
        }
        if (imgCaptcha != null)
        {
            imgCaptcha.gameObject.SetActive(true);
        }
        captchaId = id;
        // The coroutine is started by name, so this string must match the GetCaptcha method name.
        StartCoroutine("GetCaptcha", url);
    }

    IEnumerator GetCaptcha(string url)
    {
        // Waits for the download, then builds a sprite covering the whole texture with its pivot
        // at the bottom-left corner.
        using (WWW www = new WWW(url))
        {
            yield return www;

            imgCaptcha.sprite = Sprite.Create(www.texture,
                new Rect(0f, 0f, www.texture.width, www.texture.height),
                new Vector2(0f, 0f));
            BCViewHelper.Api.HideLoading();
        }
    }

    #endregion



    #region Register

    public void OnClickRegister()
    {
        // Account, phone and email are not checked here. Nickname, both passwords, the captcha id
        // and the captcha answer must all be non-empty; otherwise a localized missing-data message
        // appears.
        if (!string.IsNullOrEmpty(FNick.GetText()) && !string.IsNullOrEmpty(FPass.GetText()) && !string.IsNullOrEmpty(FRePass.GetText()) && !string.IsNullOrEmpty(captchaId) && !string.IsNullOrEmpty(FCaptcha.GetText()))
        {
            BCGameService.Api.Register(FAccount.GetText(), FNick.GetText(), FPass.GetText(), FRePass.GetText(), FPhone.GetText(),
                FEmail.GetText(), captchaId, FCaptcha.GetText(), (Dictionary<string, object> response) =>
                {
                    RegisterCallback(response);
                });
        }
        else
        {
            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_REGISTER_ERR_MISSING_DATA"));
        }
    }

    void RegisterCallback(Dictionary<string, object> data)
    {
        int code = Utils.Get<int>(data, "code");
        // A non-zero code or any message key counts as a failure, so code 0 with a message is
        // still handled as an error.
        if (code != 0 || data.ContainsKey("message"))
        {
            // Required fields are first given status true, and phone and email only when filled,
            // before specific errors from the result list override them.
            ResetField(false);
            FAccount.SetStatus(true);
            FNick.SetStatus(true);
            FPass.SetStatus(true);
            FRePass.SetStatus(true);
            if (!string.IsNullOrEmpty(FPhone.GetText()))
            {
                FPhone.SetStatus(true);
            }
            if (!string.IsNullOrEmpty(FEmail.GetText()))
            {
                FEmail.SetStatus(true);
            }
            FCaptcha.SetStatus(true);

            // Each result entry carries a field id and a message key. The message goes onto the
            // matching field, phone and email ids set no field status, and a message box appears
            // for every entry.
            List<object> result = Utils.Get<List<object>>(data, "result");
            DebugX.Log(Utils.DeepTrace(result, 0));
            if (result != null)
            {
                foreach (Dictionary<string, object> item in result)
                {
                    EnumRegisterField id = (EnumRegisterField)Utils.Get<int>(item, "id");
                    string message = LanguageManager.api.GetKey(Utils.Get<string>(item, "message"));
                    switch (id)
                    {
                        case EnumRegisterField.Username:
                            FAccount.SetStatus(false, reason: message);
                            break;
                        case EnumRegisterField.Password:
                            FPass.SetStatus(false, reason: message);
                            break;
                        case EnumRegisterField.ConfirmPassword:
                            FRePass.SetStatus(false, reason: message);
                            break;
                        case EnumRegisterField.Phone:
                            break;
                        case EnumRegisterField.Nick:
                            FNick.SetStatus(false, reason: message);
                            break;
                        case EnumRegisterField.Email:
                            break;
                        case EnumRegisterField.Capcha:
                            FCaptcha.SetStatus(false, reason: message);
                            break;
                    }
                    BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(message));
                }
            }
            else // Hien nhung txt loi chung
            {
                // With no result list, every field, including phone and email, gets status false
                // with no reason.
                FAccount.SetStatus(false);
                FNick.SetStatus(false);
                FPass.SetStatus(false);
                FRePass.SetStatus(false);
                FPhone.SetStatus(false);
                FEmail.SetStatus(false);
                FCaptcha.SetStatus(false);
            }
        }
        else
        {
            // With a success handler set, the panel hides directly and skips OnCloseAction, so the
            // scene's close handler does not run.
            if (OnRegisterSuccess != null)
            {
                OnRegisterSuccess(FAccount.GetText(), FPass.GetText());
                gameObject.SetActive(false);
                return;
            }
            OnClickClose();
        }
    }

    #endregion

    /// <summary>
    /// Runs OnCloseAction after hiding; the login scene uses it to reopen the login view.
    /// </summary>
    public void OnClickClose()
    {
        gameObject.SetActive(false);
        if (OnCloseAction != null)
        {
            OnCloseAction();
        }
    }
}
}
