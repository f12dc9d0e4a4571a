/*
 * Shows a scrolling list of avatars and lets the player pick one. OnEnable rebuilds the list from
 * the cached avatar config. When the account is linked to Facebook, it first adds an entry whose
 * id is the Facebook id. It then scrolls to the current avatar. A click moves the highlight and
 * updates the local player model and battle avatar at once. The server is only told in
 * OnClickClose, and only when the picked id differs from the avatar held when the view opened.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using System;
using WELRALIX.DynamicScroller;

namespace Studio.BC
{
public class BCChangeAvatarView : MonoBehaviour, IDynamicScrollerDelegate
{
    public DynamicScroller Scroller;
    public BCAvatarCellView prefabAvatar;
	/// <summary>
	/// Backing list, created on first use by the items property so callers never see null.
	/// </summary>
	private List<Asset2dData> _items;
    float cellSize;
	string avatarId;
    string changeAvatarId;
    /// <summary>
    /// Lets the preselected cell get its OnClickMe call only once per OnEnable, even when the
    /// scroller rebuilds that cell again.
    /// </summary>
    bool isFirstClick = false;
    int selectedIndex = 0;
    List<Asset2dData> items
    {
        get
        {
            if (_items == null)
            {
                _items = new List<Asset2dData>();
            }
            return _items;
        }
    }
    void Awake()
    {
        cellSize = prefabAvatar.GetComponent<RectTransform>().rect.size.y;
        // A prefab rect that reports zero height falls back to 80 units per row.
        if (cellSize == 0) cellSize = 80f;
        prefabAvatar.gameObject.SetActive(false);
        Scroller.Delegate = this;
    }

    void OnEnable()
    {
        isFirstClick = false;
        avatarId = BCModel.Api.Player.InfoBase.Avatar;
        items.Clear();
        if (BCModel.Api.AccountInfo.IsSyncedFacebook || BCModel.Api.AccountInfo.UserLoginType == EnumUserType.Facebook)
        {
            Asset2dData data = new Asset2dData();
            data.Id = BCModel.Api.AccountInfo.FBId;
            items.Add(data);
        }
        items.AddRange(BCCache.Api.DataConfig.Asset2d[EnumDynamicImageType.Avatar]);
        // FindIndex gives -1 when the current avatar is not in the list, so the selection falls
        // back to the first entry.
        selectedIndex = items.FindIndex(x => x.Id == avatarId);
        if (selectedIndex < 0) selectedIndex = 0;
        Scroller.ReloadData(true);
        Scroller.JumpToDataIndex(selectedIndex, 0.5f);
    }

    public void OnClickClose()
    {
        BCViewHelper.Api.PopupNotify.Hide ("ChangeAvatarView");
        // avatarId is the avatar captured in OnEnable, so the service call is skipped when the
        // player ends on the avatar they started with.
        if(!changeAvatarId.Equals(avatarId)){
			BCGameService.Api.ChangeAvatar(changeAvatarId);
		}
    }

    #region IDynamicScrollerDelegate implementation
    public int GetCellCount(DynamicScroller scroller)
    {
        return items.Count;
    }

    public float GetCellSize(DynamicScroller scroller, int dataIndex)
    {
        return cellSize;
    }

    public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
    {
        var cellView = scroller.GetCellView(prefabAvatar, dataIndex) as BCAvatarCellView;
        cellView.gameObject.SetActive(true);
        cellView.SetData(items[dataIndex]);
        cellView.OnClickAction = OnClickAvatar;
        if (!isFirstClick && selectedIndex == dataIndex)
        {
            isFirstClick = true;
            cellView.OnClickMe();
        }
        cellView.EnableSelected(selectedIndex == dataIndex);
        return cellView;
    }
    #endregion
    void OnClickAvatar(BCAvatarCellView view)
    {
        // The cell of the previous selection may be out of view; then the lookup gives null and
        // only the new cell changes its highlight.
        var cellView = Scroller.GetCellView(selectedIndex) as BCAvatarCellView;
        if (cellView != null)
        {
            cellView.EnableSelected(false);
        }
        view.EnableSelected(true);
        changeAvatarId = view.id;
        selectedIndex = view.DataIndex;
        if(BCConfig.Api.AllBattleGameState())
            BCBattleController.Api.ChangeMyselfAvatar(view.id);

        BCModel.Api.Player.InfoBase.Avatar = view.id;
        if (BCGameController.Api.OnUpdateUserResources != null)
        {
            BCGameController.Api.OnUpdateUserResources();
        }
    }
}
}
