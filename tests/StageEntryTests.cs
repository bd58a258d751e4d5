/*
 * Drives the flow from the map into a stage after a guest login. Tapping Spot1 opens the
 * pass-condition box, whose Buy and Cancel buttons pick tools and whose tips can lead the player
 * through it. Its start button spends energy and loads InGameScene. Tests set up the server
 * account in the callback that LoginAsGuestToMenu hands the account to. They then compare the
 * box's labels and sprites, the DataManager fields, and the account's coins, energy and tools.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A stage chosen on the map: the condition box, the tools to bring, the tips before play and the start.
/// </summary>
public class StageEntryTests
{
	const string Box = "PassConditionPopUp(Clone)";

	static string Sprite(string path)
	{
		return GameObject.Find(Box).transform.FindChild(path).GetComponent<UISprite>().spriteName;
	}

	// A guest on the map taps stage 1-1 (its tips already seen unless asked), the box ready.
	static DataManager OpenStage1(Action<GameServer.Account> setUp = null, bool tipsSeen = true)
	{
		// Written before login so the box finds the wanted tip state when it opens: 1 skips the
		// tips and 0 shows them.
		PlayerPrefs.SetInt("TipPassPopUpState1-1", tipsSeen ? 1 : 0);
		DataManager data = TestGame.LoginAsGuestToMenu(setUp);
		TapStage1();
		return data;
	}

	static void TapStage1()
	{
		TestGame.Tap("Spot1", "StageOnClick");
		// The box counts as open only when it is shown and the Loading panel is inactive, so the
		// taps that follow do not land while loading is still up.
		TestGame.RunUntil(() => TestGame.Shows(Box) && !GameObject.Find("Loading").transform.FindChild("Panel").gameObject.activeSelf, "the condition box");
	}

	static void RunUntilInGame()
	{
		// The stage counts as loaded once PathCollector is shown.
		TestGame.RunUntil(() => TestGame.Shows("PathCollector"), "InGameScene");
	}

	static string Message()
	{
		return TestGame.Text("TipMsgBox(Clone)", "MsgBox/Label");
	}

	[Fact]
	public void AStageSpotOpensTheBoxWithTheStageItsConditionsAndItsTools()
	{
		OpenStage1();
		Assert.Equal("Stage 1-1", TestGame.Text(Box, "Title/Label"));
		Assert.Equal("Lead Omi to the goal.", TestGame.Text(Box, "Description"));
		Transform title = GameObject.Find(Box).transform.FindChild("Title");
		// Title children 1 to 3 spell the stage number in sprites: 1, -, 1 for stage 1-1.
		Assert.Equal(new[] { "top_number_1", "top_number_-", "top_number_1" }, new[] { title.GetChild(1), title.GetChild(2), title.GetChild(3) }
			.Select(t => t.GetComponent<UISprite>().spriteName));
		Assert.Equal("star2_no", Sprite("Star1"));
		Assert.Equal(new[] { "00:30", "20", "Unlimited" }, new[] { TestGame.Text(Box, "Time"), TestGame.Text(Box, "PathCount"), TestGame.Text(Box, "Collects") });
		Assert.Equal("Stops the enemies for a while.", TestGame.Text(Box, "Tool1/Desp"));
		// Tool1's price 100 is drawn digit by digit in Number2 to Number4. This matches the 100
		// coins the next test sees taken for Buy1.
		Assert.Equal(new[] { "buy_number_1", "buy_number_0", "buy_number_0" }, new[] { Sprite("Tool1/Buy1/Number2"), Sprite("Tool1/Buy1/Number3"), Sprite("Tool1/Buy1/Number4") });
		Assert.Equal("buy_number_5", Sprite("Tool2/Buy2/Number3"));
		Assert.NotNull(GameObject.Find(Box).transform.FindChild("Tool3/Bg/ef003(Clone)"));
		Assert.False(TestGame.Shows("TipMsgBox(Clone)"));

		TestGame.Tap(Box, "CloseButton");
		TestGame.RunUntil(() => !TestGame.Shows(Box), "the box closed");
	}

	[Fact]
	public void AToolChosenIsBoughtAtTheStartAndBroughtIntoTheStage()
	{
		GameServer.Account account = null;
		DataManager data = OpenStage1(a => account = a);
		int coins = account.Coins;
		// Buy1 only shows Cancel1. The coins fall by 100 after start, and the tool then appears
		// both in m_BringTools and in the account.
		TestGame.Tap("Buy1", "OnClick");
		Assert.True(TestGame.Shows("Cancel1"));
		TestGame.Tap(Box, "StartButtonOnClick");
		RunUntilInGame();
		Assert.Equal(coins - 100, account.Coins);
		Assert.Equal(account.Coins, data.m_UserData.m_iGoldCount);
		Assert.Equal(new[] { "ef001" }, data.m_BringTools.ToArray());
		Assert.Equal(1, account.Tools["ef001"]);
	}

	[Fact]
	public void ToolsBeyondTheCoinsOrTheTwoAllowedAreRefusedAndACancelledOneIsNotBought()
	{
		// With 120 coins, Buy2 is refused with CoinLess and no Cancel2 appears.
		OpenStage1(a => a.Coins = 120);
		TestGame.Tap("Buy2", "OnClick");
		Assert.Equal(Localization.Get("CoinLess"), TestGame.Text("PopUpBox(Clone)", "Message"));
		TestGame.Tap("PopUpBox(Clone)", "CenterButtonOnClick");
		Assert.False(TestGame.Shows("Cancel2"));

		GameServer.Account account = null;
		DataManager data = OpenStage1(a => account = a);
		// A third buy is refused with BringToolOver because only two tools are allowed. Cancelling
		// Buy1 frees a place for Buy3, and ef001 never reaches the account.
		TestGame.Tap("Buy1", "OnClick");
		TestGame.Tap("Buy2", "OnClick");
		TestGame.Tap("Buy3", "OnClick");
		Assert.Equal(Localization.Get("BringToolOver"), TestGame.Text("PopUpBox(Clone)", "Message"));
		TestGame.Tap("PopUpBox(Clone)", "CenterButtonOnClick");
		Assert.False(TestGame.Shows("Cancel3"));
		TestGame.Tap("Cancel1", "OnClick");
		TestGame.Tap("Buy3", "OnClick");
		TestGame.Tap(Box, "StartButtonOnClick");
		RunUntilInGame();
		Assert.Equal(new[] { "ef002", "ef003" }, data.m_BringTools.ToArray());
		Assert.False(account.Tools.ContainsKey("ef001"));
	}

	[Fact]
	public void TheTipsLeadThroughTheBoxOnceWaitingForTheToolAndThenStart()
	{
		GameServer.Account account = null;
		DataManager data = OpenStage1(a => account = a, false);
		Assert.Equal("Before you play: the time, the path and the items of this stage.", Message());
		TestGame.RunUntil(() => Message().StartsWith("Tools help you"), "the tool step");
		Assert.True(TestGame.Shows("TipHand"));
		// the tool step waits for the tap; neither closing nor starting works during the tips
		TestGame.Tap(Box, "CloseButton");
		TestGame.Tap(Box, "StartButtonOnClick");
		for (int i = 0; i < 90; i++)
		{
			EngineHost.Frame();
		}
		Assert.StartsWith("Tools help you", Message());
		Assert.Equal(5, account.Energy);

		// Tapping Buy1 ends the tips, and the stage loads without a tap on start. Cancel1 is
		// disabled, the energy falls from 5 to 4, and the key becomes 1.
		TestGame.Tap("Buy1", "OnClick");
		Assert.Equal("Now let's go!", Message());
		Assert.False(GameObject.Find("Cancel1").GetComponent<UIButton>().isEnabled);
		RunUntilInGame();
		Assert.Equal(4, account.Energy);
		Assert.Equal(new[] { "ef001" }, data.m_BringTools.ToArray());
		Assert.Equal(1, PlayerPrefs.GetInt("TipPassPopUpState1-1"));

		// shown once: the next time the box opens without them, on this device
		TestGame.LoginAsGuestToMenu();
		TapStage1();
		Assert.False(TestGame.Shows("TipMsgBox(Clone)"));
	}

	[Fact]
	public void StartTakesAnEnergyAndLoadsTheStage()
	{
		GameServer.Account account = null;
		DataManager data = OpenStage1(a => account = a);
		TestGame.Tap(Box, "StartButtonOnClick");
		RunUntilInGame();
		Assert.Equal(4, account.Energy);
		Assert.Equal(4, data.m_UserData.m_iEnergyCount);
		Assert.Equal(new[] { 1, 1 }, new[] { data.m_iAreaId, data.m_iStageId });
		Assert.Empty(data.m_BringTools);
	}

	[Fact]
	public void WithoutEnergyTheBoxOffersTheEnergyStoreAndAFailedAnswerIsAskedAgain()
	{
		// With 0 energy, start shows MsgBoxLessEnergy. Its left button opens the energy store
		// instead of the stage.
		OpenStage1(a => a.Energy = 0);
		TestGame.Tap(Box, "StartButtonOnClick");
		TestGame.RunUntil(() => TestGame.Shows("PopUpBox(Clone)"), "the energy box");
		Assert.Equal(Localization.Get("MsgBoxLessEnergy"), TestGame.Text("PopUpBox(Clone)", "Message"));
		TestGame.Tap("PopUpBox(Clone)", "LeftButtonOnClick");
		TestGame.RunUntil(() => GameObject.FindGameObjectWithTag("EnergyStore") != null, "the energy store");
		Assert.False(TestGame.Shows("PathCollector"));

		// FailNext makes the next minus_energy answer fail. The retry box's left button asks
		// again, and that second try loads the stage.
		OpenStage1(a => TestGame.Server.FailNext("minus_energy.php"));
		TestGame.Tap(Box, "StartButtonOnClick");
		TestGame.RunUntil(() => TestGame.Shows("PopUpBox(Clone)"), "the retry box");
		Assert.Equal(Localization.Get("UnknownErrorMsg"), TestGame.Text("PopUpBox(Clone)", "Message"));
		TestGame.Tap("PopUpBox(Clone)", "LeftButtonOnClick");
		RunUntilInGame();
	}
}
