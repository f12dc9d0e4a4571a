/*
 * Scroller cell for one private chat line. It colours the line by sender and works out the height
 * the text needs, then stores it in CellSize for the scroller layout.
 */
using Studio.BC;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BCPrivateChatCellView : DynamicScrollerCellView
{
    private RectTransform rectTrans;
    public Color ColorMine;
    public Color ColorFriend;
    public Text txtContent;

    public Vector2 CellSize = new Vector2(0f, 0f);

    void Awake()
    {
        rectTrans = GetComponent<RectTransform>();
    }

    public void SetData(PrivateChatData data)
    {
        // The text is set before measuring so the height reflects the actual message.
        txtContent.text = data.Nick + " :" + data.Message;
        txtContent.color = data.IsMine ? ColorMine : ColorFriend;

        var gen = new TextGenerator();
        var settings = txtContent.GetGenerationSettings(txtContent.rectTransform.rect.size);
        // The preferred height is measured at the text rect's current size, plus 8 units of
        // padding.
        var height = gen.GetPreferredHeight(txtContent.text, settings) + 8f;
        // Enforces a minimum height of 40. A measured 25 becomes 33 and then 40, while 60 becomes
        // 68 and is kept.
        CellSize.y = height < 40 ? 40 : height;
    }
}
