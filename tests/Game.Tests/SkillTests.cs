using System.Linq;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Skills in the normal battle, through the GameServer stand-in's battle zone (Skills.cs).
public class SkillTests
{
	const string Skills = "BCViewHelper/Battle/Battle/RightScene_Skill/SkillGroupsView/";
	const string More = Skills + "SkillItem/Skill_Container/ExtraSkillController/Container/";   // the extra skills (103, 104) the container button opens

	static GameServer.Player Player(GameServer.Server server, string user = "player1") { return server.Locked(s => s.FindAccount(user).Player); }

	/// <summary>
	/// Skill cards are the group 2 items, and a skill may be spread over several of them, so their
	/// quantities are summed.
	/// </summary>
	static int Cards(GameServer.Server server, int skill) { return server.Locked(s => s.FindAccount("player1").Player.Items.Where(i => i.Group == 2 && i.ShopId == skill).Sum(i => i.Quantity)); }

	// From the start into a normal battle as player1, with `cards` skill cards of each skill (the server's state set up first, if asked).
	static GameServer.Server Enter(int cards = 2, int gun = 2, System.Action<GameServer.GameState> setup = null)
	{
		var server = Play.Start();
		server.Locked(s =>
		{
			if (setup != null) setup(s);
			var p = s.FindAccount("player1").Player;
			// The seeded cards are dropped first, so each skill starts with exactly `cards`.
			p.Items.RemoveAll(i => i.Group == 2);
			// Gun 3 sits in gun group 2, so that group is owned and made active before the gun is.
			if (gun == 3) { p.GunGroups.Add(2); p.ActiveGunGroup = 2; }
			// The gun is added only if missing, so an owned gun is not listed twice.
			if (!p.Guns.Any(g => g.Id == gun)) p.Guns.Add(new GameServer.Equip { Id = gun });
			p.ActiveGun = gun;
			// Item ids are 500 plus the skill id, e.g. skill 101 becomes item 601. Skills 1, 3 and
			// 6 are the gun skills of guns 2, 1 and 3; 101 to 104 are the others.
			foreach (var id in new[] { 1, 3, 6, 101, 102, 103, 104 }) p.Items.Add(new GameServer.Item { Id = 500 + id, ShopId = id, Group = 2, Quantity = cards });
		});
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Login/TapToStart")));
		Play.Do("click Login/TapToStart");
		Play.Do("type Login/LoginView/inputAccount player1");
		Play.Do("type Login/LoginView/inputPass 123456");
		Play.Do("click Login/LoginView/LoginButton");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Central")));
		// A feature button takes clicks one second after it shows.
		Play.Until(() => false, 1.2f);
		// Capped at five, so a box that does not close cannot hold the test here.
		for (int i = 0; i < 5 && Play.Find("BCViewHelper/System/MessageBox") != null; i++) Play.Do("click BCViewHelper/System/MessageBox/CloseButton");
		if (Play.Shown("BCViewHelper/Popup/EventView")) Play.Do("click BCViewHelper/Popup/EventView/CloseButton");   // the login event, on some days
		Assert.StartsWith("clicked", Play.Do("click Central/BanCa/Feature"));
		// Entering a battle can take long, so the wait is 120 seconds, and a failure prints the
		// game state, the view tree and the logged errors.
		Assert.True(Play.Until(() => BCBattleController.Api != null && BCBattleController.Api.FishManager.Count > 0 && Play.Shown(Skills + "SkillItem/Skill_101"), 120), "no battle: " + BCConfig.Api.GameState + " " + Play.Do("show BCViewHelper") + string.Join("\n", Debug.Errors));
		Play.Until(() => false, 1);
		return server;
	}

	// The gun skill button arms the gun's skill (skill 1 of gun 2) while the player has a card.
	[Fact]
	public void TheGunSkillButtonArmsTheSkillOfTheActiveGun()
	{
		Enter();
		Assert.StartsWith("clicked", Play.Do("click " + Skills + "SkillItem/Skill_Gun"));
		Assert.Equal(1, SkillController.Api.SkillId);
		Assert.False(Play.Shown("BCViewHelper/Popup/BuyItemView"));
	}

	// With no card left the skill stays unarmed and the card purchase popup shows.
	[Fact]
	public void ASkillWithNoCardsLeftOpensTheCardPurchase()
	{
		// No cards, with gun 1 in use.
		var server = Enter(0, 1);
		Play.Do("click " + Skills + "SkillItem/Skill_Gun");
		Assert.Equal(0, SkillController.Api.SkillId);
		Assert.True(Play.Until(() => Play.Find("BuyItemView") != null), string.Join("\n", Debug.Errors));
	}

	// Slow/stun (101) spends a card on the server and feeds the catch requests' skill_effect_list for its duration.
	[Fact]
	public void SlowSkillSpendsACardAndMarksTheCatches()
	{
		var server = Enter();
		Play.Do("click " + Skills + "SkillItem/Skill_101");
		Assert.True(Play.Until(() => SkillController.Api.SkillEffectList().Contains(101)), string.Join("\n", Debug.Errors));
		// Two cards at the start, one spent, so 1 is left.
		Assert.Equal(1, Cards(server, 101));
		Assert.True(Play.Until(() => Play.Find(Skills + "SkillItem/Skill_101/SkillQuantityText").GetComponent<Text>().text == "x1"));
	}

	// Freeze (102) puts the ice fader over the board and freezes the fish on screen.
	[Fact]
	public void FreezeSkillFreezesTheFishOnScreen()
	{
		var server = Enter();
		Play.Do("click " + Skills + "SkillItem/Skill_102");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Battle/Battle/EffectContent/Skill_Ice_fader")), string.Join("\n", Debug.Errors));
		Assert.Equal(1, Cards(server, 102));
		Assert.True(BCBattleController.Api.FishManager.Values.Any(f => f.IsPause));
	}

	// Rapid fire (103) adds the skill's bullet speed for its duration.
	[Fact]
	public void RapidFireSkillSpeedsUpTheGun()
	{
		var server = Enter();
		// Skills 103 and 104 sit in the extra panel, which the container button has to open first.
		Play.Do("click " + Skills + "SkillItem/Skill_Container");
		Play.Do("click " + More + "SkillItem/Skill_103");
		Assert.True(Play.Until(() => BCConfig.Api.ListSpeedEffect.ContainsKey(EnumGunSpeedSource.SKILL_SPEED)), string.Join("\n", Debug.Errors));
		Assert.Equal(1, Cards(server, 103));
	}

	// Lock fish (104) starts the lock mode and shows the LOCK_FISH skill hint.
	[Fact]
	public void LockFishSkillStartsTheLockModeWithItsHint()
	{
		var server = Enter();
		Play.Do("click " + Skills + "SkillItem/Skill_Container");
		Play.Do("click " + More + "SkillItem/Skill_104");
		// The button stays closed while the lock mode runs.
		Assert.True(Play.Until(() => !Play.Find(More + "SkillItem/Skill_104").GetComponent<Button>().interactable), string.Join("\n", Debug.Errors));
		Assert.Equal(1, Cards(server, 104));
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Battle/Battle/EffectContent/GunHint")), string.Join("\n", Debug.Errors));
		Assert.Equal("Chạm vào một con cá để khóa mục tiêu", Play.Find("BCViewHelper/Battle/Battle/EffectContent/GunHint/TextContainer/PoppingText").GetComponent<Text>().text);
	}

	// BCExtraSkillController: the container button opens the panel of the extra skills; a shot closes it.
	[Fact]
	public void TheContainerButtonOpensTheExtraSkillsAndAShotClosesThem()
	{
		Enter();
		Assert.False(Play.Shown(More + "SkillItem/Skill_103"));
		Assert.StartsWith("clicked", Play.Do("click " + Skills + "SkillItem/Skill_Container"));
		Assert.True(Play.Shown(More + "SkillItem/Skill_103") && Play.Shown(More + "SkillItem/Skill_104"));
		// A shot anywhere on the board.
		Play.Do("tap 640 400");
		Assert.True(Play.Until(() => !Play.Shown(More + "SkillItem/Skill_103")));
	}

	// A spent skill card floats "-1" by its button.
	[Fact]
	public void ASpentCardFloatsTheCountChangeByTheSkillButton()
	{
		Enter();
		Play.Do("click " + Skills + "SkillItem/Skill_102");
		Assert.True(Play.Until(() => Play.Shown(Skills + "SkillItem/Skill_102/SkillFloatingText/SkillText")), string.Join("\n", Debug.Errors));
		Assert.Equal("-1", Play.Find(Skills + "SkillItem/Skill_102/SkillFloatingText/SkillText").GetComponent<Text>().text);
	}

	// A catch that fills the energy bar shows the seat's energy button; it arms the laser (1001), which the tap fires for the full bar, and the fish along its beam are caught.
	[Fact]
	public void AFullEnergyBarArmsTheLaserThatCatchesTheFishInItsBeam()
	{
		var server = Enter();
		// Every fish dies to one hit and always pays, and the player is one short of the battle's
		// full energy, so the first catch fills the bar.
		server.Locked(s => { s.Battle.Fish.ForEach(k => { k.Rate = 100; k.Hp = 1; }); s.FindAccount("player1").Player.Energy = s.Battle.Energy - 1; });
		const string Seat = "BCViewHelper/Battle/Battle/UserInDeskList_0/";
		Assert.False(Play.Shown(Seat + "EnergySkillButton"));
		// shots at the fish until one is caught
		Assert.True(Play.Until(() => { Play.Do("tap " + Play.At(BCBattleController.Api.FishManager.Values.First().transform.position)); return Play.Shown(Seat + "EnergySkillButton"); }, 20), string.Join("\n", Debug.Errors));
		Assert.Equal(1f, Play.Find(Seat + "EnergyBar").GetComponent<Image>().fillAmount);
		Assert.StartsWith("clicked", Play.Do("click " + Seat + "EnergySkillButton"));
		Assert.Equal(1001, SkillController.Api.SkillId);
		// the beam rises from the gun: fired once the shots are gone (and their delay is over) and a fish swims above it
		var gun = BCBattleController.Api.BattleView.GetGunPosition(0);
		Play.Until(() => false, 0.5f);
		// The beam goes straight up, so a fish within one unit of the gun's x is on its line.
		Assert.True(Play.Until(() => BCBattleController.Api.BattleView.BulletContent.childCount == 0 && BCBattleController.Api.FishManager.Values.Any(f => Mathf.Abs(f.transform.position.x - gun.x) < 1f), 30), "no fish above the gun");
		long gold = Player(server).Gold;
		// Five units above the gun, along the beam.
		Play.Do("tap " + Play.At(gun + Vector3.up * 5));
		Assert.True(Play.Until(() => Player(server).Gold > gold), string.Join("\n", Debug.Errors));
		// Firing spent the full bar, so energy is below the battle's full energy again.
		Assert.True(Player(server).Energy < server.Locked(s => s.Battle.Energy));
		Assert.True(Play.Until(() => !Play.Shown(Seat + "EnergySkillButton") && Play.Find(Seat + "EnergyBar").GetComponent<Image>().fillAmount < 1f));
	}

	// The armed gun skill fires where the player taps: the server spends a card, and the fish the projectile's blast reaches are caught and paid;
	// a wheel fish among them spins for the item the server drew.
	[Fact]
	public void TheArmedGunSkillFiresAtTheTapAndCatchesTheFishItReaches()
	{
		// The board holds only kind 9, at a fixed multiple of 3, so the caught fish is the one
		// whose wheel the last asserts look for.
		var server = Enter(setup: s => s.Battle.Fish = new System.Collections.Generic.List<GameServer.BattleFishKind> { new GameServer.BattleFishKind { Kind = 9, MultipleMin = 3, MultipleMax = 3 } });
		long gold = Player(server).Gold;
		Play.Do("click " + Skills + "SkillItem/Skill_Gun");
		// Taken before the tap, so its FishId can be checked once it is caught.
		var fish = BCBattleController.Api.FishManager.Values.First();
		Play.Do("tap " + Play.At(fish));
		Assert.True(Play.Until(() => Player(server).Gold > gold), string.Join("\n", Debug.Errors));
		Assert.Equal(1, Cards(server, 1));
		Assert.True(Play.Until(() => !BCBattleController.Api.FishManager.ContainsKey(fish.FishId)));
		Assert.True(Play.Until(() => Play.Find("BCViewHelper/Battle/Battle/UserInDeskList_0/WheelFX") != null), "no wheel");
		Assert.NotNull(Play.Find("BCViewHelper/Battle/Battle/UserInDeskList_0/WheelFX").GetComponent<BCSpinFishFxView>().dropItem);
	}

	// The explosion skill of gun 3 (skill 6) blasts the whole board after its cast; the server catches what the blast reached.
	[Fact]
	public void TheExplosionSkillCatchesTheFishAcrossTheBoard()
	{
		// Gun 3, whose skill is 6.
		var server = Enter(2, 3);
		long gold = Player(server).Gold;
		Play.Do("click " + Skills + "SkillItem/Skill_Gun");
		Assert.Equal(6, SkillController.Api.SkillId);
		// The blast covers the whole board, so the tap point does not matter.
		Play.Do("tap 640 400");
		// The spent card marks the cast; the gold comes only once the blast lands.
		Assert.True(Play.Until(() => Cards(server, 6) == 1), "cast");
		Assert.True(Play.Until(() => Player(server).Gold > gold), Play.Do("show Battle/BulletContent") + string.Join("\n", Debug.Errors));
	}

	// Triple lightning (skill 3 of gun 1) strikes along the line to the tap; the server catches the fish it struck.
	[Fact]
	public void TripleLightningCatchesTheFishAlongItsLine()
	{
		var server = Enter();
		// the seat's gun button opens the gun list; gun 1 is put in use
		Assert.StartsWith("clicked", Play.Do("click Battle/UserInDeskList_0/ChangeGunButton"));
		Assert.True(Play.Until(() => Play.Shown("ChangeSkinItemView/Scroller/_Container/_Line0/_Cell0/ItemSelectButton")));
		Play.Do("click ChangeSkinItemView/Scroller/_Container/_Line0/_Cell0/ItemSelectButton");
		Assert.StartsWith("clicked", Play.Do("click ChangeSkinItemView/PurchaseButton"));
		// Waits for both the server's active gun and the seat's gun 1 model.
		Assert.True(Play.Until(() => Player(server).ActiveGun == 1 && Play.Find("Battle/UserInDeskList_0/Gun/gun_1_up") != null));
		long gold = Player(server).Gold;
		Play.Do("click " + Skills + "SkillItem/Skill_Gun");
		Assert.Equal(3, SkillController.Api.SkillId);
		Play.Do("tap 640 700");
		Assert.True(Play.Until(() => Cards(server, 3) == 1), "cast");
		Assert.True(Play.Until(() => Player(server).Gold > gold), string.Join("\n", Debug.Errors));
	}
}
