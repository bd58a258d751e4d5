/*
 * Opens the stores from the map's controllers after a guest login and checks rows, prices and
 * balances before and after each purchase. Rows waits for the first row and the hidden loading
 * panel, then counts its siblings. Message waits for a popup and reads it, while Says checks a
 * popup's text without waiting. Purchases are confirmed through PopUpBox buttons and checked both
 * on the server account and on the map's six-digit counters. GoogleIAB's test switches set whether
 * a diamond purchase is paid and whether an earlier purchase is left to recover.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The stores opened on the map: coins for diamonds, diamonds through the billing stand-in, friends'
/// energy and the energy store.
/// </summary>
public class StoreTests
{
	/// <summary>
	/// A missing Loading object counts as not loaded, the same as a visible Panel.
	/// </summary>
	static bool Loaded()
	{
		GameObject loading = GameObject.Find("Loading");
		return loading != null && !loading.transform.FindChild("Panel").gameObject.activeSelf;
	}

	// The store's rows, shown once the loading overlay is gone.
	static int Rows(string row)
	{
		TestGame.RunUntil(() => Player.Find(row + "#1") != null && Loaded(), row + " rows");
		// Counts every child of the first row's parent, so any sibling under that parent counts as
		// a row.
		return Player.Find(row + "#1").transform.parent.childCount;
	}

	static string Message()
	{
		TestGame.RunUntil(() => TestGame.Shows("PopUpBox(Clone)"), "a box");
		return TestGame.Text("PopUpBox(Clone)", "Message");
	}

	static bool Says(string text)
	{
		// Does not wait, so it can sit inside RunUntil conditions and be checked each frame.
		return TestGame.Shows("PopUpBox(Clone)") && TestGame.Text("PopUpBox(Clone)", "Message") == text;
	}

	static string Title()
	{
		return GameObject.Find("PopUpStore(Clone)").transform.FindChild("Title").GetComponent<UITexture>().mainTexture.name;
	}

	// A label of the object (a row: "<name>#<n>").
	static string Text(string objectName, string labelPath)
	{
		return Player.Find(objectName).transform.FindChild(labelPath).GetComponent<UILabel>().text;
	}

	static string Count(string controller)
	{
		// The counters are zero-padded to six digits: 1400 shows as 001400.
		return TestGame.Text(controller, "Count");
	}

	// The energy store opened from the map's energy, its price shown.
	static void OpenEnergyStore()
	{
		TestGame.Tap("EnergyController", "GoToEnergyStore");
		TestGame.RunUntil(() => TestGame.Shows("Number(Clone)") && Loaded(), "energy store");
	}

	[Fact]
	public void TheCoinButtonOpensTheCoinStoreWhoseRowIsBoughtWithDiamonds()
	{
		GameServer.Account account = null;
		TestGame.LoginAsGuestToMenu(a => { account = a; a.Coins = 100; a.Diamonds = 30; });
		TestGame.Tap("CoinController", "GoToCoinStore");
		Assert.Equal(3, Rows("StoreObj(Clone)"));
		Assert.Equal("buy_gold_en", Title());
		Assert.Equal(new[] { "list_icon_gold02", "1200", "+100", "10" }, new[] { Player.Find("StoreObj(Clone)#2").transform.FindChild("Icon").GetComponent<UISprite>().spriteName,
			Text("StoreObj(Clone)#2", "Count"), Text("StoreObj(Clone)#2", "Bonus"), Text("StoreObj(Clone)#2", "Price") });

		// Worked numbers: row 2 gives 1200 coins plus a 100 bonus for 10 diamonds. The box offers
		// 1300 coins, and the balances go from 100 and 30 to 1400 and 20.
		TestGame.Tap("StoreObj(Clone)#2", "OnClick");
		Assert.Equal(string.Format(Localization.Get("MsgBoxBuyCoin"), 10, 1300), Message());
		TestGame.Tap("PopUpBox(Clone)", "LeftButtonOnClick");
		TestGame.RunUntil(() => Says(string.Format(Localization.Get("BuyXCoinSuccess"), 1300)), "bought");
		Assert.Equal(new[] { 1400, 20 }, new[] { account.Coins, account.Diamonds });
		Assert.Equal(new[] { "001400", "000020" }, new[] { Count("CoinController"), Count("DiamondController") });
	}

	[Fact]
	public void TooFewDiamondsForCoinsGiveTheLessDiamondBoxThatLeadsToTheDiamondStore()
	{
		GameServer.Account account = null;
		TestGame.LoginAsGuestToMenu(a => { account = a; a.Coins = 100; a.Diamonds = 15; });
		TestGame.Tap("CoinController", "GoToCoinStore");
		Rows("StoreObj(Clone)");
		// With 15 diamonds, row 3 is confirmed and the less-diamond box follows once loading ends.
		// The balances stay at 100 and 15, and the box's left button leads to the diamond store.
		TestGame.Tap("StoreObj(Clone)#3", "OnClick");
		TestGame.Tap("PopUpBox(Clone)", "LeftButtonOnClick");
		TestGame.RunUntil(() => Loaded() && Says(Localization.Get("MsgBoxLessDiamond")), "less diamond box");
		Assert.Equal(new[] { 100, 15 }, new[] { account.Coins, account.Diamonds });
		TestGame.Tap("PopUpBox(Clone)", "LeftButtonOnClick");
		TestGame.RunUntil(() => TestGame.Shows("PopUpStore(Clone)") && Title() == "buy_diamond_en", "the diamond store");
	}

	[Fact]
	public void TheDiamondButtonOpensTheDiamondStoreWhereAnUnpaidPurchaseFailsAndCreditsNothing()
	{
		// With unpaid answers set, tapping row 2 ends in a message containing Billing Unavailable.
		// The account's diamonds and the counter stay at their starting value.
		GoogleIAB.AnswerPaidForTest(false);
		GameServer.Account account = null;
		TestGame.LoginAsGuestToMenu(a => account = a);
		int diamonds = account.Diamonds;
		TestGame.Tap("DiamondController", "GoToDiamondStore");
		Assert.Equal(3, Rows("StoreObj(Clone)"));
		Assert.Equal("buy_diamond_en", Title());
		Assert.Equal(new[] { "55", "+5", "4.99" }, new[] { Text("StoreObj(Clone)#2", "Count"), Text("StoreObj(Clone)#2", "Bonus"), Text("StoreObj(Clone)#2", "Price") });
		TestGame.Tap("StoreObj(Clone)#2", "OnClick");
		Assert.Contains("Billing Unavailable", Message());
		TestGame.RunUntil(Loaded, "loading hidden");
		Assert.Equal(diamonds, account.Diamonds);
		Assert.Equal(diamonds.ToString("000000"), Count("DiamondController"));
	}

	[Fact]
	public void APaidPurchaseIsUploadedCreditedAndConsumedALeftOneRecoveredFirst()
	{
		// A leftover diamond_s purchase makes the store offer to recover it first. Recovery
		// credits 10 diamonds from 0, and row 3 then brings the total to 150, so it adds 140. Both
		// transactions are recorded.
		GoogleIAB.AnswerPaidForTest(true);
		GoogleIAB.LeavePurchaseForTest("diamond_s");
		GameServer.Account account = null;
		TestGame.LoginAsGuestToMenu(a => { account = a; a.Diamonds = 0; });
		TestGame.Tap("DiamondController", "GoToDiamondStore");
		Rows("StoreObj(Clone)");
		Assert.Equal(Localization.Get("HandlLastShopList"), Message());
		TestGame.Tap("PopUpBox(Clone)", "LeftButtonOnClick");
		TestGame.RunUntil(() => Says(Localization.Get("HandleLastShopListSuccess")), "recovered");
		Assert.Equal(10, account.Diamonds);
		TestGame.Tap("PopUpBox(Clone)", "CenterButtonOnClick");

		TestGame.Tap("StoreObj(Clone)#3", "OnClick");
		TestGame.RunUntil(() => Says(Localization.Get("BuyDiamondSuccess")), "bought");
		Assert.Equal(150, account.Diamonds);
		Assert.Equal("000150", Count("DiamondController"));
		Assert.Equal(2, account.UsedTransactions.Count);
		// Switched back so tests run afterwards do not start with paid answers.
		GoogleIAB.AnswerPaidForTest(false);
	}

	[Fact]
	public void FriendsAreGainedFromSentToHelpedAndAskedEachAnswered()
	{
		GameServer.Account account = null;
		TestGame.LoginAsGuestToMenu(a => { account = a; a.Energy = 3; a.EnergyClock = DateTime.UtcNow; });
		// The first friend tap shows a box whose left button leads to the FB login. Once bound, a
		// second tap opens the four-row list.
		TestGame.Tap("GameWorld", "FriendOnClick");
		TestGame.Tap("PopUpBox(Clone)", "LeftButtonOnClick");
		TestGame.RunUntil(() => "FB".Equals(PlayerPrefs.GetString("LoginType")) && TestGame.Shows("Omi(Clone)") && Loaded(), "bound to Facebook");
		TestGame.Tap("GameWorld", "FriendOnClick");
		Assert.Equal(4, Rows("FriendObj(Clone)"));
		Assert.Equal(new[] { "Amy", "Stage 1-3", "place_01", "gift_get" }, new[] { Text("FriendObj(Clone)#1", "Name"), Text("FriendObj(Clone)#1", "Stage"),
			Player.Find("FriendObj(Clone)#1").transform.FindChild("RankNum1").GetComponent<UISprite>().spriteName,
			Player.Find("FriendObj(Clone)#1").transform.FindChild("Info").GetComponent<UISprite>().spriteName });

		string[] answers = { "GainEnergyFromFriend", "SendEnergyToFriend", "HelpEnergy", "SendRequestToFriend" };
		// Rows 1 to 4 each get one tap and the answer matching their action, in that order. Each
		// row's button is disabled after its tap.
		for (int i = 1; i <= 4; i++)
		{
			TestGame.Tap("FriendObj(Clone)#" + i, "ButtonOnClick");
			Assert.Equal(Localization.Get(answers[i - 1]), Message());
			Assert.False(Player.Find("FriendObj(Clone)#" + i).transform.FindChild("ImageButton").GetComponent<UIButton>().isEnabled);
			TestGame.Tap("PopUpBox(Clone)", "CenterButtonOnClick");
		}
		// Energy goes from 3 to 4 through row 1's gain: icon 4 is on and icon 5 off. Every
		// FriendActions entry ends at -1.
		Assert.Equal(4, account.Energy);
		Assert.Equal(new[] { "energy_icon_on", "energy_icon_off" }, new[] { GameObject.Find("Energy4").GetComponent<UISprite>().spriteName, GameObject.Find("Energy5").GetComponent<UISprite>().spriteName });
		Assert.All(account.FriendActions.Values, action => Assert.Equal(-1, action));
	}

	[Fact]
	public void AnOutOfDateFriendRowAsksForTheListAgain()
	{
		GameServer.Account account = null;
		TestGame.LoginAsGuestToMenu(a => { account = a; a.FbId = "fb-token-bound"; a.Energy = 2; a.EnergyClock = DateTime.UtcNow; });
		OpenEnergyStore();
		TestGame.Tap("EnergyStore(Clone)", "RequestFromFriend");
		Rows("FriendObj(Clone)");
		// Setting friend 102's action to -1 on the server after the list is shown makes row 2's
		// tap fail with UnknownErrorMsg. The box's left button reloads the list, with row 2 now
		// disabled.
		account.FriendActions[102] = -1;
		TestGame.Tap("FriendObj(Clone)#2", "ButtonOnClick");
		Assert.Equal(Localization.Get("UnknownErrorMsg"), Message());
		TestGame.Tap("PopUpBox(Clone)", "LeftButtonOnClick");
		TestGame.RunUntil(() => Loaded() && Player.Find("FriendObj(Clone)#2") != null
			&& !Player.Find("FriendObj(Clone)#2").transform.FindChild("ImageButton").GetComponent<UIButton>().isEnabled, "the list again");
	}

	[Fact]
	public void TheEnergyStoreShowsTheNextEnergyAndBuysAFullRecoveryWithDiamonds()
	{
		GameServer.Account account = null;
		TestGame.LoginAsGuestToMenu(a => { account = a; a.Energy = 2; a.EnergyClock = DateTime.UtcNow; a.Diamonds = 20; });
		OpenEnergyStore();
		// The label stays empty until the store fills it. The pattern accepts minutes in the 20s
		// or 30s and seconds 00 to 59, with two spaces on each side of the colon.
		TestGame.RunUntil(() => TestGame.Text("EnergyStore(Clone)", "TimeLabel") != "", "the time");
		Assert.Matches("^[23][0-9]  :  [0-5][0-9]$", TestGame.Text("EnergyStore(Clone)", "TimeLabel"));
		Assert.Equal("energy_letter_on", GameObject.Find("EnergyStore(Clone)").transform.FindChild("Energy2").GetComponent<UISprite>().spriteName);
		Assert.Equal("energy_letter_no", GameObject.Find("EnergyStore(Clone)").transform.FindChild("Energy3").GetComponent<UISprite>().spriteName);
		Assert.Equal("buy_number_6", GameObject.Find("EnergyStore(Clone)").transform.FindChild("Price/Number(Clone)").GetComponent<UISprite>().spriteName);

		// A full recovery costs 6 diamonds: 20 becomes 14, the energy reaches MaxEnergy, and the
		// map's time label reads Full.
		TestGame.Tap("EnergyStore(Clone)", "Buy");
		Assert.Equal(string.Format(Localization.Get("MsgBoxRecoverEnergy"), 6), Message());
		TestGame.Tap("PopUpBox(Clone)", "LeftButtonOnClick");
		TestGame.RunUntil(() => !TestGame.Shows("EnergyStore(Clone)") && Loaded(), "bought");
		Assert.Equal(new[] { GameServer.MaxEnergy, 14 }, new[] { account.Energy, account.Diamonds });
		Assert.Equal("000014", Count("DiamondController"));
		Assert.Equal("Full", TestGame.Text("EnergyController", "TimeLabel"));
	}

	[Fact]
	public void TooFewDiamondsForEnergyLeadToTheDiamondStoreAndAskingFriendsToTheirList()
	{
		GameServer.Account account = null;
		TestGame.LoginAsGuestToMenu(a => { account = a; a.FbId = "fb-token-bound"; a.Energy = 1; a.EnergyClock = DateTime.UtcNow; a.Diamonds = 3; });
		OpenEnergyStore();
		// With 3 diamonds, the 6-diamond recovery is confirmed and then refused, leaving 1 energy
		// and 3 diamonds. The less-diamond box leads to the diamond store and closes the energy
		// store.
		TestGame.Tap("EnergyStore(Clone)", "Buy");
		TestGame.Tap("PopUpBox(Clone)", "LeftButtonOnClick");
		TestGame.RunUntil(() => Loaded() && Says(Localization.Get("MsgBoxLessDiamond")), "less diamond box");
		Assert.Equal(new[] { 1, 3 }, new[] { account.Energy, account.Diamonds });
		TestGame.Tap("PopUpBox(Clone)", "LeftButtonOnClick");
		TestGame.RunUntil(() => TestGame.Shows("PopUpStore(Clone)") && Title() == "buy_diamond_en" && !TestGame.Shows("EnergyStore(Clone)"), "the diamond store");
		TestGame.Tap("PopUpStore(Clone)", "CloseButton");

		OpenEnergyStore();
		// RequestFromFriend replaces the energy store with the friend store, titled friend, which
		// shows four rows.
		TestGame.Tap("EnergyStore(Clone)", "RequestFromFriend");
		Assert.Equal(4, Rows("FriendObj(Clone)"));
		Assert.Equal("friend", Title());
		Assert.False(TestGame.Shows("EnergyStore(Clone)"));
	}
}
