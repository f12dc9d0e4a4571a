/*
 * Runs one web request on its own GameObject. StartRequest stores the payload and callbacks and
 * starts the SendRequest coroutine. The coroutine posts the JSON, encrypted if configured, as a
 * form field, then decrypts and parses the reply and sends it to the complete or error callback.
 * Update counts frames as a timeout. On each timeout it restarts the coroutine up to Retry times,
 * and after that it reports a localized connection error. Each finishing path destroys the
 * GameObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using MiniJSON;

namespace Studio.BC
{
    public class BCWebServiceHelper : MonoBehaviour
    {

        public string Url;
        public string Command;


        ServiceInputData _data;
        Action<string, Dictionary<string, object>> _onCompleteAction;
        Action<string, Dictionary<string, object>> _onErrorAction;
        Action<string> _onRetryAction;


        /// <summary>
        /// Seconds are estimated as frames times 0.02, which assumes 50 frames per second. With
        /// TimeoutConnection 30, the timeout passes after frame 1500. At 60 fps that is about 25
        /// real seconds.
        /// </summary>
        const float SecondPerFrame = 0.02f;
        public int TimeoutConnection = 30;
        public int Retry = 5;

        bool _isRequesting;
        int _currentRetry;
        int _timeCount;

        private string _dataJson = string.Empty;

        private void Start()
        {
            DontDestroyOnLoad(gameObject);
            // When StartRequest runs right after AddComponent, _isRequesting is already true by
            // the time Start runs, so no second coroutine starts. On an object that was inactive,
            // this is where the request begins.
            if (!_isRequesting)
                RequestAction();
        }


        public void StartRequest(string url, ServiceInputData data
            , Action<string, Dictionary<string, object>> onComplete
            , Action<string, Dictionary<string, object>> onError, Action<string> onRetryAction = null)
        {
            Url = url;
            Command = data.Cmd;
            _data = data;
            _dataJson = data.GetDataJson();
            _onCompleteAction = onComplete;
            _onErrorAction = onError;
            _onRetryAction = onRetryAction;
            // Coroutines cannot start on an inactive GameObject, so in that case the request is
            // left for Start.
            if (gameObject.activeSelf)
                RequestAction();
        }

        public bool CanRetry
        {
            // With Retry 5, restarts happen while _currentRetry is 0 through 4. That allows up to
            // six attempts before the error branch below.
            get { return _isRequesting && _currentRetry < Retry; }
        }

        void Update()
        {
            _timeCount++;
            if (CanRetry && _timeCount * SecondPerFrame > TimeoutConnection)
            {
                // Stopping by name matches the StartCoroutine("SendRequest") call in
                // RequestAction. That name-based call is what lets the coroutine be stopped.
                StopCoroutine("SendRequest");
                _isRequesting = false;
                _currentRetry++;

                RequestAction();

                if (_onRetryAction != null)
                    _onRetryAction(_data.Cmd);

                DebugX.LogError("WebService retry:: < " + _currentRetry + "> cmd:: " + _data.Cmd);
            }
            else if (_isRequesting && _timeCount * SecondPerFrame > TimeoutConnection)
            {
                StopCoroutine("SendRequest");
                _isRequesting = false;
                Dictionary<string, object> errData = new Dictionary<string, object>()
                {
                    {BCWebService.KeyErrorMessage, LanguageManager.api.GetKey("ID_GUI_LOW_CONNECTION_INTERNET")},
                };
                if (_onErrorAction != null)
                    _onErrorAction(_data.Cmd, errData);
                Destroy(this.gameObject);
            }
        }

        void RequestAction()
        {
            StartCoroutine("SendRequest");
            // The timer is reset on every attempt, so each retry gets the full timeout again.
            _timeCount = 0;
            _isRequesting = true;
        }

        IEnumerator SendRequest()
        {
            if (this._currentRetry > 0)
            {
                // Retried attempts wait 2 seconds first. That wait counts toward the same timeout.
                yield return new WaitForSeconds(2);
            }
            if (string.IsNullOrEmpty(this.Url))
            {
                // An empty Url falls back to the configured default.
                this.Url = BCConfig.Api.WebUrl;
            }
            var json = this._dataJson;
            DebugX.Log("SEND WEB: url: " + this.Url + "\ncmd: " + _data.Cmd);

            var urlRequest = new WWWForm();


            // Encryption of the request depends on this flag. The reply below is always passed
            // through Decrypt.
            if (BCConfig.Api.isEncryptWebMessage)
            {
                json = Utils.SimpleEncryptDecrypt.Encrypt(json);
            }
            urlRequest.AddField(BCWebService.KeyMethod, json);

            yield return new WaitForEndOfFrame();

            var www = new WWW(this.Url, urlRequest);
            yield return www;

            yield return new WaitForEndOfFrame();
            try
            {
                if (www.error != null)
                {
                    DebugX.Log("WebSerice Failed :: cmd:: " + _data.Cmd + " \n error:: " + www.error);
                    // Debug builds show the raw transport error. Other builds show the localized
                    // low-connection text.
                    var errStr = BCConfig.Api.IsDebug ? www.error : LanguageManager.api.GetKey("ID_GUI_LOW_CONNECTION_INTERNET");
                    Dictionary<string, object> data = new Dictionary<string, object>()
                {
                    {BCWebService.KeyErrorMessage,errStr},
                };
                    if (_onErrorAction != null)
                    {
                        _onErrorAction(_data.Cmd, data);
                    }
                }
                else
                {
                    string textDecrypt = www.text;
                    // An empty body is reported as an error, because there is nothing to decrypt
                    // or parse.
                    if (string.IsNullOrEmpty(textDecrypt))
                    {
                        DebugX.LogError(this + ":WebSerice Data is null:: cmd:: " + _data.Cmd + " \n url:: " + www.url);
                        var errStr = BCConfig.Api.IsDebug ? _data.Cmd + ":: from Web is null or empty !!" : LanguageManager.api.GetKey("ID_GUI_LOW_CONNECTION_INTERNET");
                        Dictionary<string, object> data = new Dictionary<string, object>()
                    {
                        {BCWebService.KeyErrorMessage,errStr},
                    };
                        if (_onErrorAction != null)
                        {
                            _onErrorAction(_data.Cmd, data);
                        }
                    }
                    else
                    {
                        textDecrypt = Utils.SimpleEncryptDecrypt.Decrypt(textDecrypt);
                        // The cast with as gives null when the JSON is not an object.
                        var _dataRespone = Json.Deserialize(textDecrypt) as Dictionary<string, object>;
                        var cmd = Utils.Get<string>(_dataRespone, BCWebService.KeyCmd);
                        // A code of 0 means success. Any other value goes to the error callback.
                        var isSuccess = Utils.Get<int>(_dataRespone, BCWebService.KeyErrorCode) == 0;


                        DebugX.Log("WebSerice success:: " + Url + " => " + cmd + "  \nData: " + textDecrypt);

                        if (isSuccess)
                        {
                            if (_onCompleteAction != null)
                            {
                                _onCompleteAction(cmd, _dataRespone);
                            }
                        }
                        else
                        {
                            var msg = Utils.Get<string>(_dataRespone, BCWebService.KeyErrorMessage);
                            if (_onErrorAction != null)
                            {
                                // Server errors pass the reply's own cmd and the whole reply, so
                                // the handler can read code and message.
                                _onErrorAction(cmd, _dataRespone);
                            }
                        }
                    }
                }
                // Cleanup runs after the callbacks. Destroy takes effect at the end of the frame,
                // so Update does not fire a timeout for this finished request.
                www.Dispose();
                _isRequesting = false;
                Destroy(this.gameObject);
            }
            catch (Exception ex)
            {
                // Callbacks run inside the try, so an exception from one also lands here. The
                // object is still disposed and destroyed before the wrapped exception ends the
                // coroutine.
                www.Dispose();
                _isRequesting = false;
                Destroy(this.gameObject);
                throw new Exception("For loading issue", ex);
            }
        }
    }
}
