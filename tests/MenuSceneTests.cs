/*
 * Checks MenuScene, the map, after TestGame.LoginAsGuestToMenu, whose optional callback edits the
 * guest's server account before the map is built. It covers energy, coins and diamonds, stage
 * points and stars, friends' progress, the settings box, the collection book and the daily award.
 * Find, Sprite and Count read components through an object name and an optional child path. Tests
 * that change server settings put them back in finally.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class MenuSceneTests
{
	/// <summary>
	/// Splits at the first slash only. "MapBG1(Clone)/Spot1/Star1" finds MapBG1(Clone) with
	/// GameObject.Find, then Spot1/Star1 under it with FindChild. Without a slash, the object's own
	/// component is returned.
	/// </summary>
	static T Find<T>(string path) where T : Component
	{
		string[] names = path.Split(new[] { '/' }, 2);
		Transform t = GameObject.Find(names[0]).transform;
		return (names.Length > 1 ? t.FindChild(names[1]) : t).GetComponent<T>();
	}

	static string Sprite(string path)
	{
		return Find<UISprite>(path).spriteName;
	}

	/// <summary>
	/// Counters show six digits, zero-padded, hence the ToString("000000") comparisons.
	/// </summary>
	static string Count(string controller)
	{
		return TestGame.Text(controller, "Count");
	}

	[Fact]
	public void TheMapShowsTheCountsTheStagesTheFriendsAndThePlayer()
	{
		GameServer.Account account = null;
		TestGame.LoginAsGuestToMenu(a =>
		{
			account = a;
			a.FbId = "fb-token-bound";
			a.Energy = 3;
			// 3 of 5 energy with EnergyClock set to now starts a fresh countdown, so the label
			// must read from 20:00 to 39:59.
			a.EnergyClock = DateTime.UtcNow;
			// CurStage 2 with evaluations for 1-1 and 1-2 gives Spot1 a blue point and three stars
			// and Spot2 one star. Spot3 is green, with Omi under its User child. Spot4 is gray,
			// with its collider and stars off.
			a.CurStage = 2;
			a.Evaluations["1-1"] = 3;
			a.Evaluations["1-2"] = 1;
		});
		for (int i = 1; i <= 5; i++)
		{
			Assert.Equal(i <= 3 ? "energy_icon_on" : "energy_icon_off", Sprite("Energy" + i));
		}
		Assert.Matches("^[23][0-9]:[0-5][0-9]$", TestGame.Text("EnergyController", "TimeLabel"));
		Assert.Equal(account.Coins.ToString("000000"), Count("CoinController"));
		Assert.Equal(account.Diamonds.ToString("000000"), Count("DiamondController"));

		Assert.Equal("map_point_blue", Sprite("MapBG1(Clone)/Spot1/Point"));
		Assert.Equal(new[] { "map_star", "map_star", "map_star" }, new[] { Sprite("MapBG1(Clone)/Spot1/Star1"), Sprite("MapBG1(Clone)/Spot1/Star2"), Sprite("MapBG1(Clone)/Spot1/Star3") });
		Assert.Equal(new[] { "map_star", "map_star_no", "map_star_no" }, new[] { Sprite("MapBG1(Clone)/Spot2/Star1"), Sprite("MapBG1(Clone)/Spot2/Star2"), Sprite("MapBG1(Clone)/Spot2/Star3") });
		Assert.Equal("map_point_green", Sprite("MapBG1(Clone)/Spot3/Point"));
		Assert.Equal("map_num_-", Sprite("MapBG1(Clone)/Spot1/Name/Number"));
		Assert.Equal("Omi(Clone)", GameObject.FindGameObjectWithTag("Player").name);
		Assert.Equal("User", GameObject.FindGameObjectWithTag("Player").transform.parent.name);
		Assert.Equal("Spot3", GameObject.FindGameObjectWithTag("Player").transform.parent.parent.name);
		Assert.Equal("map_point_gray", Sprite("MapBG1(Clone)/Spot4/Point"));
		Assert.False(Find<BoxCollider>("MapBG1(Clone)/Spot4").enabled);
		Assert.False(Find<UISprite>("MapBG1(Clone)/Spot4/Star1").enabled);
		Assert.Equal("map_boss_1", Find<UITexture>("MapBG1(Clone)/Spot5/Boss").mainTexture.name);
		Assert.Equal("map_2", Find<UITexture>("MapBG2(Clone)/BG").mainTexture.name);

		// with Facebook bound: Amy is on the player's open stage 1-3, Ben on 1-2, Dan on 2-1; not signed in here, no pictures
		Assert.Equal("map_photo2", Sprite("MapBG1(Clone)/Spot3/FriendProgress(Clone)/Frame"));
		Assert.Equal("map_photo1", Sprite("MapBG1(Clone)/Spot2/FriendProgress(Clone)/Frame"));
		Assert.NotNull(GameObject.Find("MapBG2(Clone)").transform.FindChild("Spot1/FriendProgress(Clone)"));
		Assert.Null(Find<UITexture>("MapBG1(Clone)/Spot3/FriendProgress(Clone)/Photo").mainTexture);
	}

	[Fact]
	public void TheBoxesPlayTheirSoundAndTheFirstMapSendsTheLoginToAnalytics()
	{
		// HaveSendLogin 0 lets the map send the login event, and SoundOn 1 lets the boxes play.
		// Console output is captured around the login because the audio and analytics lines are
		// checked in what was printed; the old writer is restored in finally.
		PlayerPrefs.SetInt("HaveSendLogin", 0);
		PlayerPrefs.SetInt("SoundOn", 1);
		TextWriter console = Console.Out;
		StringWriter printed = new StringWriter();
		Console.SetOut(printed);
		try
		{
			TestGame.LoginAsGuestToMenu();
		}
		finally
		{
			Console.SetOut(console);
		}
		foreach (string box in new[] { "PopUpBox(Clone)", "BigPopUpBox(Clone)", "AdditiveLoginContent(Clone)" })
		{
			Assert.Contains("[audio] play (no clip) on " + box, printed.ToString());
		}
		Assert.Contains("GoogleAnalytics event 登入 訪客帳號", printed.ToString());
		// Once sent, HaveSendLogin is set to 1.
		Assert.Equal(1, PlayerPrefs.GetInt("HaveSendLogin"));
	}

	[Fact]
	public void AFailedBigMapInfoOpensTheRetryBoxWhoseLeftButtonAsksAgain()
	{
		// FailNext is set from the account callback, so the map's first get_bigmap_info.php fails
		// and Omi is not placed. The retry box's left button asks again and the map appears.
		TestGame.LoginAsGuestToMenu(a => TestGame.Server.FailNext("get_bigmap_info.php"));
		TestGame.RunUntil(() => TestGame.Shows("PopUpBox(Clone)"), "retry box");
		Assert.Equal(Localization.Get("UnknownErrorMsg"), TestGame.Text("PopUpBox(Clone)", "Message"));
		Assert.False(TestGame.Shows("Omi(Clone)"));
		TestGame.Tap("PopUpBox(Clone)", "LeftButtonOnClick");
		TestGame.RunUntil(() => TestGame.Shows("Omi(Clone)"), "the map");
	}

	[Fact]
	public void MapOnClickSpringsTheMapToThePlayersStage()
	{
		TestGame.LoginAsGuestToMenu(a => a.CurStage = 4);
		Transform omi = GameObject.FindGameObjectWithTag("Player").transform;
		Transform panel = GameObject.Find("MapScrollView").transform;
		// Omi's x in the scroll panel's space, negated, is where the panel must move, and CurStage
		// 4 makes it negative. The spring sets localPosition.x to it and clipOffset.x to its
		// opposite, both checked to one decimal place.
		float target = -panel.InverseTransformPoint(omi.position).x;
		Assert.True(target < 0f);
		TestGame.Tap("GameWorld", "MapOnClick");
		TestGame.RunUntil(() => !panel.GetComponent<SpringPanel>().enabled, "the map at the player");
		Assert.Equal(target, panel.localPosition.x, 1);
		Assert.Equal(-target, panel.GetComponent<UIPanel>().clipOffset.x, 1);
	}

	[Fact]
	public void EnergyCountsDownIsRefreshedFromTheServerAndARecoveryPlays()
	{
		// A 2-second recovery lets the countdown reach 00:00 within the test, after which
		// get_user_info brings a fourth point. Reset to 1800 in finally.
		TestGame.Server.EnergyRecoverSeconds = 2;
		try
		{
			DataManager data = TestGame.LoginAsGuestToMenu(a =>
			{
				a.Energy = 3;
				a.EnergyClock = DateTime.UtcNow;
			});
			Assert.Equal("energy_icon_off", Sprite("Energy4"));
			TestGame.RunUntil(() => TestGame.Text("EnergyController", "TimeLabel") == "00:00", "the count down");
			TestGame.RunUntil(() => Sprite("Energy4") == "energy_icon_on", "a point back from get_user_info");
			Assert.Equal(4, data.m_UserData.m_iEnergyCount);
			Assert.Equal("energy_icon_off", Sprite("Energy5"));

			// After EnergyRecovery with "7", the label reads Full, diamonds show 000007 and
			// Energy5 lights. Only Energy5's TweenScale plays, ending at scale one.
			TestGame.Tap("GameWorld", "EnergyRecovery", "7");
			Assert.Equal("Full", TestGame.Text("EnergyController", "TimeLabel"));
			Assert.Equal("000007", Count("DiamondController"));
			Assert.Equal("energy_icon_on", Sprite("Energy5"));
			TweenScale tween = Find<TweenScale>("Energy5");
			Assert.True(tween.enabled);
			TestGame.RunUntil(() => !tween.enabled, "the recovery played");
			Assert.Equal(Vector3.one, tween.transform.localScale);
			Assert.False(Find<TweenScale>("Energy4").enabled);
		}
		finally
		{
			TestGame.Server.EnergyRecoverSeconds = 1800;
		}
	}

	[Fact]
	public void TheFirstLoginOfADayShowsTheAwardOnTheMapAndOnResume()
	{
		GameServer.Account account = null;
		DataManager data = TestGame.LoginAsGuestToMenu(a =>
		{
			account = a;
			// StartNewDay inside the callback makes the map's login a second day. A later
			// StartNewDay followed by pause and resume shows the award again with the count at 3.
			TestGame.Server.StartNewDay();
		});
		TestGame.RunUntil(() => TestGame.Shows("AdditiveLoginContent(Clone)"), "the award on the map");
		Assert.Equal(2, data.m_iContinueLoginDays);
		Assert.Equal(account.Coins.ToString("000000"), Count("CoinController"));
		TestGame.Tap("AdditiveLoginContent(Clone)", "ConfirmOnClick");

		TestGame.Server.StartNewDay();
		Player.Execute("pause");
		Player.Execute("resume");
		TestGame.RunUntil(() => TestGame.Shows("AdditiveLoginContent(Clone)"), "the award on resume");
		Assert.Equal(3, data.m_iContinueLoginDays);
		Assert.Equal(account.Diamonds.ToString("000000"), Count("DiamondController"));
	}

	[Fact]
	public void SettingsKeepMusicSoundAndLanguageShowTheCopyrightAndBindFacebook()
	{
		DataManager data = TestGame.LoginAsGuestToMenu();
		// The two off buttons disable both AudioSources on GameWorld and store 0 for MusicOn and
		// SoundOn. While music is off, its Off button is disabled. The on buttons enable both
		// sources again.
		AudioSource[] sounds = GameObject.Find("GameWorld").GetComponents<AudioSource>();
		TestGame.Tap("GameWorld", "OptionOnClick");
		TestGame.Tap("SettingBox(Clone)", "MusicButtonOffOnClick");
		TestGame.Tap("SettingBox(Clone)", "SoundButtonOffOnClick");
		Assert.Equal(0, PlayerPrefs.GetInt("MusicOn"));
		Assert.Equal(0, PlayerPrefs.GetInt("SoundOn"));
		Assert.False(sounds[0].enabled);
		Assert.False(sounds[1].enabled);
		Assert.False(Find<UIButton>("SettingBox(Clone)/Music/Off").isEnabled);
		TestGame.Tap("SettingBox(Clone)", "MusicButtonOnOnClick");
		TestGame.Tap("SettingBox(Clone)", "SoundButtonOnOnClick");
		Assert.True(sounds[0].enabled && sounds[1].enabled);
		Assert.Equal(1, PlayerPrefs.GetInt("MusicOn"));

		TestGame.Tap("SettingBox(Clone)", "CopyRightButtonOnClick");
		TestGame.RunUntil(() => TestGame.Shows("BigPopUpBox(Clone)"), "the copyright box");
		Assert.Equal("version " + GameServer.ClientVersion, TestGame.Text("BigPopUpBox(Clone)", "CopyRight/Version"));
		// Parallel arrays indexed by language. Each button sets LocaleLanguage and
		// Localization.language, relabels Music, and switches both title textures to the matching
		// suffix.
		string[] languages = { "TraditionalChinese", "SimplifiedChinese", "Japanese", "English" };
		string[] buttons = { "ChineseTButtonOnClick", "ChineseSButtonOnClick", "JapaneseButtonOnClick", "EnglishButtonOnClick" };
		string[] suffixes = { "_tw", "_cn", "_jp", "_en" };
		string[] music = { "音樂", "音乐", "ミュージック", "Music" };
		for (int i = 0; i < 4; i++)
		{
			TestGame.Tap("SettingBox(Clone)", buttons[i]);
			Assert.Equal(languages[i], PlayerPrefs.GetString("LocaleLanguage"));
			Assert.Equal(languages[i], Localization.language);
			Assert.Equal(music[i], TestGame.Text("SettingBox(Clone)", "Music"));
			Assert.Equal("setting" + suffixes[i], Find<UITexture>("SettingBox(Clone)/Title").mainTexture.name);
			Assert.Equal("copyright" + suffixes[i], Find<UITexture>("BigPopUpBox(Clone)/Title").mainTexture.name);
		}
		TestGame.Tap("BigPopUpBox(Clone)", "CenterButtonOnClick");

		// FBSDKLogin binds Facebook: LoginType becomes FB, the box closes and the map returns. The
		// server account keeps FB.AccessToken as FbId, and a friend's picture then loads into
		// Spot1.
		TestGame.Tap("SettingBox(Clone)", "FBSDKLogin");
		TestGame.RunUntil(() => "FB".Equals(PlayerPrefs.GetString("LoginType")), "the bind");
		TestGame.RunUntil(() => !TestGame.Shows("SettingBox(Clone)") && TestGame.Shows("Omi(Clone)"), "the map again");
		Assert.Equal("FB", data.m_UserData.m_strLoginType);
		Assert.Equal(FB.AccessToken, TestGame.Server.FindAccount(data.m_strFENTATRAToken).FbId);
		TestGame.RunUntil(() => Find<UITexture>("MapBG1(Clone)/Spot1/FriendProgress(Clone)/Photo").mainTexture != null, "the friend's picture");
		Assert.Equal("picture_100000000000103", Find<UITexture>("MapBG1(Clone)/Spot1/FriendProgress(Clone)/Photo").mainTexture.name);
	}

	[Fact]
	public void TheFriendButtonAsksAGuestToBindFacebook()
	{
		DataManager data = TestGame.LoginAsGuestToMenu();
		// A guest sees no friends, and the friend button asks to bind. Its left button binds; the
		// friends then appear, and the server account's LoginType is fb.
		Assert.False(TestGame.Shows("FriendProgress(Clone)"));
		TestGame.Tap("GameWorld", "FriendOnClick");
		Assert.Equal(Localization.Get("FriendFBNotLoginMsg"), TestGame.Text("PopUpBox(Clone)", "Message"));
		TestGame.Tap("PopUpBox(Clone)", "LeftButtonOnClick");
		TestGame.RunUntil(() => "FB".Equals(PlayerPrefs.GetString("LoginType")), "the bind");
		TestGame.RunUntil(() => TestGame.Shows("FriendProgress(Clone)"), "the friends on the map");
		Assert.Equal(FB.UserId, data.m_UserData.m_strFBUserId);
		Assert.Equal("fb", TestGame.Server.FindAccount(data.m_strFENTATRAToken).LoginType);
	}

	[Fact]
	public void TheBookShowsTheCollectionsAndPaysAFinishedRowOnce()
	{
		GameServer.Account account = null;
		TestGame.LoginAsGuestToMenu(a =>
		{
			account = a;
			// Owning CO001, CO004 and CO005 leaves five rows. Row one is claimable
			// (bookbutton_off) and row two is not. Row two's first item is faded to alpha 0.4 and
			// disabled, while its second stays at 1.
			a.Collections.UnionWith(new[] { "CO001", "CO004", "CO005" });
		});
		TestGame.Tap("GameWorld", "BookOnClick");
		TestGame.RunUntil(() => TestGame.Shows("BookObj5") && !TestGame.Shows("Panel"), "the book's rows");
		Assert.False(TestGame.Shows("BookObj6"));
		Assert.Equal("bookbutton_off", Sprite("BookObj1/Get"));
		Assert.Equal("bookbutton_cant", Sprite("BookObj2/Get"));
		Assert.Equal("item_share_02", Find<UITexture>("BookObj2/Item1").mainTexture.name);
		Assert.Equal(0.4f, Find<UITexture>("BookObj2/Item1").alpha);
		Assert.Equal(1f, Find<UITexture>("BookObj2/Item2").alpha);
		Assert.False(Find<UIButton>("BookObj2/Item1").isEnabled);

		int coins = account.Coins;
		// The first claim adds CollectionAwardCoins and lights Bling1. A second claim only opens a
		// message box, and the server's coins still hold a single award.
		TestGame.Tap("BookObj1", "GetButtonOnClick");
		TestGame.RunUntil(() => Sprite("BookObj1/Get") == "bookbutton_open", "the award taken");
		Assert.Equal((coins + GameServer.CollectionAwardCoins).ToString("000000"), Count("CoinController"));
		Assert.True(Find<UISprite>("CoinController/Bling1").enabled);
		TestGame.Tap("BookObj1", "GetButtonOnClick");
		TestGame.RunUntil(() => TestGame.Shows("PopUpBox(Clone)"), "the second claim's answer");
		Assert.Equal("已領取", TestGame.Text("PopUpBox(Clone)", "Message"));
		Assert.Equal(coins + GameServer.CollectionAwardCoins, account.Coins);

		// Item2OnClick opens BookPopUp with that item's name and description in Disp.
		TestGame.Tap("BookObj1", "Item2OnClick");
		Assert.Equal("Red Mushroom\nGrows in the first forest.", TestGame.Text("BookPopUp(Clone)", "Disp"));
	}
}
