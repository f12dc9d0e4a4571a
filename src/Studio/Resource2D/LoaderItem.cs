/*
 * Tracks one text download as it moves from Queue to Loading and then to Error or Complete, and
 * reports the result to callbacks. Callbacks registered before the request ends are fired once
 * from Load. Callbacks registered after it ended run immediately inside OnComplete or OnError, so
 * callers need not race the download.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Studio.Resource2D
{
    public class LoaderItem
    {
        public string Url { get; private set; }
        public GRIStatus Status { get; private set; }
        public string Text { get; private set; }
        public string Error { get; private set; }

        Action<string, LoaderItem> _onComplete;
        Action<object, LoaderItem> _onError;

        public LoaderItem(string url)
        {
            Url = url;
            Status = GRIStatus.Queue;
        }

        public LoaderItem OnComplete(Action<string, LoaderItem> onComplete)
        {
            // += keeps earlier callbacks, so each registered callback fires when Load ends.
            _onComplete += onComplete;
            if (Status == GRIStatus.Complete && onComplete != null)
            {
                onComplete(Text, this);
            }
            return this;
        }

        public LoaderItem OnError(Action<object, LoaderItem> onError)
        {
            _onError += onError;
            if (Status == GRIStatus.Error && onError != null)
            {
                onError(Error, this);
            }
            return this;
        }

        internal IEnumerator Load(byte[] postData)
        {
            Status = GRIStatus.Loading;
            WWW www = postData == null ? new WWW(Url) : new WWW(Url, postData);
            yield return www;
            // A non-empty error string is the failure signal. On error Text stays unset, and on
            // success Error stays unset.
            if (!string.IsNullOrEmpty(www.error))
            {
                Error = www.error;
                Status = GRIStatus.Error;
                DebugX.LogWarning("Loader: " + Url + " :: " + Error);
                if (_onError != null)
                {
                    _onError(Error, this);
                }
            }
            else
            {
                Text = www.text;
                Status = GRIStatus.Complete;
                if (_onComplete != null)
                {
                    _onComplete(Text, this);
                }
            }
        }
    }
}
