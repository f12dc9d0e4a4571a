/*
 * Extends the player base info with an online flag and reward receive and send flags read from a
 * dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Studio
{
    namespace BC
    {
        public class FriendCellData : PlayerBaseInfo
        {
            #region Properties
            public bool IsOnline;
            public bool IsAvaiableReceive;
            public bool IsAvaiableSend;
            #endregion

            #region Constructor
            public FriendCellData()
            {

            }

            public FriendCellData(Dictionary<string, object> data)
            {
                Parse(data);
            }
            #endregion

            #region Methods
            /// <summary>
            /// Hides rather than overrides the base Parse: a call through a PlayerBaseInfo
            /// reference runs only the base version and skips the three flags. The flags arrive as
            /// ints and go through Utils.ToBool.
            /// </summary>
            public new void Parse(Dictionary<string, object> data)
            {
                base.Parse(data);
                IsOnline = Utils.ToBool(Utils.Get<int>(data,"isOnline"));
                IsAvaiableReceive = Utils.ToBool(Utils.Get<int>(data, "is_have_reward"));
                IsAvaiableSend = Utils.ToBool(Utils.Get<int>(data, "can_send_reward"));
            }
            #endregion
        }
    }
}
