using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;

// Skills in the normal battle and the challenge (External.cs): a skill costs one skill card (Player.Items, group 2, shop id = skill id), the energy laser a full energy bar; the cast is pushed to the room, and the fish a skill reaches are caught.
namespace GameServer
{
	public partial class Server
	{
		partial void InitSkills()
		{
			Battle.Handlers["USER_FIRE_SKILL"] = (s, p) => FireSkill(s, RoomOf(s), "USER_FIRE_SKILL", p);
			// The fish the cast skill reached: each one is caught at the bet of the player's gun.
			Battle.Handlers["USE_SKILL_CATCH_FISH"] = (s, p) =>
			{
				var room = RoomOf(s);
				var pl = s.Player;
				var fish = SkillFish(s, room, "USE_SKILL_CATCH_FISH", p);
				if (fish == null) return;
				var caught = fish.Select(f => CaughtWith(room, f, pl, State.SkillBet)).ToList();
				var answer = Sfs.Obj("ec", 0, "StationID", room.StationOf(s), "catched_fish", caught, "Level", pl.Level, "TotalGold", pl.Gold, "energy", pl.Energy);
				foreach (var u in room.Users.Where(u => u.Ready)) u.Send("USE_SKILL_CATCH_FISH", answer);
				TopUpFish(room);
			};
			// A catch that leaves the energy bar full (Battle.cs counts it) makes the seat's energy laser usable: ACTIVE_ENERGY_SKILL to the catcher.
			foreach (var cmd in new[] { "USER_CATCH_FISH", "USER_CATCH_SPECIAL_FISH", "USE_SKILL_CATCH_FISH" })
			{
				var caught = Battle.Handlers[cmd];
				Battle.Handlers[cmd] = (s, p) =>
				{
					caught(s, p);
					if (s.Player != null && RoomOf(s) != null && s.Player.Energy >= State.Battle.Energy) s.Send("ACTIVE_ENERGY_SKILL", Sfs.Obj("ec", 0));
				};
			}
		}

		// A skill cast in a fish room (the battle zone's, a challenge's): paid with a card, or the energy laser with the full energy bar; pushed to the room as cmd.
		void FireSkill(Session s, BattleRoom room, string cmd, ISFSObject p)
		{
			if (room == null) { s.Error(cmd, "ID_SERVICE_GET_INFO_ERROR"); return; }
			var pl = s.Player;
			int skill = p.GetInt("SkillID");
			if (skill == State.EnergySkill)
			{
				// the energy laser costs the full energy bar, no card
				if (pl.Energy < State.Battle.Energy) { s.Error(cmd, "ID_SERVICE_GET_INFO_ERROR"); return; }
				pl.Energy = 0;
			}
			else
			{
				var card = pl.Items.FirstOrDefault(i => i.Group == 2 && i.ShopId == skill && i.Quantity > 0);
				if (card == null) { s.Error(cmd, "ID_MESSAGE_NOT_ENOUGH_ITEM"); return; }
				card.Quantity--;
				// the lobby client keeps the inventory: it adds the change (-1 card)
				var lobby = Lobby.FindPlayer(pl.Id);
				if (lobby != null) lobby.Send("UPDATE_INVENTORY", Sfs.Obj("consumable_data", new SFSArray(), "skill_data", Sfs.Arr(new[] { Sfs.Obj("id", card.Id, "shop_id", card.ShopId, "itemGroupType", 2, "quantity", -1) })));
			}
			pl.CastSkill = skill;
			var cast = Sfs.Obj("ec", 0, "StationID", room.StationOf(s), "Angle", p.GetFloat("Angle"), "PosX", p.GetFloat("PosX"), "PosY", p.GetFloat("PosY"),
				"GunID", p.GetInt("GunID"), "SkillID", skill);
			foreach (var u in room.Users.Where(u => u.Ready)) u.Send(cmd, cast);
		}

		// The fish the cast skill reached (the client names them while the skill lasts) that are still in the room, bosses aside;
		// null, answered with an error, when that skill was not cast.
		List<BattleFish> SkillFish(Session s, BattleRoom room, string cmd, ISFSObject p)
		{
			if (room == null || s.Player.CastSkill != p.GetInt("SkillID")) { s.Error(cmd, "ID_SERVICE_GET_INFO_ERROR"); return null; }
			return Taken(room, p.GetSFSArray("ListFish"));
		}
	}

	public partial class GameState
	{
		public int SkillBet = 10;   // the bet a skill's catch pays at
		public int EnergySkill = 1001;   // the energy laser's skill id: fired with a full energy bar instead of a card
	}

	public partial class Player
	{
		[Newtonsoft.Json.JsonIgnore] public int CastSkill;
	}
}
