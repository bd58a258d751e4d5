/*
 * Posts requests to the shared test server through TestGame.Post and checks how each DataManager
 * callback fills the manager's fields from the answer. Every test first logs in as a guest. The
 * token that login stores is how the tests find the matching server account with FindAccount. The
 * tests then edit that account's balances or ids directly before posting the calls under test.
 */
using System;
using Xunit;
using APISTATE = ApiTaskHelper.APISTATE;

/// <summary>
/// DataManager turning the server stand-in's answers into the game's data, posted as the game posts them.
/// </summary>
public class ServerAnswerTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so every test starts from its own DataManager.
	/// </summary>
	readonly DataManager m_Data = TestGame.NewDataManager();

	/// <summary>
	/// Pairs alternate names and values, so "area", "1" is one field. The result is the APISTATE
	/// the call ended in.
	/// </summary>
	APISTATE Post(string name, DataManager.DataCallbackDelegate handler, params string[] pairs)
	{
		return TestGame.Post(m_Data, name, handler, pairs);
	}

	/// <summary>
	/// Asserted to succeed so that every later step can count on a stored token and a server
	/// account behind it.
	/// </summary>
	void GuestLogin()
	{
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("guest_login.php", m_Data.onLoginDone, "app_id", m_Data.m_strAppId, "platform", "android", "language", "en"));
	}

	[Fact]
	public void LoginKeepsTheTokenTheGameServerAndTheAccount()
	{
		GuestLogin();
		Assert.False(string.IsNullOrEmpty(m_Data.m_strFENTATRAToken));
		Assert.Equal("127.0.0.1", m_Data.m_strRedirectURL);
		Assert.Equal(TestGame.Server.Port.ToString(), m_Data.m_strRedirectPort);
		Assert.True(m_Data.m_UserData.m_bFirstLogin);
		string account = m_Data.m_UserData.m_strAccount;

		// Clearing the token first makes the non-empty check below prove that the account login
		// stored one, rather than the guest's token being left in place.
		m_Data.m_strFENTATRAToken = null;
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("account_login.php", m_Data.onLoginDone,
			"account", account, "password", m_Data.m_UserData.m_strPassword));
		Assert.False(string.IsNullOrEmpty(m_Data.m_strFENTATRAToken));
		Assert.Equal(account, m_Data.m_UserData.m_strAccount);
	}

	[Fact]
	public void MapAnswersFillStagesEvaluationsUserAndFriendsProgress()
	{
		GuestLogin();
		TestGame.Server.FindAccount(m_Data.m_strFENTATRAToken).FbId = "fb-token-bound";
		// Areas are fetched one post at a time. After two posts, m_Stages holds two areas indexed
		// by area and then stage, zero-based, so [0][0] is stage 1-1.
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("get_stages.php", m_Data.onGetStagesDataDone, "area", "1"));
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("get_stages.php", m_Data.onGetStagesDataDone, "area", "2"));
		Assert.Equal(2, m_Data.m_Stages.Count);
		Assert.Equal(60, m_Data.m_Stages[0][0].m_iGTime);

		// Empty collections and tools fields send a result with nothing collected or used. The
		// evaluation 3 saved here is checked after get_bigmap_info is read: stage 1-1 shows 3
		// while stage 1-2 stays at 0.
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("save_game_result.php", m_Data.onSaveGameResultDone,
			"area", "1", "stage", "1", "evaluation", "3", "gtime", "40", "gsteps", "15", "collections", "", "tools", ""));
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("get_bigmap_info.php", m_Data.onBigMapInfoDone));
		Assert.Equal(3, m_Data.m_Stages[0][0].m_iEvaluate);
		Assert.Equal(0, m_Data.m_Stages[0][1].m_iEvaluate);
		Assert.Equal(1, m_Data.m_UserData.m_iCurStage);
		Assert.True(m_Data.m_UserData.m_iUserId > 0);
		Assert.Equal("Amy", m_Data.m_FriendProgress["1-3"][0].m_strNickName);

		// Set to -1 so the equality below can only pass if onUserInfoDone overwrote the count with
		// the server's value.
		m_Data.m_UserData.m_iEnergyCount = -1;
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("get_user_info.php", m_Data.onUserInfoDone));
		Assert.Equal(GameServer.MaxEnergy, m_Data.m_UserData.m_iEnergyCount);
	}

	[Fact]
	public void ListAnswersFillTheirCollections()
	{
		GuestLogin();
		TestGame.Server.FindAccount(m_Data.m_strFENTATRAToken).FbId = "fb-token-bound";
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("get_tools.php", m_Data.onToolsDataDone));
		Assert.Equal(5, m_Data.m_ToolData.Count);
		Assert.True(m_Data.m_ToolData["ef001"].m_iFee > 0);
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("get_collections.php", m_Data.onCollectionsDone));
		// Checks the reverse map: CO001's image name leads back to the id CO001.
		Assert.Equal("CO001", m_Data.m_CollectionImageMapper[m_Data.m_CollectionData["CO001"].m_strImageName]);
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("get_continue_days.php", m_Data.onContinueDaysDone));
		Assert.Equal(1, m_Data.m_iContinueLoginDays);
		Assert.Equal(7, m_Data.m_ContinueDaysData.Count);
		Assert.Equal(1, m_Data.m_ContinueDaysData[0].m_iDayId);
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("first_login.php", m_Data.onCheckFirstLoginDone));
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("get_friends.php", m_Data.onGetFriendListDone, "from_type", "0"));
		Assert.Equal(4, m_Data.m_FriendData.Count);
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("get_coin_product.php", m_Data.onGetGoldProductsDone));
		Assert.Equal(500, m_Data.m_GoldProducts[0].m_iCoinCount);
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("get_iap_product.php", m_Data.onGetIAPProductDone));
		Assert.Equal("diamond_s", m_Data.m_IAPProducts[0].m_strProductName);
	}

	[Fact]
	public void SpendingAnswersUpdateTheBalances()
	{
		GuestLogin();
		GameServer.Account account = TestGame.Server.FindAccount(m_Data.m_strFENTATRAToken);
		account.Coins = 1000;
		account.Diamonds = 20;
		account.Energy = 1;

		// Starting from 1000 coins and 20 diamonds, buying coin_s is expected to leave 1500 and
		// 15, so it adds 500 coins for 5 diamonds.
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("buy_coin.php", m_Data.onBuyCoinDone, "p_name", "coin_s"));
		Assert.Equal(1500, m_Data.m_UserData.m_iGoldCount);
		Assert.Equal(15, m_Data.m_UserData.m_iDiamondCount);
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("buy_tool.php", m_Data.onBuyToolDone, "t_id", "ef001"));
		Assert.True(m_Data.m_UserData.m_iGoldCount < 1500);
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("buy_energy.php", m_Data.onBuyEnergyDone));
		Assert.True(m_Data.m_UserData.m_iDiamondCount < 15);
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("buy_diamond.php", m_Data.onBuyDiamondDone,
			"sku", "diamond_s", "store", "google", "receipt_data", "receipt-1", "transaction_id", "t-1", "platform", "android"));
		// Compared with the server account's own balance rather than a fixed number, so the check
		// follows whatever the server credited.
		Assert.Equal(account.Diamonds, m_Data.m_UserData.m_iDiamondCount);
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("send_energy.php", m_Data.onFriendActionDone, "from_type", "0", "to_id", "103"));

		// With 1 energy on the server, the answer's count is copied into the user data. With the
		// server at 0, the call still ends in success, but the local count of 9 is left as it was.
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("minus_energy.php", m_Data.onMinusEnergyDone));
		Assert.Equal(account.Energy, m_Data.m_UserData.m_iEnergyCount);
		account.Energy = 0;
		m_Data.m_UserData.m_iEnergyCount = 9;
		Assert.Equal(APISTATE.API_STATE_SUCCESS, Post("minus_energy.php", m_Data.onMinusEnergyDone));
		Assert.Equal(9, m_Data.m_UserData.m_iEnergyCount);
	}
}
