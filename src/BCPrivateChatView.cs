/*
 * Runs a tabbed private chat. The chats dictionary holds each nick's message history and chatUsers
 * holds each nick's tab view. curUser picks the history that the DynamicScroller delegate methods
 * read. Open and incoming messages both go through AddUser, which creates or selects a tab, and
 * OnClickUserTab makes it current and reloads the scroller. The incoming-message handler is
 * subscribed only while the view is enabled.
 */
using CabinetDLL;
using WELRALIX.DynamicScroller;
using Studio.BC;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Studio;

public class BCPrivateChatView : BaseView, IDynamicScrollerDelegate
{
    public Transform chatTabContainer;
    public BCChatTabView prefabChatTab;
    public BCPrivateChatCellView prefabChatCell;

    public DynamicScroller ScrollerChat;

    public InputField inputChat;
    public Button btnSend;

    private Dictionary<string, BCChatTabView> _chatUsers;
    private Dictionary<string, List<PrivateChatData>> _chats;

    private Dictionary<string, BCChatTabView> chatUsers
    {
        get
        {
            if (_chatUsers == null)
                _chatUsers = new Dictionary<string, BCChatTabView>();

            return _chatUsers;
        }
    }

    private Dictionary<string, List<PrivateChatData>> chats
    {
        get
        {
            if (_chats == null)
                _chats = new Dictionary<string, List<PrivateChatData>>();

            return _chats;
        }
    }

    private BCChatTabView curUser;
    /// <summary>
    /// maxTab is compared only in Open. Incoming messages call AddUser directly, with no tab limit.
    /// </summary>
    private int maxTab = 0;

    private void OnDisable()
    {
        BCChatClient.Api.OnReceiveChatMessage -= OnReceiveChatMessage;

    }

    private void OnEnable()
    {
        BCChatClient.Api.OnReceiveChatMessage += OnReceiveChatMessage;
        // The keys are copied first because RemoveUser changes the dictionary during the loop.
        // Enabling clears all tabs but keeps the stored histories.
        foreach (string nick in new List<string>(chatUsers.Keys))
        {
            RemoveUser(nick);
        }
    }

    private void Awake()
    {
        prefabChatTab.gameObject.SetActive(false);
        // The cell prefab stays active and serves as the template that GetCellSize fills to
        // measure each row.
        prefabChatCell.gameObject.SetActive(true);

        ScrollerChat.Delegate = this;

        inputChat.onValueChanged.RemoveAllListeners();
        inputChat.onValueChanged.AddListener(OnClickChangeInput);

        BCUtils.AddClickListener(btnSend, GetType().Name, OnClickSend);

        inputChat.characterLimit = BCConfig.Api.MaxChatMessageLength;
    }

    void OnClickSend()
    {
        PrivateChatData chat = new PrivateChatData();

        chat.IsMine = true;
        chat.Nick = BCModel.Api.Player.InfoBase.Nick;
        chat.Message = inputChat.text;
        chat.IsOnline = true;

        // The message is added locally before sending, so it shows at once. The current nick must
        // already have a list in chats.
        chats[curUser.Data.Nick].Add(chat);
        ScrollerChat.ReloadData(true);

        BCChatClient.Api.sendPrivateChat(curUser.Data.SfsName, chat.Nick, chat.Message);
        inputChat.text = string.Empty;

        if (chats[curUser.Data.Nick].Count > 0)
            ScrollerChat.JumpToDataIndex(chats[curUser.Data.Nick].Count - 1, 0.5f, null, 0.01f);
    }

    private void OnClickChangeInput(string input)
    {
        btnSend.interactable = !string.IsNullOrEmpty(input);
    }

    void OnReceiveChatMessage(PrivateChatData chat)
    {
        // An unknown sender gets a new history. AddUser then creates or selects that sender's tab,
        // making it the current one.
        if (!chats.ContainsKey(chat.Nick))
            chats.Add(chat.Nick, new List<PrivateChatData>());

        chats[chat.Nick].Add(chat);

        FriendCellData data = new FriendCellData
        {
            Nick = chat.Nick,
            IsOnline = true,
            SfsName = chat.SfsName
        };

        AddUser(data);

        ScrollerChat.JumpToDataIndex(chats[chat.Nick].Count - 1, 0.5f, null, 0.5f);
    }

    public override void OnBackFunction()
    {
        base.OnBackFunction();
        OnClickClose();
    }

    public void Open(FriendCellData data, int maxTab, List<PrivateChatData> unReadMessages = null)
    {
        this.maxTab = maxTab;
        if (!chats.ContainsKey(data.Nick))
            chats.Add(data.Nick, new List<PrivateChatData>());

        if (unReadMessages != null)
            chats[data.Nick].AddRange(unReadMessages);

        // At the tab limit, the history and unread messages are still stored, but the user only
        // sees a message box and no tab opens.
        if (chatUsers.Count >= maxTab)
        {
            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_MESSAGE_MAX_CHAT_TAB"));
        }
        else
        {
            AddUser(data);
        }
    }

    private void AddUser(FriendCellData data)
    {
        if (!chatUsers.ContainsKey(data.Nick))
        {
            BCChatTabView tab = Instantiate(prefabChatTab, chatTabContainer);
            tab.gameObject.SetActive(true);

            tab.SetData(data);
            tab.OnClickAction = OnClickUserTab;
            tab.OnClickCloseAction = OnClickCloseUserTab;

            chatUsers.Add(data.Nick, tab);
            OnClickUserTab(tab);
        }
        else
        {
            OnClickUserTab(chatUsers[data.Nick]);
        }
    }

    private void RemoveUser(string nick)
    {
        if (chatUsers.ContainsKey(nick))
        {
            chatUsers[nick].gameObject.SetActive(false);
            DestroyObject(chatUsers[nick].gameObject);
            chatUsers.Remove(nick);
        }
    }

    void OnClickUserTab(BCChatTabView tab)
    {
        curUser = tab;

        foreach (var item in chatUsers.Values)
        {
            item.EnableSelected(false);
        }

        tab.EnableSelected(true);

        // At most one oldest message is dropped per selection. For example, with a limit of 50 and
        // 52 stored, 51 remain.
        if (chats[curUser.Data.Nick].Count > BCConfig.Api.MaxChatMessage)
            chats[curUser.Data.Nick].RemoveAt(0);

        ScrollerChat.ReloadData(true);
    }

    void OnClickCloseUserTab(BCChatTabView tab)
    {
        DestroyObject(tab.gameObject);
        chatUsers.Remove(tab.Data.Nick);
        chats.Remove(tab.Data.Nick);

        // The view closes when no histories remain. Otherwise, if the closed tab was current, the
        // first remaining tab is selected.
        if (chats.Count == 0)
            OnClickClose();
        else if (curUser == tab && chatUsers.Count > 0)
            OnClickUserTab(new List<BCChatTabView>(chatUsers.Values)[0]);
    }

    public void OnClickClose()
    {
        BCViewHelper.Api.PopupNotify.Hide("PrivateChatView");
    }

    //DynamicScroller

    public int GetCellCount(DynamicScroller scroller)
    {
        // Every delegate method looks up curUser's nick, so a tab must be selected before the
        // scroller reloads.
        List<PrivateChatData> curChats = chats[curUser.Data.Nick];
        return curChats.Count;
    }

    public float GetCellSize(DynamicScroller scroller, int dataIndex)
    {
        List<PrivateChatData> curChats = chats[curUser.Data.Nick];
        if (curChats.Count == 0)
            return 0f;

        // Filling the shared prefab with this message and reading its height sizes each row
        // without instantiating a cell.
        prefabChatCell.SetData(curChats[dataIndex]);
        return prefabChatCell.CellSize.y;
    }

    public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
    {
        List<PrivateChatData> curChats = chats[curUser.Data.Nick];

        // Cells come from the scroller's reuse pool keyed by the prefab and are re-filled for the
        // requested index.
        BCPrivateChatCellView cell = scroller.GetCellView(prefabChatCell, dataIndex) as BCPrivateChatCellView;
        cell.gameObject.SetActive(true);
        cell.SetData(curChats[dataIndex]);
        return cell;
    }
}
