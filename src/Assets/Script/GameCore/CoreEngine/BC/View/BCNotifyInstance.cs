    /*
     * Adds a notification badge to a UI element and registers the element with BCNotifyController
     * while it is enabled. SetData reuses a child named "BigNotification" or instantiates the
     * "BigNotification" or "NormalNotification" prefab from BCCache. When IsHaveCondition is set,
     * the badge's visibility follows the last value given to EnableCondition; otherwise the badge
     * is shown. Disabling destroys the badge, and Reset destroys badge children and clears Data.
     */
    using System;
    using UnityEngine;
    using Beebyte.Obfuscator;

namespace Studio.BC
{
    public class BCNotifyInstance : MonoBehaviour
    {
        public EnumNotifyType Type;
        public bool BigNotification;
        public bool IsHaveCondition;
        GameObject _notify;
        /// <summary>
        /// Remembered so that a badge created later by the asynchronous prefab callback gets the
        /// right visibility.
        /// </summary>
        bool _enableCondition;
        public BCNotifyData Data;

        #region Unity Event

        /// <summary>
        /// Raises the enable event.
        /// </summary>
        void OnEnable()
        {
            BCNotifyController.Api.OnAddInstance(this);
        }

        /// <summary>
        /// Raises the disable event.
        /// </summary>
        void OnDisable()
        {
            BCNotifyController.Api.OnRemoveInstance(this);
            if (_notify != null)
            {
                GameObject.DestroyObject(_notify);
            }
        }
        #endregion
        #region Public Method

        /// <summary>
        /// Sets the data.
        /// </summary>
        /// <param name="data">Data.</param>
        public void SetData(BCNotifyData data)
        {
            Data = data;
            if (_notify == null)
            {
                // Looking up the child by name finds either a badge placed in the prefab or one
                // created earlier by the callback below.
                Transform g = this.transform.Find("BigNotification");
                if (g != null)
                {
                    _notify = g.gameObject;
                }
                else
                {

                    BCCache.Api.GetEffectPrefabAsync(BigNotification ? "BigNotification" : "NormalNotification", delegate (GameObject go)
                    {

                        _notify = GameObject.Instantiate(go);
                        _notify.transform.SetParent(transform, false);
                        _notify.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
                        // The copy is named "BigNotification" whichever prefab was used, so the
                        // Find above matches it next time.
                        _notify.name = "BigNotification";

                        // As first sibling, the badge draws behind the element's other children,
                        // because UI draws earlier siblings first.
                        _notify.transform.SetAsFirstSibling();

                        if (!IsHaveCondition)
                        {
                            _notify.gameObject.SetActive(true);
                        }
                        else
                        {
                            _notify.gameObject.SetActive(_enableCondition);
                        }
                    });

                }
            }
            else
            {
                if (!IsHaveCondition)
                {
                    _notify.gameObject.SetActive(true);
                }
                else
                {

                    _notify.gameObject.SetActive(_enableCondition);
                }
            }
        }

        /// <summary>
        /// Enables the condition.
        /// </summary>
        /// <param name="isEnable">If set to <c>true</c> is enable.</param>
        public void EnableCondition(bool isEnable)
        {
            _enableCondition = isEnable;
            // Only an existing, active badge is toggled directly; otherwise SetData(null) creates
            // or shows it using the stored condition, and this path also sets Data to null.
            if (_notify != null && _notify.gameObject.activeSelf)
            {
                _notify.gameObject.SetActive(isEnable);
            }
            else
            {
                SetData(null);
            }
        }

        /// <summary>
        /// Reset this instance.
        /// </summary>
        public void Reset()
        {
            Data = null;
            foreach (Transform t in transform)
            {
                if (t.name == "BigNotification" || t.name == "NormalNotification")
                {
                    // Destroy is deferred to the end of the frame, so the badge objects still
                    // exist for the rest of this frame.
                    GameObject.Destroy(t.gameObject);
                }
            }

        }
        #endregion
    }
}
