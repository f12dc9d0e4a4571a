/*
 * Parses one waiting-room player entry. The integer status is cast straight to
 * EnumPKWaitingStatus, so any value is accepted.
 */
using System.Collections.Generic;

namespace Studio.BC
{
    public class BCPKWaitingRoomUserData
    {
        public string Name;
        public EnumPKWaitingStatus  Status;
        public int UserID;

        public BCPKWaitingRoomUserData Parse(Dictionary<string, object> data)
        {
            Name = Utils.Get<string>(data, "nick");
            UserID = Utils.Get<int>(data, "UserID");
            Status = (EnumPKWaitingStatus)Utils.Get<int>(data, "status");
            return this;
        }
    }
}
