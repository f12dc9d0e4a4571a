/*
 * Holds per-station scale factors for the HUD parts that StationController rescales, one Vector3
 * per part. Parse fills them from string entries converted by Utils.ToVector3 and returns the same
 * instance. The gem icon and text share one vector, as do the gold icon and text, and StationRect
 * serves as both a position and a scale factor.
 */
using Studio.BC;
using UnityEngine;
using System.Collections.Generic;


namespace Studio.BC
{
    public class StationData
    {
        public int ID;
        public Vector3 StationRect;
        public Vector3 VipRect;
        public Vector3 GemRect;
        public Vector3 GoldRect;
        public Vector3 AvatarRect;
        public Vector3 ChatBoxRect;
        public Vector3 GunRect;
        public Vector3 GunRootRect;
        public Vector3 WingContainerRect;
        public Vector3 GunButtonRect;
        public Vector3 ButtonsRect;
        public Vector3 GunGoldTextRect;
        public Vector3 MedalPositionRect;

        public StationData Parse(Dictionary<string, object> data)
        {
            ID = Utils.Get<int>(data, "ID");
            StationRect = Utils.ToVector3(Utils.Get<string>(data, "StationRect"));
            // Filled from the config key "VIPRect", whose casing differs from the field name.
            VipRect = Utils.ToVector3(Utils.Get<string>(data, "VIPRect"));
            GemRect = Utils.ToVector3(Utils.Get<string>(data, "GemRect"));
            GoldRect = Utils.ToVector3(Utils.Get<string>(data, "GoldRect"));
            AvatarRect = Utils.ToVector3(Utils.Get<string>(data, "AvatarRect"));
            ChatBoxRect = Utils.ToVector3(Utils.Get<string>(data, "ChatBoxRect"));
            GunRect = Utils.ToVector3(Utils.Get<string>(data, "GunRect"));
            GunRootRect = Utils.ToVector3(Utils.Get<string>(data, "GunRootRect"));
            WingContainerRect = Utils.ToVector3(Utils.Get<string>(data, "WingContainerRect"));
            GunButtonRect = Utils.ToVector3(Utils.Get<string>(data, "GunButtonRect"));
            ButtonsRect = Utils.ToVector3(Utils.Get<string>(data, "ButtonsRect"));
            // Filled from the config key "GunGoldRect", not "GunGoldTextRect".
            GunGoldTextRect = Utils.ToVector3(Utils.Get<string>(data, "GunGoldRect"));
            MedalPositionRect = Utils.ToVector3(Utils.Get<string>(data, "MedalPositionRect"));
            return this;

        }

    }

}
