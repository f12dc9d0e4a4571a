/*
 * Holds the friend screen state: limits for friends and chat tabs plus friend, request and
 * recommendation lists of FriendCellData. Parse treats every key as optional, so a payload can
 * update just one list or just the limits and leave the rest untouched. The IsUpdated flags are
 * not set by Parse.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Studio
{
    namespace BC
    {
        public class FriendData
        {
            #region Properties
            public int MaxFriend;
            public int MaxChatTab;
            public bool IsUpdatedFriendList;
            public bool IsUpdatedRequestList;
            public bool IsUpdatedRecommendList;
            private List<FriendCellData> _listFriend;
            private List<FriendCellData> _listRequest;
            private List<FriendCellData> _listRecommend;
            #endregion

            #region Constructor
            public FriendData()
            {

            }

            /// <summary>
            /// Parses straight away; the empty constructor leaves both limits at 0 and all lists
            /// empty.
            /// </summary>
            public FriendData(Dictionary<string, object> data)
            {
                Parse(data);
            }
            #endregion

            #region Getter/Setter
            /// <summary>
            /// Each list is created on first read and has no setter, so the instance stays the same
            /// across Parses and references held by callers see the new contents.
            /// </summary>
            public List<FriendCellData> ListFriend
            {
                get
                {
                    if (_listFriend == null)
                    {
                        _listFriend = new List<FriendCellData>();
                    }
                    return _listFriend;
                }
            }

            public List<FriendCellData> ListRequest
            {
                get
                {
                    if (_listRequest == null)
                    {
                        _listRequest = new List<FriendCellData>();
                    }
                    return _listRequest;
                }
            }

            public List<FriendCellData> ListRecommend
            {
                get
                {
                    if (_listRecommend == null)
                    {
                        _listRecommend = new List<FriendCellData>();
                    }
                    return _listRecommend;
                }
            }
            #endregion

            #region Methods
            public void Parse(Dictionary<string, object> data)
            {
                // An absent limit key keeps the previous value.
                if (data.ContainsKey("maxFriend"))
                {
                    MaxFriend = Utils.Get<int>(data, "maxFriend");
                }

                if (data.ContainsKey("max_chat_tab"))
                {
                    MaxChatTab = Utils.Get<int>(data, "max_chat_tab");
                }

                if (data.ContainsKey("list_user_friend"))
                {
                    // Cleared only when the key is present, then rebuilt; each element must be a
                    // dictionary or the foreach cast throws InvalidCastException, and each becomes
                    // a new FriendCellData.
                    ListFriend.Clear();
                    List<object> listFriend = Utils.Get<List<object>>(data, "list_user_friend");
                    foreach (Dictionary<string, object> item in listFriend)
                    {
                        ListFriend.Add(new FriendCellData(item));
                    }
                }

                if (data.ContainsKey("list_friend_request"))
                {
                    // Same replace-when-present rule as the friend list.
                    ListRequest.Clear();
                    List<object> listRequest = Utils.Get<List<object>>(data, "list_friend_request");
                    foreach (Dictionary<string, object> item in listRequest)
                    {
                        ListRequest.Add(new FriendCellData(item));
                    }
                }

                if (data.ContainsKey("list_friend_recommend"))
                {
                    // Same rule again; a payload carrying all three keys replaces all three lists.
                    ListRecommend.Clear();
                    List<object> listRecommend = Utils.Get<List<object>>(data, "list_friend_recommend");
                    foreach (Dictionary<string, object> item in listRecommend)
                    {
                        ListRecommend.Add(new FriendCellData(item));
                    }
                }
            }
            #endregion
        }
    }
}
