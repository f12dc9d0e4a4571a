using UnityEngine;

namespace Studio.BC
{
    // The "FriendView" popup state; its name tells the chat client whether incoming messages are seen or kept as unread.
    public class FriendView : MonoBehaviour
    {
        public void OnClickClose()
        {
            BCViewHelper.Api.Popup.Hide(typeof(FriendView).Name);
        }
    }
}
