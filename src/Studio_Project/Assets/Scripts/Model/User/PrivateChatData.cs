/*
 * Holds one private chat message read from a dictionary and marks whether the local player sent it
 * by comparing nicks.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Studio
{
    namespace BC
    {
        public class PrivateChatData
        {
            #region Properties
            public bool IsMine;
            public bool IsOnline;
            public string Nick;
            public string SfsName;
            public int PlayerId;
            public string Message;
            #endregion

            #region Constructor
            public PrivateChatData()
            {

            }

            public PrivateChatData(Dictionary<string, object> data)
            {
                Parse(data);
            }
            #endregion

            #region Methods
            public void Parse(Dictionary<string, object> data)
            {
                IsOnline = Utils.ToBool(Utils.Get<int>(data, "isOnline"));
                Nick = Utils.Get<string>(data, "nick");
                PlayerId = Utils.Get<int>(data, "UserID");
                Message = Utils.Get<string>(data, "message");
                // IsMine is a case-sensitive comparison with the current player's Nick, so
                // BCModel.Api.Player.InfoBase must be loaded first; a null nick from the data
                // throws NullReferenceException here, before SfsName is read.
                IsMine = Nick.Equals(BCModel.Api.Player.InfoBase.Nick);
                SfsName = Utils.Get<string>(data, "sfsName");
            }
            #endregion
        }
    }
}
