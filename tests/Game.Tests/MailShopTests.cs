/*
 * Tests the mailbox, shop, quick-buy and top-up from the login screen, checking the views' rows
 * and texts and the server player's gold, gems, items and mail status. LogIn can first change the
 * game state under the server's lock, so a seeded value such as low gold is in place before the
 * client loads the player. Cells counts the active rows of a scroller, and most tests compare it
 * to the expected number of mails or shop items. Some checks call the game service or controller
 * directly, skipping the disabled button, to show that the server refuses a repeated or
 * unaffordable request on its own.
 */
using System.Linq;
using Studio;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The mail, the shop, the quick-buy and the top-up, from the start of the player through the console and the GameServer stand-in.
public class MailShopTests
{
	const string Mail = "BCViewHelper/Popup/MailView", Shop = "BCViewHelper/Popup/ShopView", Buy = "BCViewHelper/PopupNotify/BuyItemView";
	const string MessageBox = "BCViewHelper/System/MessageBox";

	static string Text(string path) { var go = Play.Find(path); return go == null ? null : go.GetComponent<Text>().text; }

	static GameServer.Player Player(GameServer.Server server, string user) { return server.Locked(s => s.FindAccount(user).Player); }

	/// <summary>
	/// Counts only active children named _Cell under the scroller's _Container, so inactive rows
	/// left over from reuse are not counted. Returns 0 when the container does not exist.
	/// </summary>
	static int Cells(string scroller) { var c = Play.Find(scroller + "/_Container"); return c == null ? 0 : Enumerable.Range(0, c.transform.childCount).Count(i => c.transform.GetChild(i).name.StartsWith("_Cell") && c.transform.GetChild(i).gameObject.activeSelf); }

	static void Wait(float seconds) { Play.Until(() => false, seconds); }

	static GameServer.Server LogIn(string user, System.Action<GameServer.GameState> before = null)
	{
		var server = Play.Start();
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Login/TapToStart")));
		// Runs before the login, so the player the client loads already has the change.
		if (before != null) server.Locked(before);
		Play.Do("click Login/TapToStart");
		Play.Do("type Login/LoginView/inputAccount " + user);
		Play.Do("type Login/LoginView/inputPass 123456");
		Play.Do("click Login/LoginView/LoginButton");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Central")));
		Wait(1.5f);   // the lobby's feature buttons ignore presses in their first second
		// Closes at most five message boxes, pausing 0.1 s after each.
		for (int i = 0; i < 5 && Play.Find(MessageBox) != null; i++) { Play.Do("click " + MessageBox + "/CloseButton"); Wait(0.1f); }
		return server;
	}

	static void OpenMailbox()
	{
		Assert.StartsWith("clicked", Play.Do("click Central/Mail/Feature"));
		// Waits for the first row and for the loading view to go away, then lets 0.3 s pass so the
		// detail pane is filled.
		Assert.True(Play.Until(() => Play.Shown(Mail + "/Scroller/_Container/_Cell0") && !Play.Shown("BCViewHelper/System/Loading")));
		Wait(0.3f);
	}

	[Fact]
	public void TheMailboxListsTheMailsWithTheFirstSelectedOrSaysItIsEmpty()
	{
		LogIn("newbie");
		// The newbie account has no mail, so the button shows the empty-mailbox message and does
		// not open the view.
		Play.Do("click Central/Mail/Feature");
		Assert.True(Play.Until(() => Play.Shown(MessageBox)));
		Assert.Equal("Hộp thư trống", Text(MessageBox + "/MessageText"));
		Assert.False(Play.Shown(Mail));

		LogIn("player1");
		OpenMailbox();
		// player1 has three mails. The first one is selected on opening, so its title and its two
		// reward rows show in the detail pane.
		Assert.Equal(3, Cells(Mail + "/Scroller"));
		Assert.Equal("Quà từ Admin", Text(Mail + "/Scroller/_Container/_Cell0/txtTitle"));
		Assert.Equal("Thông báo", Text(Mail + "/Scroller/_Container/_Cell2/txtTitle"));
		Assert.Equal("Quà từ Admin", Text(Mail + "/Detail/txtTitle"));
		Assert.Equal(2, Cells(Mail + "/Detail/Scroller"));
		// x10K is the compact form of 10,000.
		Assert.Equal("x10K", Text(Mail + "/Detail/Scroller/_Container/_Cell0/QuantityText"));
	}

	[Fact]
	public void ReadingAMailShowsItAndMarksTheNewOneRead()
	{
		var server = LogIn("player1");
		OpenMailbox();
		// Opening selects mail 1, and the server marks it status 1. The client row shows Read.
		Assert.True(Play.Until(() => server.Locked(s => Player(server, "player1").Mails.First(m => m.Id == 1).Status == 1)));
		Assert.Equal(EnumMailItemStatus.Read, Play.Find(Mail + "/Scroller/_Container/_Cell0").GetComponent<BCMailItemView>().Data.Status);
		Assert.StartsWith("clicked", Play.Do("click " + Mail + "/Scroller/_Container/_Cell2"));
		Wait(0.3f);
		Assert.Equal("Thông báo", Text(Mail + "/Detail/txtTitle"));
		Assert.Equal("Chào mừng đến với Bắn cá", Text(Mail + "/Detail/txtDesc"));
		// The notice mail carries no rewards, so the reward area is hidden.
		Assert.False(Play.Shown(Mail + "/Detail/goReward"));
	}

	[Fact]
	public void ClaimingAMailGivesItsItemsOnlyOnce()
	{
		var server = LogIn("player1");
		var p = Player(server, "player1");
		OpenMailbox();
		Assert.StartsWith("clicked", Play.Do("click " + Mail + "/Detail/btnReceive"));
		Assert.True(Play.Until(() => Play.Shown(Mail + "/Detail/FishItemDelivery/itemView")));   // the items fly to the player info
		// The mail's 10000 gold takes 500000 to 510000. Its 2 skill cards take 5 to 7. The mail's
		// status goes to 2.
		Assert.True(Play.Until(() => BCModel.Api.Player.InfoBase.Gold == 510000));
		Assert.Equal(510000, server.Locked(s => p.Gold));
		Assert.Equal(7, server.Locked(s => p.Items.First(i => i.Group == 2 && i.ShopId == 1).Quantity));
		Assert.Equal(2, server.Locked(s => p.Mails.First(m => m.Id == 1).Status));
		Assert.True(Play.Until(() => BCModel.Api.Player.Inventory.ListSkill.Any(i => i.ShopId == 1 && i.Quantity == 7)));
		Assert.True(Play.Until(() => !Play.Find(Mail + "/Detail/btnReceive").GetComponent<Button>().interactable));

		// the button is disabled; asking the server again changes nothing and says so
		bool answered = false;
		// The callback must not run. Only the message box answers the repeated claim, and the gold
		// and cards stay as they were.
		BCGameService.Api.MailReceive(1, r => answered = true);
		Assert.True(Play.Until(() => Play.Shown(MessageBox)));
		Assert.Equal("Thư này đã được nhận quà", Text(MessageBox + "/MessageText"));
		Assert.False(answered);
		Assert.Equal(510000, server.Locked(s => p.Gold));
		Assert.Equal(7, server.Locked(s => p.Items.First(i => i.Group == 2 && i.ShopId == 1).Quantity));
	}

	[Fact]
	public void ClaimAllGivesEveryUnclaimedMailAndDeleteAllEmptiesTheMailbox()
	{
		var server = LogIn("player1");
		var p = Player(server, "player1");
		OpenMailbox();
		Assert.StartsWith("clicked", Play.Do("click " + Mail + "/btnReceiveAll"));
		Assert.True(Play.Until(() => BCModel.Api.Player.InfoBase.Gem == 125));
		Assert.Equal(510000, BCModel.Api.Player.InfoBase.Gold);
		// Claim-all takes the gem count to 125 and consumable 101 to 4. The gold, 510000, is the
		// same total that claiming mail 1 alone gives.
		Assert.Equal(new[] { 510000L, 125, 4 }, server.Locked(s => new[] { p.Gold, p.Gem, p.Items.First(i => i.ShopId == 101).Quantity }));
		// Every mail that has items is at status 2 on the server, and every mail with rewards
		// shows Receive on the client.
		Assert.All(server.Locked(s => p.Mails.Where(m => m.Items.Count > 0).ToList()), m => Assert.Equal(2, m.Status));
		Assert.True(Play.Until(() => Play.Find(Mail).GetComponent<BCMailView>().Items.Where(m => m.Rewards.Count > 0).All(m => m.Status == EnumMailItemStatus.Receive)));

		Assert.StartsWith("clicked", Play.Do("click " + Mail + "/btnDeleteAll"));
		// Delete-all empties the server's list and then the open view. Reopening the mailbox after
		// the pause then gives the empty-mailbox message.
		Assert.True(Play.Until(() => server.Locked(s => p.Mails.Count == 0)));
		Assert.True(Play.Until(() => Cells(Mail + "/Scroller") == 0));   // the open mailbox lists them no more
		Play.Do("click " + Mail + "/CloseButton");
		Assert.True(Play.Until(() => !Play.Shown(Mail)));
		Wait(1);
		Play.Do("click Central/Mail/Feature");
		Assert.True(Play.Until(() => Play.Shown(MessageBox)));
		Assert.Equal("Hộp thư trống", Text(MessageBox + "/MessageText"));
	}

	[Fact]
	public void ANewMailPushedWhileTheMailboxIsOpenJoinsTheList()
	{
		var server = LogIn("player2");
		OpenMailbox();
		Assert.Equal(1, Cells(Mail + "/Scroller"));
		// Waits up to 600 s for the seeded mail. The newest mail is listed first, at _Cell0.
		Assert.True(Play.Until(() => Cells(Mail + "/Scroller") == 2, 600));   // seed: player2's incoming mail comes 1 s (real time) after the mailbox opens
		Assert.Equal("Quà từ Admin", Text(Mail + "/Scroller/_Container/_Cell0/txtTitle"));
		// The title key gets its parameter filled in, so this mail's title reads with "Test" in
		// place of "Admin".
		server.SendMail(Player(server, "player2"), new GameServer.Mail { Title = "ID_MAIL_TITLE_GIFT", TitleParams = { "Test" } });
		Assert.True(Play.Until(() => Cells(Mail + "/Scroller") == 3));
		Assert.Equal("Quà từ Test", Text(Mail + "/Scroller/_Container/_Cell0/txtTitle"));
		Play.Do("click " + Mail + "/CloseButton");
		Assert.True(Play.Until(() => !Play.Shown(Mail)));
	}

	static void OpenShop()
	{
		Assert.StartsWith("clicked", Play.Do("click Central/Shop/Feature"));
		Assert.True(Play.Until(() => Play.Shown(Shop + "/Scroller/_Container/_Cell0")));
	}

	[Fact]
	public void TheShopListsTheVisibleItemsOfEachCurrencyTab()
	{
		LogIn("player1");
		OpenShop();
		// The gold tab is the one shown on opening. The other tabs have one visible item each.
		Assert.Equal(7, Cells(Shop + "/Scroller"));   // the cards of skills 1, 3, 6, 101..104
		Assert.True(Play.Shown(Shop + "/Scroller/_Container/_Cell0/BuyItem_LocId: SKILL_1"));
		// The SKILL_1 card costs 2,000 gold.
		Assert.Equal("2,000", Text(Shop + "/Scroller/_Container/_Cell0/txtCost"));
		foreach (var tab in new[] { "DiamondTab:SKILL_2", "TicketTab:101", "MedalTab:102" })
		{
			Assert.StartsWith("clicked", Play.Do("click " + Shop + "/" + tab.Split(':')[0]));
			Wait(0.2f);
			Assert.Equal(1, Cells(Shop + "/Scroller"));   // the hidden diamond item 103 is left out
			Assert.True(Play.Shown(Shop + "/Scroller/_Container/_Cell0/BuyItem_LocId: " + tab.Split(':')[1]));
		}
	}

	[Fact]
	public void BuyingAQuantityTakesItsPriceAndGivesTheItems()
	{
		var server = LogIn("player1");
		var p = Player(server, "player1");
		OpenShop();
		Assert.StartsWith("clicked", Play.Do("click " + Shop + "/Scroller/_Container/_Cell0/BuyItem_LocId: SKILL_1"));
		Assert.True(Play.Until(() => Play.Shown(Buy)));
		Play.Do("click " + Buy + "/btnAdd");
		Play.Do("click " + Buy + "/btnAdd");
		Play.Do("click " + Buy + "/btnAdd");
		Play.Do("click " + Buy + "/btnMinus");
		// The quantity starts at 1: three adds and one minus give 3, which costs 3 × 2000 = 6,000.
		// Sliding to 4 gives 8,000.
		Assert.Equal("3", Text(Buy + "/txtCurrentQuantity"));
		Assert.Equal("6,000", Text(Buy + "/txtCost"));
		Play.Do("slide " + Buy + "/sliderQuantity 4");
		Assert.Equal("8,000", Text(Buy + "/txtCost"));
		Assert.StartsWith("clicked", Play.Do("click " + Buy + "/ConfirmBuyItem_LocId: SKILL_1"));
		Assert.True(Play.Until(() => BCModel.Api.Player.InfoBase.Gold == 492000));
		// 500000 − 8000 = 492000, and the 4 cards take 5 to 9. The picker closes after the
		// purchase.
		Assert.Equal(492000, server.Locked(s => p.Gold));
		Assert.Equal(9, server.Locked(s => p.Items.First(i => i.Group == 2 && i.ShopId == 1).Quantity));
		Assert.True(Play.Until(() => BCModel.Api.Player.Inventory.ListSkill.Any(i => i.ShopId == 1 && i.Quantity == 9)));
		Assert.False(Play.Shown(Buy));
	}

	[Fact]
	public void BuyingWithTooLittleGoldIsRefusedAndOffersTheTopUp()
	{
		var server = LogIn("player2", s => s.FindAccount("player2").Player.Gold = 1500);
		var p = Player(server, "player2");
		OpenShop();
		// 1500 gold is below the 2000 price, so the client refuses before the picker opens.
		Play.Do("click " + Shop + "/Scroller/_Container/_Cell0/BuyItem_LocId: SKILL_1");
		Assert.True(Play.Until(() => Play.Shown(MessageBox)));
		Assert.Equal("Không đủ vàng để mua", Text(MessageBox + "/MessageText"));
		Assert.False(Play.Shown(Buy));
		Play.Do("click " + MessageBox + "/CloseButton");
		Assert.True(Play.Until(() => !Play.Shown(MessageBox)));

		// the server checks the price too
		BCGameService.Api.BuyShopItem(1, 1, r => { });
		Assert.True(Play.Until(() => Play.Shown(MessageBox)));
		Assert.Equal("Không đủ vàng, nạp thêm?", Text(MessageBox + "/MessageText"));
		Assert.Equal(1500, server.Locked(s => p.Gold));
		Assert.Equal(1, server.Locked(s => p.Items.First(i => i.Group == 2 && i.ShopId == 1).Quantity));
		Play.Do("click " + MessageBox + "/CloseButton");
		Assert.True(Play.Until(() => !Play.Shown(MessageBox)));

		// the quick-buy goes straight to the quantity picker, whose OK offers the gem view
		BCGameController.Api.ShowShopQuickBuy(1, "SKILL_1");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/System/ConfirmBox")));
		Play.Do("click BCViewHelper/System/ConfirmBox/ConfirmButton");
		Assert.True(Play.Until(() => Play.Shown(Buy)));
		Play.Do("click " + Buy + "/ConfirmBuyItem_LocId: SKILL_1");
		Assert.True(Play.Until(() => Text("BCViewHelper/System/ConfirmBox/MessageText") == "Không đủ vàng, nạp thêm?"));
		Play.Do("click BCViewHelper/System/ConfirmBox/ConfirmButton");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/PopupNotify/GemView")));
		Assert.Equal(1500, server.Locked(s => p.Gold));
	}

	[Fact]
	public void QuickBuyConfirmsThenBuysThroughTheQuantityPicker()
	{
		var server = LogIn("player1");
		var p = Player(server, "player1");
		BCGameController.Api.ShowShopQuickBuy(1, "SKILL_1");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/System/ConfirmBox")));
		Assert.Equal("Bạn hết thẻ Đóng băng. Mua thêm?", Text("BCViewHelper/System/ConfirmBox/MessageText"));
		Play.Do("click BCViewHelper/System/ConfirmBox/ConfirmButton");
		Assert.True(Play.Until(() => Play.Shown(Buy)));
		Assert.Equal("MUA VẬT PHẨM", Text(Buy + "/txtTitle"));
		// One add makes 2 cards at 2000 each: 500000 − 4000 = 496000, and 5 + 2 = 7 cards.
		Play.Do("click " + Buy + "/btnAdd");
		Play.Do("click " + Buy + "/ConfirmBuyItem_LocId: SKILL_1");
		Assert.True(Play.Until(() => server.Locked(s => p.Gold) == 496000));
		Assert.Equal(7, server.Locked(s => p.Items.First(i => i.Group == 2 && i.ShopId == 1).Quantity));
	}

	[Fact]
	public void TopUpOpensTheGemViewAndTheBillingStandInAnswersUnpaid()
	{
		var server = LogIn("player1");
		Assert.StartsWith("clicked", Play.Do("click Central/ChargeGold/PlusButton"));
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/PopupNotify/GemView")));
		Assert.Equal("NẠP VÀNG", Text("BCViewHelper/PopupNotify/GemView/txtTitle"));
		var buy = "click BCViewHelper/PopupNotify/GemView/content/gold_1/ProductId: gold_1_quantity: x100000_cost: 20000VND";
		// Retries until the console reports the click, since the product button may not take
		// clicks yet.
		Assert.True(Play.Until(() => Play.Do(buy).StartsWith("clicked")));
		Assert.True(Play.Until(() => Play.Shown(MessageBox)));
		// No test purchase is set, so the billing answers unpaid and the gold stays 500000.
		Assert.Equal("Giao dịch không thành công", Text(MessageBox + "/MessageText"));
		Assert.Equal(500000, server.Locked(s => Player(server, "player1").Gold));
	}
}
