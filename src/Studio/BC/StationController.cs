/*
 * Rescales the parts of a player station's HUD according to per-station config. On the first
 * StationPosInit call, InitStation records each part's local scale as its origin. Each call then
 * multiplies those stored origins component by component by the matching vectors from the
 * StationData entry for the given station ID. Because the origins are captured once, switching
 * stations applies each station's factors to the original scales rather than stacking them.
 */
using Studio.BC;
using UnityEngine;


namespace Studio.BC
{
    public class StationController : MonoBehaviour
    {
        /// <summary>
        /// Guards InitStation so the origins are read only once, before any config scale has been
        /// applied.
        /// </summary>
        private bool isInit;
        public RectTransform StationRect;
        public RectTransform VIPTextRect;
        public RectTransform GemIconRect;
        public RectTransform GemTextRect;
        public RectTransform GoldIconRect;
        public RectTransform GoldTextRect;
        public RectTransform AvatarRect;
        public RectTransform ChatBoxRect;
        public RectTransform GunRect;
        public RectTransform GunRootRect;
        public RectTransform WingContainerRect;
        public RectTransform GunButtonRect;
        public RectTransform ButtonsRect;
        public RectTransform GunGoldTextRect;
        public RectTransform MedalPositionRect;
        
        public Vector3 StationRectOriginPos;
        public Vector3 StationRectOriginScale;
        public Vector3 VIPTextRectOrigin;
        public Vector3 GemIconRectOrigin;
        public Vector3 GemTextRectOrigin;
        public Vector3 GoldIconRectOrigin;
        public Vector3 GoldTextRectOrigin;
        public Vector3 AvatarRectOrigin;
        public Vector3 ChatBoxRectOrigin;
        public Vector3 GunRectOrigin;
        public Vector3 GunRootRectOrigin;
        public Vector3 WingContainerRectOrigin;
        public Vector3 GunButtonRectOrigin;
        public Vector3 ButtonsRectOrigin;
        public Vector3 GunGoldTextRectOrigin;
        public Vector3 MedalPositionRectOrigin;


        private void InitStation()
        {
            if (isInit)
            {
                return;

            }

            isInit = true;
            // The origin position is set to zero rather than to the rect's current position, so
            // the anchored position computed from it is zero for every station.
            StationRectOriginPos = Vector3.zero;
            StationRectOriginScale = StationRect.localScale;
            VIPTextRectOrigin = VIPTextRect.localScale;
            GemIconRectOrigin = GemIconRect.localScale;
            GemTextRectOrigin = GemTextRect.localScale;
            GoldIconRectOrigin = GoldIconRect.localScale;
            GoldTextRectOrigin = GoldTextRect.localScale;
            AvatarRectOrigin = AvatarRect.localScale;
            ChatBoxRectOrigin = ChatBoxRect.localScale;
            GunRectOrigin = GunRect.localScale;
            GunRootRectOrigin = GunRootRect.localScale;
            WingContainerRectOrigin = WingContainerRect.localScale;
            GunButtonRectOrigin = GunButtonRect.localScale;
            ButtonsRectOrigin = ButtonsRect.localScale;
            GunGoldTextRectOrigin = GunGoldTextRect.localScale;
            MedalPositionRectOrigin = MedalPositionRect.localScale;
        }

        public void StationPosInit(int stationID)
        {
            InitStation();
            // Vector3.Scale multiplies component by component, and zero times any StationRect
            // vector is zero, so this puts the station at its anchor's origin.
            StationRect.anchoredPosition3D = Vector3.Scale(originVector(StationRectOriginPos), BCCache.Api.DataConfig.StationData[stationID].StationRect);
            // The same StationRect vector serves as both the position factor and the scale factor.
            StationRect.localScale = Vector3.Scale(originVector(StationRectOriginScale), BCCache.Api.DataConfig.StationData[stationID].StationRect);
            VIPTextRect.localScale = Vector3.Scale(originVector(VIPTextRectOrigin), BCCache.Api.DataConfig.StationData[stationID].VipRect);
            // A currency's text and icon share one config vector, so both scale together.
            GemTextRect.localScale = Vector3.Scale(originVector(GemTextRectOrigin), BCCache.Api.DataConfig.StationData[stationID].GemRect);
            // Starting from a stored scale of (1, 1, 1), a GemRect of (0.8, 0.8, 1) gives (0.8,
            // 0.8, 1). A later station with (1.2, 1.2, 1) gives (1.2, 1.2, 1), not (0.96, 0.96,
            // 1).
            GemIconRect.localScale = Vector3.Scale(originVector(GemIconRectOrigin), BCCache.Api.DataConfig.StationData[stationID].GemRect);
            GoldTextRect.localScale = Vector3.Scale(originVector(GoldTextRectOrigin), BCCache.Api.DataConfig.StationData[stationID].GoldRect);
            GoldIconRect.localScale = Vector3.Scale(originVector(GoldIconRectOrigin), BCCache.Api.DataConfig.StationData[stationID].GoldRect);
            AvatarRect.localScale = Vector3.Scale(originVector(AvatarRectOrigin), BCCache.Api.DataConfig.StationData[stationID].AvatarRect);
            ChatBoxRect.localScale = Vector3.Scale(originVector(ChatBoxRectOrigin), BCCache.Api.DataConfig.StationData[stationID].ChatBoxRect);
            GunRect.localScale = Vector3.Scale(originVector(GunRectOrigin), BCCache.Api.DataConfig.StationData[stationID].GunRect);
            GunRootRect.localScale = Vector3.Scale(originVector(GunRootRectOrigin), BCCache.Api.DataConfig.StationData[stationID].GunRootRect);
            WingContainerRect.localScale = Vector3.Scale(originVector(WingContainerRectOrigin), BCCache.Api.DataConfig.StationData[stationID].WingContainerRect);
            GunButtonRect.localScale = Vector3.Scale(originVector(GunButtonRectOrigin), BCCache.Api.DataConfig.StationData[stationID].GunButtonRect);
            ButtonsRect.localScale = Vector3.Scale(originVector(ButtonsRectOrigin), BCCache.Api.DataConfig.StationData[stationID].ButtonsRect);
            GunGoldTextRect.localScale = Vector3.Scale(originVector(GunGoldTextRectOrigin), BCCache.Api.DataConfig.StationData[stationID].GunGoldTextRect);
            MedalPositionRect.localScale = Vector3.Scale(originVector(MedalPositionRectOrigin), BCCache.Api.DataConfig.StationData[stationID].MedalPositionRect);
        }
        /// <summary>
        /// Returns its input unchanged, so every origin is used as stored.
        /// </summary>
        private Vector3 originVector(Vector3 input)
        {
            return input;
        }
    }
}
