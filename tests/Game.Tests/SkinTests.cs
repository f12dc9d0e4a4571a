using System;
using System.Linq;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The weapon room (Central's Weapon button -> BattleShopDemo: ChangeSkinView on a demo battle view) and the
// skin popups, from the start of the player, through the skin commands of the GameServer stand-in (stubs/GameServer/Skins.cs).
public class SkinTests
{
	/// <summary>
	/// Seat is a prefix; the seat index is appended to it.
	/// </summary>
	const string Room = "BCViewHelper/Battle/BattleShopDemo", Box = "BCViewHelper/System/MessageBox", Seat = "BCViewHelper/Battle/Battle/UserInDeskList_";

	/// <summary>
	/// Returns null when the object is missing, so an assert fails on the value rather than
	/// throwing.
	/// </summary>
	static string Text(string path) { var go = Play.Find(path); return go == null ? null : go.GetComponent<Text>().text; }

	static GameServer.Server Open(string user = "player1", Action<GameServer.GameState> setup = null)
	{
		var server = Lobby(user, setup);
		Assert.StartsWith("clicked", Play.Do("click Central/Weapon"));
		Assert.True(Play.Until(() => Play.Shown(Room)));
		// Half a second for the room to settle before its buttons are used.
		Play.Until(() => false, 0.5f);
		return server;
	}

	static GameServer.Server Lobby(string user, Action<GameServer.GameState> setup)
	{
		var server = Play.LogIn(user, setup);
		Play.Until(() => false, 1.2f);   // a feature button takes clicks one second after it shows
		CloseBoxes();
		return server;
	}

	// From the lobby into a normal battle room (Central/BanCa), seated with fish on the board.
	static GameServer.Server Battle(string user, Action<GameServer.GameState> setup)
	{
		var server = Lobby(user, setup);
		Assert.StartsWith("clicked", Play.Do("click Central/BanCa/Feature"));
		Assert.True(Play.Until(() => Play.Shown(Seat + "0") && BCBattleController.Api.FishManager.Count > 0), "not seated");
		Play.Until(() => false, 0.5f);
		return server;
	}

	static void CloseBoxes()
	{
		// The 0.1 second pause gives a closed box time to go before the next check. The cap of
		// five keeps a box that will not close from holding the test.
		for (int i = 0; i < 5 && Play.Find(Box) != null; i++) { Play.Do("click " + Box + "/CloseButton"); Play.Until(() => false, 0.1f); }
	}

	static GameServer.Player Me(GameServer.Server server, string user = "player1") { return server.Locked(s => s.FindAccount(user).Player); }

	// The path of the object named name under the room (the list cells, the renamed purchase button), null if none.
	static string Under(string name)
	{
		Transform t = null;
		// Polls for up to two seconds and matches only active objects, so a hidden object with the
		// same name is passed over.
		Play.Until(() => (t = Play.Find(Room)?.GetComponentsInChildren<Transform>().FirstOrDefault(x => x.name == name && x.gameObject.activeInHierarchy)) != null, 2);
		if (t == null) return null;
		var path = t.name;
		// Walks up to the root, so the path begins at BCViewHelper and can be given straight to
		// the console.
		for (var p = t.parent; p != null; p = p.parent) path = p.name + "/" + path;
		return path;
	}

	/// <summary>
	/// A missing object yields "not found &lt;name&gt;", so an assert on "clicked" fails with the
	/// name shown.
	/// </summary>
	static string Click(string name) { var path = Under(name); return path == null ? "not found " + name : Play.Do("click " + path); }

	/// <summary>
	/// The tick icon is a sibling of the item, e.g. ".../X/ClickItem_wing_1" gives
	/// ".../X/TickIcon".
	/// </summary>
	static bool Ticked(string item) { var path = Under(item); return path != null && Play.Shown(path.Substring(0, path.LastIndexOf('/')) + "/TickIcon"); }

	// The room itself: the Weapon button opens the demo room over the lobby; the demo seat and the resource bars show the player.
	[Fact]
	public void TheWeaponButtonOpensTheDemoRoomWithThePlayersSeat()
	{
		Open();
		Assert.Equal(GAME_STATE.DEMO, BCConfig.Api.GameState);
		Assert.False(Play.Shown("BCViewHelper/Main/Central"));
		Assert.Equal("Player One", Text(Room + "/UserInDeskList_0/NameText"));
		// The gold is shown with thousands separators.
		Assert.Equal("500,000", Text(Room + "/UserInDeskList_0/GoldText"));
		Assert.Equal("500,000", Text(Room + "/ResourcesTexts_0"));
		Assert.Equal("120", Text(Room + "/ResourcesTexts_1"));
		Assert.Equal(2, Play.Find(Room).GetComponent<BCBattleView>().UserInDeskList[0].CurrentGunKindInfo.ID);
	}

	// The demo fish swim in on their own; a tap fires the demo tank's bullet at one, which catches it locally (no server gold).
	[Fact]
	public void TheDemoTankShootsAndCatchesTheDemoFishLocally()
	{
		var server = Open();
		BCFish fish = null;
		Assert.True(Play.Until(() => (fish = Play.Find(Room).GetComponentsInChildren<BCFish>().FirstOrDefault()) != null, 5), "no demo fish");
		Play.Do("tap " + Play.At(fish));
		Assert.True(Play.Until(() => fish.CurrentState == FISH_STATE.DIE, 3), "the fish is not caught");
		Assert.StartsWith("+", Text(Room + "/EffectContent/SmallFishFX/CoinText"));
		// The demo catch is local, so the server gold stays at its seeded 500,000.
		Assert.Equal(500000, Me(server).Gold);
	}

	// The skill button arms the demo gun's skill (skill 1 of gun 2); a tap fires its projectile instead of a bullet, the
	// blast catches the fish locally, and the skill ends.
	[Fact]
	public void TheDemoGunSkillFiresItsProjectileAtTheTapAndCatchesTheFish()
	{
		var server = Open();
		Assert.StartsWith("clicked", Play.Do("click " + Room + "/SkillGunActiveButton"));
		Assert.Equal(1, SkillController.Api.SkillId);
		BCFish fish = null;
		Assert.True(Play.Until(() => (fish = Play.Find(Room).GetComponentsInChildren<BCFish>().FirstOrDefault()) != null, 5), "no demo fish");
		Play.Do("tap " + Play.At(fish));
		// Checked straight after the tap, before the projectile lands.
		Assert.True(SkillController.Api.IsCastSkill);
		Assert.Contains(Play.Find(Room).GetComponentsInChildren<Transform>(), t => t.name == "Skill_2_projectile");
		Assert.True(Play.Until(() => fish.CurrentState == FISH_STATE.DIE, 3), "the fish is not caught");
		Assert.True(Play.Until(() => SkillController.Api.SkillId == 0, 10), "the skill does not end");
		Assert.Equal(500000, Me(server).Gold);
	}

	// The group arrows change the shown gun group and its guns; the tabs list the wings, borders and frames.
	[Fact]
	public void GroupArrowsAndTabsBrowseTheGunGroupsWingsBordersAndFrames()
	{
		Open();
		Assert.Contains("Nhóm súng Đồng", Text(Room + "/GroupName"));
		Assert.NotNull(Under("ClickItem_gun_2"));
		Assert.StartsWith("clicked", Play.Do("click BattleShopDemo/ChangeRightGroupButton"));
		Assert.Contains("Nhóm súng Bạc", Text(Room + "/GroupName"));
		Assert.NotNull(Under("ClickItem_gun_3"));
		Assert.StartsWith("clicked", Play.Do("click BattleShopDemo/WingTabButton"));
		Assert.NotNull(Under("ClickItem_wing_2"));
		Assert.True(Ticked("ClickItem_wing_1"));
		Click("ClickItem_wing_2");
		Assert.Equal("Đôi cánh của rồng biển", Text(Room + "/DescriptionText"));
		Assert.Contains("50", Text(Room + "/CostText"));
		// ChangeBoardTab(2) (BorderTabButton) lists the frames (icons b_icon_<id>), ChangeBoardTab(3) the borders, as the code has it.
		Assert.StartsWith("clicked", Play.Do("click BattleShopDemo/BorderTabButton"));
		Assert.True(Ticked("ClickItem_b_icon_1"));
		Assert.StartsWith("clicked", Play.Do("click BattleShopDemo/FrameTabButton"));
		Assert.True(Ticked("ClickItem_border_1"));
	}

	// Buying a wing takes its price from the player on the server, and the wing becomes the one in use.
	[Fact]
	public void BuyingAWingPaysItsPriceAndPutsItInUse()
	{
		var server = Open();
		Play.Do("click BattleShopDemo/WingTabButton");
		Click("ClickItem_wing_2");
		Assert.StartsWith("clicked", Click("PurchaseButton_Wing_2_ID_GUI_BUY"));
		// 120 gems minus the wing's cost of 50 leaves 70.
		Assert.True(Play.Until(() => Me(server).ActiveWing == 2 && Text(Room + "/ResourcesTexts_1") == "70"));
		Assert.Equal(70, Me(server).Gem);
		Assert.Contains(Me(server).Wings, w => w.Id == 2);
		Assert.True(Play.Until(() => Ticked("ClickItem_wing_2")));
		Assert.Equal(2, BCModel.Api.Player.InfoBase.Active_Wing);
	}

	// A frame (BUY_FRAME, gold) and a border (BUY_BORDER, gems) are bought at the config's prices and put in use.
	[Fact]
	public void BuyingAFrameAndABorderPaysAndPutsThemInUse()
	{
		var server = Open();
		Play.Do("click BattleShopDemo/BorderTabButton");
		Click("ClickItem_b_icon_2");
		Assert.Equal("Khung vàng lấp lánh", Text(Room + "/DescriptionText"));
		Assert.StartsWith("clicked", Click("PurchaseButton_frame_2_ID_GUI_BUY"));
		Assert.True(Play.Until(() => Me(server).ActiveFrame == 2 && Ticked("ClickItem_b_icon_2")));
		// The frame costs 500 gold.
		Assert.Equal(500000 - 500, Me(server).Gold);
		Assert.Contains(2, Me(server).Frames);
		Play.Do("click BattleShopDemo/FrameTabButton");
		Click("ClickItem_border_2");
		Assert.StartsWith("clicked", Click("PurchaseButton_Border_2_ID_GUI_BUY"));
		Assert.True(Play.Until(() => Me(server).AvatarBorder == 2 && Ticked("ClickItem_border_2")));
		// The border costs 10 gems.
		Assert.Equal(120 - 10, Me(server).Gem);
		Assert.Equal(2, BCModel.Api.Player.InfoBase.Active_Border);
	}

	// A bought wing is celebrated ("NewWing": its name); its use button closes the celebration.
	[Fact]
	public void ABoughtWingIsCelebratedUntilUsed()
	{
		Open();
		Play.Do("click BattleShopDemo/WingTabButton");
		Click("ClickItem_wing_2");
		// Cleared just before the purchase, so only errors from the celebration are counted.
		Debug.Errors.Clear();
		Assert.StartsWith("clicked", Click("PurchaseButton_Wing_2_ID_GUI_BUY"));
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/System/NewWing(Clone)")));
		Assert.Equal("Cánh Rồng", Text("BCViewHelper/System/NewWing(Clone)/GunNameText"));
		Assert.True(Debug.Errors.Count == 0, string.Join("\n", Debug.Errors));
		Assert.StartsWith("clicked", Play.Do("click BCViewHelper/System/NewWing(Clone)/WING_2"));
		Assert.True(Play.Until(() => Play.Find("BCViewHelper/System/NewWing(Clone)") == null));
	}

	const string List = "BCViewHelper/Popup/ChangeSkinItemView", ListCells = List + "/Scroller/_Container/_Line0/";

	// The gun list; a gun not owned is bought through the confirmation (BUY_GUN), and the room shows its group in use.
	[Fact]
	public void TheGunListBuysAGunThroughTheConfirmation()
	{
		var server = Open();
		Assert.StartsWith("clicked", Play.Do("click BattleShopDemo/ShowAllGroupButton"));
		Assert.True(Play.Until(() => Play.Shown(ListCells + "_Cell2/ItemSelectButton")));
		Assert.Equal("Súng Bạc", Text(ListCells + "_Cell2/SkinName"));
		Assert.Equal("100", Text(ListCells + "_Cell2/Cost"));
		Assert.True(Play.Shown(ListCells + "_Cell1/TickIcon"));
		Play.Do("click " + ListCells + "_Cell2/ItemSelectButton");
		Assert.Equal("Mua", Text(List + "/PurchaseButton/Text"));
		Assert.StartsWith("clicked", Play.Do("click " + List + "/PurchaseButton"));
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/PopupNotify/BuySkinItemConfirm")));
		Assert.Equal("Súng Bạc", Text("BuySkinItemConfirm/ItemName"));
		Assert.Equal("100", Text("BuySkinItemConfirm/PurchaseValue"));
		Assert.StartsWith("clicked", Play.Do("click BuySkinItemConfirm/PurchaseButton"));
		Assert.True(Play.Until(() => Me(server).Guns.Any(g => g.Id == 3) && !Play.Shown(List)));
		// 120 gems minus the gun's cost of 100 leaves 20.
		Assert.Equal(20, Me(server).Gem);
		Assert.Equal(3, Me(server).ActiveGun);
		Assert.True(Play.Until(() => Me(server).ActiveGunGroup == 2 && Text(Room + "/GroupName").Contains("Nhóm súng Bạc")));
		Assert.Equal(3, BCModel.Api.Player.InfoBase.Active_Gun);
	}

	// A gun list cell's info button describes the gun: group, name; closing hides it.
	[Fact]
	public void TheInfoButtonDescribesAGun()
	{
		Open();
		Play.Do("click BattleShopDemo/ShowAllGroupButton");
		Assert.True(Play.Until(() => Play.Shown(ListCells + "_Cell2/SkinInfoButton")));
		Assert.StartsWith("clicked", Play.Do("click " + ListCells + "_Cell2/SkinInfoButton"));
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/PopupNotify/ChangeSkinItemInfoView/GunGo")));
		Assert.Equal("Nhóm súng Bạc", Text("ChangeSkinItemInfoView/GroupName"));
		Assert.Equal("Súng Bạc", Text("ChangeSkinItemInfoView/GunName"));
		Assert.StartsWith("clicked", Play.Do("click ChangeSkinItemInfoView/CloseButton"));
		Assert.True(Play.Until(() => !Play.Shown("BCViewHelper/PopupNotify/ChangeSkinItemInfoView")));
	}

	// Below the gun's VIP level the buy button is closed and says so; a client that still thinks its VIP level is enough
	// sends BUY_GUN, and the server (VIP level from its own state, the requirement from gun_config) refuses it.
	[Fact]
	public void AVipGatedGunCannotBeBoughtBelowItsVipLevel()
	{
		// Player2 is given gun group 2, so gun 3 is listed in its room.
		var server = Open("player2", s => s.FindAccount("player2").Player.GunGroups.Add(2));
		Play.Do("click BattleShopDemo/ChangeRightGroupButton");
		Assert.StartsWith("clicked", Click("ClickItem_gun_3"));
		var buy = Play.Find(Room).GetComponent<ChangeSkinView>().PurchaseButton;
		Assert.False(buy.interactable);
		Assert.Equal("Cần VIP 1", buy.transform.Find("Text").GetComponent<Text>().text);

		// Starts the whole game over as player1.
		server = Open();
		// Set after player1 has logged in, so the client keeps the VIP level it loaded and still
		// offers the buy button.
		server.Locked(s => s.FindAccount("player1").Player.Vip = 0);
		Play.Do("click BattleShopDemo/ChangeRightGroupButton");
		Click("ClickItem_gun_3");
		Assert.StartsWith("clicked", Click("PurchaseButton_Gun_3_ID_GUI_BUY"));
		Assert.True(Play.Until(() => Play.Find(Box) != null));
		Assert.Equal("Không đủ cấp VIP", Text(Box + "/MessageText"));
		Assert.DoesNotContain(Me(server).Guns, g => g.Id == 3);
		// The gems are untouched after the refusal.
		Assert.Equal(120, Me(server).Gem);
	}

	// Using an owned gun equips it (and its group) on the server and moves the tick.
	[Fact]
	public void UsingAnOwnedGunEquipsItOnTheServer()
	{
		var server = Open();
		Assert.Equal(2, Me(server).ActiveGun);
		Click("ClickItem_gun_1");
		Assert.StartsWith("clicked", Click("PurchaseButton_Gun_1_ID_GUI_USE"));
		Assert.True(Play.Until(() => Me(server).ActiveGun == 1 && Ticked("ClickItem_gun_1")));
		Assert.Equal(1, Me(server).ActiveGunGroup);
		Assert.False(Ticked("ClickItem_gun_2"));
	}

	// An item the server no longer counts as owned is not equipped: the server's message shows, the old one stays.
	[Fact]
	public void EquippingAnItemNotOwnedIsRefused()
	{
		var server = Open();
		Click("ClickItem_gun_1");
		// Removed after the cell is picked, so the client still offers USE while the server no
		// longer counts the gun as owned.
		server.Locked(s => s.FindAccount("player1").Player.Guns.RemoveAll(g => g.Id == 1));
		Assert.StartsWith("clicked", Click("PurchaseButton_Gun_1_ID_GUI_USE"));
		Assert.True(Play.Until(() => Play.Find(Box) != null));
		Assert.Equal("Bạn chưa sở hữu vật phẩm này", Text(Box + "/MessageText"));
		Assert.Equal(2, Me(server).ActiveGun);
		Assert.Equal(2, BCModel.Api.Player.InfoBase.Active_Gun);
	}

	// The back button leaves the weapon room for the lobby.
	[Fact]
	public void BackLeavesTheWeaponRoomForTheLobby()
	{
		Open();
		Assert.StartsWith("clicked", Play.Do("click BattleShopDemo/BackButton"));
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Central") && Play.Find(Room) == null));
		Assert.Equal(GAME_STATE.LOBBY, BCConfig.Api.GameState);
	}

	// In battle the seat's wing button lists the owned wings; a pick is changed on the server and pushed to the room, whose
	// seats show the wing (also another player's change).
	[Fact]
	public void AWingChangedInBattleIsPushedToTheRoom()
	{
		var server = Battle("player1", s => { s.FindAccount("player1").Player.Wings.Add(new GameServer.Equip { Id = 2 }); s.FindAccount("player2").Player.Wings.Add(new GameServer.Equip { Id = 2 }); });
		Assert.StartsWith("clicked", Play.Do("click " + Seat + "0/ChangeWingButton"));
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Popup/ChangeWingView/Wing_2")));
		Assert.Equal("Cánh Rồng", Text("ChangeWingView/Wing_2/Text"));
		Assert.False(Play.Find("ChangeWingView/Wing_1").GetComponent<Button>().interactable);
		Assert.StartsWith("clicked", Play.Do("click ChangeWingView/Wing_2"));
		Assert.True(Play.Until(() => Me(server).ActiveWing == 2 && Play.Find(Seat + "0/Gun/WingContainer/wing_2") != null));
		Assert.Equal(2, BCModel.Api.Player.InfoBase.Active_Wing);
		Assert.False(Play.Find("ChangeWingView/Wing_2").GetComponent<Button>().interactable);

		// Player2 takes seat 1.
		var other = Play.SeatPlayer2(server);
		Assert.True(Play.Until(() => Play.Shown(Seat + "1")));
		// Sent through player2's own client, so seat 1 must change by the room push alone.
		other.Send("CHANGE_WING", "id", 2);
		Assert.True(Play.Until(() => Play.Find(Seat + "1/Gun/WingContainer/wing_2") != null));
		Assert.Equal(2, Me(server, "player2").ActiveWing);
	}

	const string Expired = "BCViewHelper/PopupNotify/EquipmentExpNotify";

	// A rented gun in use that runs out in battle is announced with its cost; closing goes back to the default gun.
	// A run-out wing is bought again from the notice (BUY_WING) and stays in use.
	[Fact]
	public void EquipmentRunningOutInBattleIsRevertedOrBoughtAgain()
	{
		// The wing is given an expiry of long.MaxValue, so it does not run out until that expiry
		// is set to 1 below.
		var server = Battle("player1", s => { var p = s.FindAccount("player1").Player; p.Wings.Add(new GameServer.Equip { Id = 2, ExpireAt = long.MaxValue }); p.ActiveWing = 2; });
		// The gun in use gets an expiry of 1, so it runs out while the player is seated.
		server.Locked(s => Me(server).Guns.Single(g => g.Id == 2).ExpireAt = 1);
		Assert.True(Play.Until(() => Play.Shown(Expired)));
		Assert.Equal("Súng Đồng Lớn", Text(Expired + "/ItemNameText"));
		Assert.Equal("1,000", Text(Expired + "/CostText"));
		Assert.StartsWith("clicked", Play.Do("click " + Expired + "/CloseButton"));
		// Closing the notice puts gun 1 in use on the seat, in the client's model and on the
		// server.
		Assert.True(Play.Until(() => BCBattleController.Api.BattleView.UserInDeskList[0].CurrentGunKindInfo.ID == 1 && !Play.Shown(Expired)));
		Assert.Equal(1, BCModel.Api.Player.InfoBase.Active_Gun);
		Assert.Equal(1, Me(server).ActiveGun);

		server.Locked(s => Me(server).Wings.Single(w => w.Id == 2).ExpireAt = 1);
		Assert.True(Play.Until(() => Play.Shown(Expired + "/BuyGroupGo/BuyButton")));
		Assert.Equal("Cánh Rồng", Text(Expired + "/ItemNameText"));
		Assert.StartsWith("clicked", Play.Do("click " + Expired + "/BuyGroupGo/BuyButton"));
		// After the purchase the wing's expiry is 0.
		Assert.True(Play.Until(() => Me(server).Wings.Any(w => w.Id == 2 && w.ExpireAt == 0) && !Play.Shown(Expired)));
		// The wing again costs 50 gems: 120 minus 50 leaves 70.
		Assert.Equal(70, Me(server).Gem);
		Assert.Equal(2, Me(server).ActiveWing);
	}
}
