/*
 * Extension helpers for cloning, angles, time text, button wiring and Unix time. AddClickListener
 * ties button setup to Firebase tracking and the battle controller's idle timer.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public static class BCUtils
    {
        /// <summary>
        /// 深复制 对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T DeepClone<T>(this T obj)
        {
            string serializeObject = JsonConvert.SerializeObject(obj);
            return JsonConvert.DeserializeObject<T>(serializeObject);
        }

        /// <summary>
        /// The implicit Vector2 conversion drops z. Angles run from 0 up to 360, counterclockwise
        /// from +x, e.g. (0,0) to (0,-1) gives -90, then 270.
        /// </summary>
        public static float AngleTo(this Vector3 from, Vector3 to)
        {
            Vector2 v = to - from;
            float angle = Mathf.Atan2(v.y, v.x) * 180 / Mathf.PI;
            if (angle < 0)
                angle += 360;
            return angle;
        }

        /// <summary>
        /// 秒数转显示形式
        /// format: 00:00:00
        /// </summary>
        public static string GetTimeFormat(this int time)
        {
            return ((float)time).GetTimeFormat();
        }

        /// <summary>
        /// Fractions are floored and days fold into hours, e.g. 3725 gives "01:02:05", 59 gives
        /// "00:59" and 90000 gives "25:00:00"; zero or below gives "00:00".
        /// </summary>
        public static string GetTimeFormat(this float time)
        {
            int seconds = Mathf.FloorToInt(time);
            if (time <= 0) return "00:00";
            int day = seconds / 3600 / 24;//天数
            int hour = seconds / 3600 % 24 + day * 24;//小时数 
            int minute = seconds % 3600 / 60;//分钟数 
            int second = seconds % 60;//余秒数 
            return (hour <= 0 ? string.Empty : hour < 10 ? "0" + hour + ":" : hour + ":") + (minute <= 0 ? "00:" : minute < 10 ? "0" + minute + ":" : minute + ":") + (second <= 0 ? "00" : second < 10 ? "0" + second : string.Empty + second);
        }

        public static string ToDigitStr(this int value)
        {
            return value < 10 ? "0" + value : value.ToString();
        }

        /// <summary>
        /// 添加BUTTON CLICK
        /// </summary>
        public static void AddClickListener(this Button button, string parentName, Action callBackAction)
        {
            if (button == null)
                return;

            if (BCBattleController.Api != null)
                BCBattleController.Api.AFKKickTimer = 0f;

            FirebaseButtonTracking firebaseButtonTracking = button.gameObject.GetComponent<FirebaseButtonTracking>();
            if (firebaseButtonTracking == null)
            {
                firebaseButtonTracking = button.gameObject.AddComponent<FirebaseButtonTracking>();
                firebaseButtonTracking.Type = TrackType.Normal;
            }

            firebaseButtonTracking.TrackPrefix = parentName + "_" + button.name;
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(delegate () { callBackAction(); });
        }

        public static DateTime GetDateTime(this long seconds)
        {
            // The unspecified-kind epoch is treated as UTC by ToLocalTime, so the result is local
            // time.
            DateTime newTime = new DateTime(1970, 1, 1, 0, 0, 0);
            newTime = newTime.AddSeconds(seconds).ToLocalTime();
            return newTime;
        }
    }
}
