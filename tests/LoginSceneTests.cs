/*
 * Drives LoginScene started through TestGame.StartScene: the asset download, the version check,
 * guest and Facebook login, login with a saved account, the daily award box, Start and the retry
 * box. Tests tap named handlers on boxes and run frames until an object shows, then check
 * PlayerPrefs, DataManager and the server's accounts. Tests that stop the server or change its
 * settings restore them in finally, so later tests find it on the same port.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class LoginSceneTests
{
	// Guest login from the login UI through the two guest boxes and the service agreement.
	static void GuestLoginUntilTheAward()
	{
		TestGame.RunUntil(() => TestGame.Shows("LoginUI"), "login UI");
		TestGame.Tap("GameWorld", "GuestLogin");
		Assert.Equal(Localization.Get("GuestLogin1"), TestGame.Text("PopUpBox(Clone)", "Message"));
		TestGame.Tap("PopUpBox(Clone)", "RightButtonOnClick");
		TestGame.RunUntil(() => TestGame.Shows("PopUpBox(Clone)"), "second guest box");
		Assert.Equal(Localization.Get("GuestLogin2"), TestGame.Text("PopUpBox(Clone)", "Message"));
		TestGame.Tap("PopUpBox(Clone)", "RightButtonOnClick");
		TestGame.Tap("BigPopUpBox(Clone)", "RightButtonOnClick");
		TestGame.RunUntil(() => TestGame.Shows("AdditiveLoginContent(Clone)"), "continue-days box");
	}

	[Fact]
	public void StartUpDownloadsTheAssetsAndShowsTheLoginUI()
	{
		DataManager data = TestGame.StartScene("LoginScene", true);
		TestGame.RunUntil(() => TestGame.Shows("LoginUI"), "login UI");
		// The zip is unpacked into m_strAssetsDataPath and not kept. DownloadAssetsMapper.txt
		// holds the zip's url and version separated by a space.
		Assert.True(File.Exists(data.m_strAssetsDataPath + "TipStages.txt"));
		Assert.False(File.Exists(data.m_strAssetsDataPath + "Assets1.zip"));
		Assert.Equal(TestGame.Server.Url + GameServer.AssetsZipPath + " " + GameServer.ClientVersion, File.ReadAllText(data.m_strAssetsDataPath + "DownloadAssetsMapper.txt"));
		// Start stays hidden until a login finishes.
		Assert.False(TestGame.Shows("Start"));
	}

	[Fact]
	public void ANewerServerVersionAsksToGoToTheStore()
	{
		// A server version above the client's opens the update box in place of the login UI;
		// finally puts ClientVersion back.
		TestGame.Server.NewestAppVersion = "1.0.1.0";
		try
		{
			TestGame.StartScene("LoginScene", true);
			TestGame.RunUntil(() => TestGame.Shows("PopUpBox(Clone)"), "update box");
			Assert.Equal(Localization.Get("NeedUpdateMsg"), TestGame.Text("PopUpBox(Clone)", "Message"));
			Assert.False(TestGame.Shows("LoginUI"));
		}
		finally
		{
			TestGame.Server.NewestAppVersion = GameServer.ClientVersion;
		}
	}

	[Fact]
	public void GuestLoginKeepsTheAccountAndLoadsTheGameData()
	{
		DataManager data = TestGame.StartScene("LoginScene", true);
		GuestLoginUntilTheAward();
		TestGame.Tap("AdditiveLoginContent(Clone)", "ConfirmOnClick");
		TestGame.RunUntil(() => TestGame.Shows("Start"), "start button");

		Assert.Equal(data.m_UserData.m_strAccount, PlayerPrefs.GetString("FENTATRAAccount"));
		Assert.Equal(data.m_UserData.m_strPassword, PlayerPrefs.GetString("FENTATRAPassword"));
		Assert.Equal("Guest", PlayerPrefs.GetString("LoginType"));
		// After login the game data is in DataManager: two stage groups, five tools, collection
		// CO001 and tip State1-1.
		Assert.Equal(2, data.m_Stages.Count);
		Assert.Equal(5, data.m_ToolData.Count);
		Assert.True(data.m_CollectionData.ContainsKey("CO001"));
		Assert.True(data.m_TipStages.ContainsKey("State1-1"));
		Assert.False(TestGame.Shows("AdditiveLoginContent(Clone)"));
	}

	[Fact]
	public void GuestBoxLeftGoesToFacebookAndDecliningTheAgreementGoesBackToLogin()
	{
		TestGame.StartScene("LoginScene", true);
		TestGame.RunUntil(() => TestGame.Shows("LoginUI"), "login UI");
		TestGame.Tap("GameWorld", "GuestLogin");
		// The guest box's left button switches to Facebook, logging in to FB and showing the
		// agreement. Declining it returns to the login UI with no account saved.
		TestGame.Tap("PopUpBox(Clone)", "LeftButtonOnClick");
		TestGame.RunUntil(() => TestGame.Shows("BigPopUpBox(Clone)"), "service agreement");
		Assert.True(FB.IsLoggedIn);
		Assert.False(TestGame.Shows("LoginUI"));
		TestGame.Tap("BigPopUpBox(Clone)", "LeftButtonOnClick");
		TestGame.RunUntil(() => !TestGame.Shows("BigPopUpBox(Clone)"), "agreement closed");
		Assert.True(TestGame.Shows("LoginUI"));
		Assert.Equal(string.Empty, PlayerPrefs.GetString("FENTATRAAccount"));
	}

	[Fact]
	public void TheNextStartLogsInWithTheSavedAccount()
	{
		TestGame.StartScene("LoginScene", true);
		GuestLoginUntilTheAward();
		string account = PlayerPrefs.GetString("FENTATRAAccount");

		// the next start's server stand-in, on the same port, over the accounts that the first one saved
		int port = TestGame.Server.Port;
		// The first server stops before the new one binds the same port. finally stops the new one
		// and restarts the first.
		TestGame.Server.Stop();
		GameServer next = new GameServer();
		next.Start(port);
		try
		{
			// With the account saved in PlayerPrefs, this start logs in by itself, showing neither
			// the login UI nor the continue-days box.
			DataManager data = TestGame.StartScene("LoginScene", false);
			TestGame.RunUntil(() => TestGame.Shows("Start"), "start button");
			Assert.Equal(account, data.m_UserData.m_strAccount);
			Assert.Equal(account, next.FindAccount(data.m_strFENTATRAToken).Name);
			Assert.False(TestGame.Shows("LoginUI"));
			Assert.False(TestGame.Shows("AdditiveLoginContent(Clone)"));
		}
		finally
		{
			next.Stop();
			TestGame.Server.Start(port);
		}
	}

	[Fact]
	public void FacebookLoginKeepsTheLoginTypeFB()
	{
		DataManager data = TestGame.StartScene("LoginScene", true);
		TestGame.RunUntil(() => TestGame.Shows("LoginUI"), "login UI");
		TestGame.Tap("GameWorld", "FBButtonLogin");
		TestGame.Tap("BigPopUpBox(Clone)", "RightButtonOnClick");
		// Either the award box or Start counts as logged in, since which one shows depends on
		// whether an award is due.
		TestGame.RunUntil(() => TestGame.Shows("AdditiveLoginContent(Clone)") || TestGame.Shows("Start"), "logged in");
		Assert.Equal("FB", PlayerPrefs.GetString("LoginType"));
		Assert.Equal(FB.UserId, data.m_UserData.m_strFBUserId);
		Assert.Equal(data.m_UserData.m_strAccount, PlayerPrefs.GetString("FENTATRAAccount"));
	}

	[Fact]
	public void TheFirstLoginOfANewDayShowsTheAwardOfThatDay()
	{
		TestGame.StartScene("LoginScene", true);
		GuestLoginUntilTheAward();
		// StartNewDay makes the next login the second day in a row. The count is 2, day one of
		// seven is marked finished, and the shine sits on day two.
		TestGame.Server.StartNewDay();

		DataManager data = TestGame.StartScene("LoginScene", false);
		TestGame.RunUntil(() => TestGame.Shows("AdditiveLoginContent(Clone)"), "continue-days box");
		Assert.Equal(2, data.m_iContinueLoginDays);
		AdditiveLoginContentScript box = GameObject.Find("AdditiveLoginContent(Clone)").GetComponent<AdditiveLoginContentScript>();
		Assert.Equal(7, box.AwardScript.Length);
		Assert.True(box.AwardScript[0].FinishLayer.activeSelf);
		Assert.False(box.AwardScript[1].FinishLayer.activeSelf);
		Assert.Equal(box.AwardScript[1].GetObjectPosition(), box.Shine.transform.position);
		Assert.Equal("day_2", box.AwardScript[1].DaySprite.spriteName);

		TestGame.Tap("AdditiveLoginContent(Clone)", "ConfirmOnClick");
		TestGame.RunUntil(() => TestGame.Shows("Start"), "start button");
		Assert.False(TestGame.Shows("AdditiveLoginContent(Clone)"));
	}

	[Fact]
	public void StartLoadsTheMenuScene()
	{
		string loaded = null;
		TestGame.StartScene("LoginScene", true);
		// Set after StartScene, so only the load from GoToMenuScene is caught. GameWorld hides
		// once that load is asked for.
		EngineHost.SceneLoader = name => loaded = name;
		TestGame.RunUntil(() => TestGame.Shows("LoginUI"), "login UI");
		TestGame.Tap("GameWorld", "GoToMenuScene");
		TestGame.RunUntil(() => loaded != null, "scene load");
		Assert.Equal("MenuScene", loaded);
		Assert.False(TestGame.Shows("GameWorld"));
	}

	[Fact]
	public void AFailedStepOpensTheRetryBoxWhoseLeftButtonRepeatsIt()
	{
		int port = TestGame.Server.Port;
		// With the server down, the start shows NetworkConnectFailedMsg. The server is back before
		// the left button retries, but FailNext makes that retry end in UnknownErrorMsg, so only a
		// second retry reaches the login UI.
		TestGame.Server.Stop();
		try
		{
			TestGame.StartScene("LoginScene", true);
			TestGame.RunUntil(() => TestGame.Shows("PopUpBox(Clone)"), "retry box");
			Assert.Equal(Localization.Get("NetworkConnectFailedMsg"), TestGame.Text("PopUpBox(Clone)", "Message"));
		}
		finally
		{
			TestGame.Server.Start(port);
		}
		TestGame.Server.FailNext("get_assets.php");
		TestGame.Tap("PopUpBox(Clone)", "LeftButtonOnClick");
		TestGame.RunUntil(() => TestGame.Shows("PopUpBox(Clone)"), "retry box");
		Assert.Equal(Localization.Get("UnknownErrorMsg"), TestGame.Text("PopUpBox(Clone)", "Message"));
		TestGame.Tap("PopUpBox(Clone)", "LeftButtonOnClick");
		TestGame.RunUntil(() => TestGame.Shows("LoginUI"), "login UI");
	}
}
