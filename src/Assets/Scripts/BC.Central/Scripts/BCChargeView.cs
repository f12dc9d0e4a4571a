/*
 * Groups four currency bars and refreshes each non-null one whenever the game controller raises
 * OnUpdateUserResources. It subscribes while enabled and unsubscribes on disable. On enable it
 * also shrinks the grid's horizontal spacing so that four cells fit the panel width.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCChargeView : MonoBehaviour
    {
        public BCChargeBarView Gold;
        public BCChargeBarView Diamond;
        public BCChargeBarView Ticket;
        public BCChargeBarView Medal;

        void OnEnable()
        {
            BCGameController.Api.OnUpdateUserResources += OnUpdateUserResources;
            UpdateSize();
        }

        void OnDisable()
        {
            BCGameController.Api.OnUpdateUserResources -= OnUpdateUserResources;
        }

        void UpdateSize()
        {
            var grid = GetComponent<GridLayoutGroup>();
            if (grid == null)
                return;
            var rect = GetComponent<RectTransform>();
            // This is the width of four cells and three gaps. For example, with cells of 80 and
            // spacing of 20 the row needs 380, so a 350-wide rect gets spacing (350 - 320) / 3 =
            // 10.
            float afterSize = grid.spacing.x * 3 + grid.cellSize.x * 4;
            // A rect narrower than four bare cells is left as it is, which keeps the spacing from
            // going negative.
            if (rect.rect.size.x < grid.cellSize.x * 4)
                return;
            if (afterSize > rect.rect.size.x)
            {
                Vector2 value = grid.spacing;
                value.x = (rect.rect.size.x - grid.cellSize.x * 4) / 3;
                grid.spacing = value;
            }
        }

        void OnUpdateUserResources()
        {
            if (Gold != null)
                Gold.UpdateStatus();
            if (Ticket != null)
                Ticket.UpdateStatus();
            if (Diamond != null)
                Diamond.UpdateStatus();
            if (Medal != null)
                Medal.UpdateStatus();
        }
    }
}
