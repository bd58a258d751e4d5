/*
 * Plays stage 1-1 in InGameScene through TestGame and Player. Each test calls StartStage, draws a
 * path with Player.Drag, then runs frames until an object shows, and checks sprites, the server
 * account and DataManager. The two digits of a cell name match its Vector2 in OMIPathList, as
 * Path43 and (4,3) show. EngineHost.SceneLoader is hooked to record requested scene names in
 * m_Loaded, so a test can see where a button leads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Stage 1-1 played in InGameScene: drawn with the mouse as the player draws it (Player.Drag), walked,
/// passed or failed, and the result box.
/// </summary>
public class InGameSceneTests
{
	/// <summary>
	/// Ten cells from the start Path40 to the goal Path47, going around the closed Path43 and
	/// Path44. The pass tests expect a path value of 10 and three stars from it.
	/// </summary>
	static readonly string[] ShortPath = { "Path40", "Path41", "Path42", "Path32", "Path33", "Path34", "Path35", "Path45", "Path46", "Path47" };

	/// <summary>
	/// Every scene name requested since StartStage, in order; the last entry is where the most
	/// recent button led.
	/// </summary>
	readonly List<string> m_Loaded = new List<string>();
	/// <summary>
	/// DataManager returned by TestGame.StartStage; its token is how Account finds the player on
	/// the server.
	/// </summary>
	DataManager m_Data;

	// Stage 1-1 as login and the map leave it; a later InGameScene is loaded too, MenuScene only noted.
	void StartStage()
	{
		// Set before TestGame.StartStage, so that Retry and RestartGame rebuild the stage through
		// Player.LoadScene. The first load inside StartStage is not recorded, as the empty
		// m_Loaded in RestartWithoutEnergyAsksForEnergy shows.
		EngineHost.SceneLoader = name =>
		{
			m_Loaded.Add(name);
			if (name == "InGameScene")
			{
				Player.LoadScene(name);
			}
		};
		m_Data = TestGame.StartStage(1);
	}

	GameServer.Account Account
	{
		// Looked up on every use, so asserts compare against the server's current values.
		get { return TestGame.Server.FindAccount(m_Data.m_strFENTATRAToken); }
	}

	static string Sprite(string name)
	{
		return GameObject.Find(name).GetComponent<UISprite>().spriteName;
	}

	static BrickScript Brick(string cell)
	{
		// Each cell holds a child named Brick whose BrickScript carries the cell's blocks,
		// entrances, exits and line sprite.
		return GameObject.Find(cell).transform.FindChild("Brick").GetComponent<BrickScript>();
	}

	static PathController Path
	{
		get { return GameObject.Find("PathCollector").GetComponent<PathController>(); }
	}

	static Vector3 OmiPosition
	{
		get { return GameObject.Find("OmiObj").transform.localPosition; }
	}

	[Fact]
	public void TheStageIsPreparedFromItsFile()
	{
		StartStage();
		// Stage has three children, and children 1 and 2 both show stage_number_1 for 1-1. The
		// clock starts at 60, and the pairs G, N and B read 16, 20 and 26.
		Transform stage = GameObject.Find("Stage").transform;
		Assert.Equal(3, stage.childCount);
		Assert.Equal("stage_number_1", stage.GetChild(1).GetComponent<UISprite>().spriteName);
		Assert.Equal("stage_number_1", stage.GetChild(2).GetComponent<UISprite>().spriteName);
		Assert.Equal("time_number_6", Sprite("Digit1"));
		Assert.Equal("time_number_0", Sprite("Digit2"));
		Assert.Equal("walking_number_1walking_number_6", Sprite("G1") + Sprite("G2"));
		Assert.Equal("walking_number_2walking_number_0", Sprite("N1") + Sprite("N2"));
		Assert.Equal("walking_number_2walking_number_6", Sprite("B1") + Sprite("B2"));

		// Path45 is entered from above and left to the right, which is the bend ShortPath takes
		// from Path35 down to Path45 and on to Path46.
		Assert.True(Brick("Path43").IsAllBlock);
		Assert.True(Brick("Path44").IsAllBlock);
		Assert.True(Brick("Path45").EntranceData.Up && !Brick("Path45").EntranceData.Left && Brick("Path45").ExitData.Right);
		Assert.False(Brick("Path33").IsAllBlock);
		Assert.True(Brick("Path40").IsOutSet);
		Assert.True(Brick("Path47").IsGoal);
		Assert.Equal(GameObject.Find("Path40").transform.localPosition, OmiPosition);
		Assert.False(TestGame.Shows("Panel"));
	}

	[Fact]
	public void OnlyOpenCellsJoinThePathWhichIsCountedAndGradedAndReleasingStartsOmi()
	{
		StartStage();
		// The drag crosses the closed Path43. The path therefore keeps 24 of the 25 cells, and
		// Path43 gets no line sprite.
		Player.Drag("Path40", "Path30", "Path20", "Path10", "Path00", "Path01", "Path11", "Path21", "Path31", "Path41", "Path42",
			"Path43", "Path32", "Path22", "Path12", "Path02", "Path03", "Path13", "Path23", "Path33", "Path34", "Path35", "Path45",
			"Path46", "Path47");

		Assert.Equal(24, Path.OMIPathList.Count);
		Assert.DoesNotContain(new Vector2(4, 3), Path.OMIPathList);
		Assert.Equal(string.Empty, Brick("Path43").LineSprite.spriteName);
		Assert.Equal("line", Brick("Path30").LineSprite.spriteName);
		Assert.Equal("corner", Brick("Path00").LineSprite.spriteName);
		// 24 cells is graded BAD, against the 10 of ShortPath. Releasing the drag enables Omi's
		// TweenPosition and the walk_back animation.
		Assert.Equal(24, PathCounter.iPathCount);
		Assert.Equal(PathCounter.PathEvaluate.BAD, GameObject.Find("PathCountBar").GetComponent<PathCounter>().GetPathEvaluate());
		Assert.True(GameObject.Find("OmiObj").GetComponent<TweenPosition>().enabled);
		Assert.Equal("walk_back", GameObject.Find("Omi").GetComponent<SkeletonAnimation>().AnimationName);
	}

	[Fact]
	public void OmiWalksThePathCellByCellWhileTheTimeRuns()
	{
		StartStage();
		Player.Drag(ShortPath);
		// Walked cells turn green. When the third cell Path42 is green, Path41 is too, but the
		// fourth, Path32, is not. The tween now starts from Path42, and the clock shows 5x, so at
		// least one second has passed.
		TestGame.RunUntil(() => Brick("Path42").LineSprite.color.Equals(Color.green), "Omi on the third cell");
		Assert.True(Brick("Path41").LineSprite.color.Equals(Color.green));
		Assert.False(Brick("Path32").LineSprite.color.Equals(Color.green));
		Assert.Equal(GameObject.Find("Path42").transform.localPosition, GameObject.Find("OmiObj").GetComponent<TweenPosition>().from);
		Assert.Equal("walk_back", GameObject.Find("Omi").GetComponent<SkeletonAnimation>().AnimationName);
		Assert.Equal("time_number_5", Sprite("Digit1"));
		Assert.True(TimeController.iGameTime >= 1);
	}

	[Fact]
	public void ReachingTheGoalEvaluatesSavesAndTheResultBoxGoesOnRetriesOrBackToTheMap()
	{
		StartStage();
		// Read before the run so the three-diamond award can be checked as a difference.
		int diamonds = Account.Diamonds;
		Player.Drag(ShortPath);
		TestGame.RunUntil(() => TestGame.Shows("Bottom"), "the result box's buttons");

		Assert.Equal("stand_victory", GameObject.Find("Omi").GetComponent<SkeletonAnimation>().AnimationName);
		// TimeValue is "00:0" plus the seconds used, so this holds only while the run stays under
		// ten seconds.
		Assert.Equal("00:0" + TimeController.iGameTime, TestGame.Text("ResultPopUp(Clone)", "TimeValue"));
		Assert.Equal("10", TestGame.Text("ResultPopUp(Clone)", "PathValue"));
		Assert.True(TestGame.Shows("TimeGood") && TestGame.Shows("PathGood") && TestGame.Shows("MissionGood"));
		// Time, path and mission all good give three star2 sprites and font01. The server saves
		// evaluation 3 and adds 3 diamonds.
		Assert.Equal("star2star2star2", Sprite("Star1") + Sprite("Star2") + Sprite("Star3"));
		Assert.Equal("font01", GameObject.Find("Evaluate").GetComponent<UITexture>().mainTexture.name);
		Assert.True(TestGame.Shows("ExcellentLight") && TestGame.Shows("NextButton"));
		Assert.Equal(3, Account.Evaluations["1-1"]);
		Assert.Equal(diamonds + 3, Account.Diamonds);

		// Posting get_bigmap_info.php shows the saved evaluation back in m_Stages and m_iCurStage
		// advanced to 1.
		TestGame.PostOk(m_Data, "get_bigmap_info.php", m_Data.onBigMapInfoDone);
		Assert.Equal(3, m_Data.m_Stages[0][0].m_iEvaluate);
		Assert.Equal(1, m_Data.m_UserData.m_iCurStage);

		int energy = Account.Energy;
		// Retry costs one energy on the server and reloads InGameScene through the hooked loader.
		// Splash hides once the new stage is up.
		TestGame.Tap("ResultPopUp(Clone)", "Retry");
		TestGame.RunUntil(() => m_Loaded.Contains("InGameScene") && !TestGame.Shows("Splash"), "the stage again");
		Assert.Equal(energy - 1, Account.Energy);
		Assert.False(TestGame.Shows("ResultPopUp(Clone)"));

		// A second pass opens the result box again. GoToNextState then shows the condition box
		// titled Stage 1-2 without a scene load, and GoToMap records MenuScene last.
		Player.Drag(ShortPath);
		TestGame.Tap("ResultPopUp(Clone)", "GoToNextState");
		TestGame.RunUntil(() => TestGame.Shows("PassConditionPopUp(Clone)")
			&& TestGame.Text("PassConditionPopUp(Clone)", "Title/Label") == "Stage 1-2", "the next stage's condition box");
		TestGame.Tap("ResultPopUp(Clone)", "GoToMap");
		Assert.Equal("MenuScene", m_Loaded[m_Loaded.Count - 1]);
	}

	[Fact]
	public void ALongerPathPassesWithTwoStarsSavedAndShownOnTheMap()
	{
		StartStage();
		// 18 cells: time is good but path is not, so the evaluation saved is 2.
		Player.Drag("Path40", "Path30", "Path20", "Path10", "Path11", "Path21", "Path31", "Path32", "Path22", "Path12", "Path13",
			"Path23", "Path33", "Path34", "Path35", "Path45", "Path46", "Path47");
		TestGame.RunUntil(() => TestGame.Shows("Bottom"), "the result box's buttons");
		Assert.True(TestGame.Shows("TimeGood") && !TestGame.Shows("PathGood"));
		Assert.Equal(2, Account.Evaluations["1-1"]);

		// The real loader is put back so GoToMap actually builds the map. There Spot1 shows two
		// stars and one empty star.
		EngineHost.SceneLoader = Player.LoadScene;
		TestGame.Tap("ResultPopUp(Clone)", "GoToMap");
		TestGame.RunUntilTheMap();
		Transform spot = GameObject.Find("MapBG1(Clone)").transform.FindChild("Spot1");
		Assert.Equal("map_starmap_starmap_star_no", spot.FindChild("Star1").GetComponent<UISprite>().spriteName
			+ spot.FindChild("Star2").GetComponent<UISprite>().spriteName + spot.FindChild("Star3").GetComponent<UISprite>().spriteName);
	}

	[Fact]
	public void PassingTheLastStageRevealsTheResultOnceStepByStepWithoutANextStage()
	{
		// The game's last stage: the stage list holds stage 1-1 alone.
		StartStage();
		// Cuts m_Stages to its first group and that group to its first stage, so 1-1 has no next
		// stage.
		m_Data.m_Stages.RemoveRange(1, m_Data.m_Stages.Count - 1);
		m_Data.m_Stages[0].RemoveRange(1, m_Data.m_Stages[0].Count - 1);
		Player.Drag(ShortPath);
		TestGame.RunUntil(() => TestGame.Shows("ResultPopUp(Clone)"), "the result box");
		// DeltaTime is the interval between reveal steps. The frames counted until Bottom shows,
		// times EngineHost.FrameTime, must cover the 13 intervals between 14 steps.
		float step = GameObject.Find("ResultPopUp(Clone)").GetComponent<ResultPopUpScript>().DeltaTime;
		int frames = 0;
		TestGame.RunUntil(() => ++frames > 0 && TestGame.Shows("Bottom"), "the result box's buttons");

		Assert.True(frames * EngineHost.FrameTime >= 13 * step, "all 14 steps, one at a time");
		// Without a next stage, ExcellentLight still shows but NextButton does not.
		Assert.True(TestGame.Shows("ExcellentLight") && !TestGame.Shows("NextButton"));
		Assert.Equal(3, Account.Evaluations["1-1"]);
	}

	[Fact]
	public void TooSlowIsNotAPassAndSavesNothing()
	{
		StartStage();
		// Two cells short of the goal start nothing, so 31 seconds pass before ShortPath is drawn
		// and the walk finishes too late.
		Player.Drag("Path40", "Path41");
		TestGame.Play(31);
		Player.Drag(ShortPath);
		TestGame.RunUntil(() => TestGame.Shows("Bottom"), "the result box's buttons");

		Assert.False(TestGame.Shows("TimeGood"));
		// A failed time check empties all three stars, shows font02, hides NextButton, and saves
		// neither an evaluation nor a stage advance.
		Assert.Equal("star2star2star2_no", Sprite("Star1") + Sprite("Star2") + Sprite("Star3"));
		Assert.Equal("font02", GameObject.Find("Evaluate").GetComponent<UITexture>().mainTexture.name);
		Assert.False(TestGame.Shows("NextButton"));
		Assert.False(Account.Evaluations.ContainsKey("1-1"));
		Assert.Equal(0, Account.CurStage);
	}

	[Fact]
	public void APathShortOfTheGoalIsDroppedAndTheTimeRunsOutThenRestartOrMenu()
	{
		StartStage();
		// A drag ending on Path42, short of the goal, is dropped. Only the start cell stays in
		// OMIPathList, the count stays 0, no line is drawn and Omi does not move.
		Player.Drag("Path40", "Path41", "Path42");
		Assert.Single(Path.OMIPathList);
		Assert.Equal(0, PathCounter.iPathCount);
		Assert.Equal(string.Empty, Brick("Path41").LineSprite.spriteName);
		Assert.False(GameObject.Find("OmiObj").GetComponent<TweenPosition>().enabled);

		// Sixty seconds runs the clock to 00, puts GameController in GAME_END and shows the
		// restart and menu buttons.
		TestGame.Play(60);
		TestGame.RunUntil(() => TestGame.Shows("RestartButton") && TestGame.Shows("MenuButton"), "game over buttons");
		Assert.Equal("time_number_0time_number_0", Sprite("Digit1") + Sprite("Digit2"));
		Assert.Equal(GameController.GameState.GAME_END, GameController.m_eGameState);

		int energy = Account.Energy;
		// RestartGame costs one energy, as Retry does.
		TestGame.Tap("GameWorld", "RestartGame");
		TestGame.RunUntil(() => m_Loaded.Contains("InGameScene") && !TestGame.Shows("Splash"), "the stage again");
		Assert.Equal(energy - 1, Account.Energy);
		Assert.False(TestGame.Shows("RestartButton"));

		Player.Drag("Path40", "Path41");
		TestGame.Play(60);
		TestGame.RunUntil(() => TestGame.Shows("MenuButton"), "game over buttons");
		Player.Tap("GameWorld", "BackToMenu", null);
		Assert.Equal("MenuScene", m_Loaded[m_Loaded.Count - 1]);
	}

	[Fact]
	public void RestartWithoutEnergyAsksForEnergy()
	{
		StartStage();
		Player.Drag("Path40", "Path41");
		TestGame.Play(60);
		TestGame.RunUntil(() => TestGame.Shows("RestartButton"), "game over buttons");
		// With energy 0 on the server, RestartGame opens the less-energy box and no scene is
		// requested.
		Account.Energy = 0;
		Player.Tap("GameWorld", "RestartGame", null);
		TestGame.RunUntil(() => TestGame.Shows("PopUpBox(Clone)"), "less energy box");
		Assert.Equal(Localization.Get("MsgBoxLessEnergy"), TestGame.Text("PopUpBox(Clone)", "Message"));
		Assert.Empty(m_Loaded);
	}

	[Fact]
	public void PauseStopsTheTimeAndOmiUntilResumed()
	{
		StartStage();
		Player.Drag(ShortPath);
		TestGame.Play(1);
		// PauseResumeGame toggles. The first tap shows SetControl and freezes Omi and the clock
		// through two played seconds. The second tap hides SetControl and both move again.
		TestGame.Tap("GameWorld", "PauseResumeGame");
		Assert.True(TestGame.Shows("SetControl"));
		Vector3 omi = OmiPosition;
		int time = TimeController.iGameTime;
		TestGame.Play(2);
		Assert.Equal(omi, OmiPosition);
		Assert.Equal(time, TimeController.iGameTime);

		TestGame.Tap("GameWorld", "PauseResumeGame");
		Assert.False(TestGame.Shows("SetControl"));
		TestGame.Play(2);
		Assert.NotEqual(omi, OmiPosition);
		Assert.True(TimeController.iGameTime > time);
	}
}
