/*
 * Plays stages of area 1 in the Unity scene of the test host and checks how the in-game elements
 * behave. StartStage loads a stage with the chosen tools. Element finds objects under GameWorld by
 * their GenerateIdScript id. Player.Drag draws Omi's path over named Path cells. TestGame.RunUntil
 * then advances frames until a condition holds, and TestGame.Play advances them for a span of
 * play. Assertions read positions, animation and texture names, and collider states. Some tests
 * follow the result on into the server account or PlayerPrefs.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The elements of stages 1-2 to 1-4 played in InGameScene: enemies, traps, triggers, items and the friend, the
/// poison, the tools brought and the in-game tips of the tutorial stage (1-2).
/// </summary>
public class StageElementTests
{
	// Stage 1-3's lanes from the start (Path40) to the goal (Path47): past the enemy E1, the trap T1, the items and
	// the friend, the poison and the enemy E2.
	static readonly string[] EnemyLane = { "Path40", "Path41", "Path42", "Path43", "Path44", "Path45", "Path46", "Path47" };
	/// <summary>
	/// All four lanes share the start Path40 and the goal Path47, so the same kind of drag reaches
	/// the goal by a different route.
	/// </summary>
	static readonly string[] TrapLane = { "Path40", "Path50", "Path51", "Path52", "Path53", "Path54", "Path55", "Path56", "Path57", "Path47" };
	static readonly string[] ItemLane = { "Path40", "Path50", "Path60", "Path61", "Path62", "Path63", "Path64", "Path65", "Path66", "Path67", "Path57", "Path47" };
	static readonly string[] PoisonLane = { "Path40", "Path30", "Path20", "Path21", "Path22", "Path23", "Path24", "Path25", "Path26", "Path27", "Path37", "Path47" };

	/// <summary>
	/// Assigned by StartStage, which one test calls several times, so this always holds the manager
	/// of the latest start.
	/// </summary>
	DataManager m_Data;

	// Stage <stage> of area 1 with the tools the condition box brings; scene loads are ignored.
	void StartStage(int stage, params string[] tools)
	{
		// Set before the stage starts, so scene loads requested while it starts are already
		// dropped.
		EngineHost.SceneLoader = name => { };
		m_Data = TestGame.StartStage(stage, tools);
	}

	// A stage element by the id its stage file gives it.
	static GameObject Element(string id)
	{
		return Element(GameObject.Find("GameWorld").transform, id);
	}

	/// <summary>
	/// Searches depth-first: a child whose GenerateIdScript has the id wins, otherwise its subtree
	/// is searched before the next sibling. With duplicate ids the first one in that order is
	/// returned, and null is returned when nothing matches.
	/// </summary>
	static GameObject Element(Transform parent, string id)
	{
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			GenerateIdScript script = child.GetComponent<GenerateIdScript>();
			GameObject found = script != null && script.ID == id ? child.gameObject : Element(child, id);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	static Vector3 Cell(string name)
	{
		return GameObject.Find(name).transform.localPosition;
	}

	static string Anim(GameObject enemy)
	{
		// Reads the skeleton of the child named Enemy1Image, so it only works for enemies built
		// with that child.
		return enemy.transform.FindChild("Enemy1Image").GetComponent<SkeletonAnimation>().AnimationName;
	}

	/// <summary>
	/// Looked up again on each read, so these properties still work after a later StartStage builds
	/// a new scene.
	/// </summary>
	static OMIController Omi
	{
		get { return GameObject.Find("Omi").GetComponent<OMIController>(); }
	}

	static TweenPosition OmiMove
	{
		get { return GameObject.Find("OmiObj").GetComponent<TweenPosition>(); }
	}

	static string OmiAnim
	{
		get { return GameObject.Find("Omi").GetComponent<SkeletonAnimation>().AnimationName; }
	}

	[Fact]
	public void EnemiesWalkTheirRoutesAndMeetingOneEndsTheStage()
	{
		StartStage(3);
		GameObject enemy = Element("E1");
		// Positions are compared exactly, so the enemy has to land on Path44's cell. Half a span
		// later it has moved back toward smaller x, still playing walk_right with its y angle at
		// -180.
		TestGame.RunUntil(() => enemy.transform.localPosition == Cell("Path44"), "the enemy at its route's end");
		TestGame.Play(0.5f);
		Assert.True(enemy.transform.localPosition.x < Cell("Path44").x);
		Assert.Equal("walk_right", Anim(enemy));
		Assert.Equal(-180f, enemy.transform.localEulerAngles.y);

		// Meeting E1 is a loss: the restart button appears, and ResultPopUp never does.
		Player.Drag(EnemyLane);
		TestGame.RunUntil(() => TestGame.Shows("RestartButton"), "game over");
		Assert.Equal("dead", OmiAnim);
		Assert.Equal(GameController.GameState.GAME_END, GameController.m_eGameState);
		Assert.False(TestGame.Shows("ResultPopUp(Clone)"));
	}

	[Fact]
	public void TrapsSwitchOnAndOffAndOmiOnAnActiveOneEndsTheStage()
	{
		StartStage(3);
		GameObject trap = Element("T1");
		// T1 starts active, with its collider on and the on texture. The test waits for it to
		// switch off and then on again, so it cycles during play.
		Assert.True(trap.GetComponent<BoxCollider>().enabled);
		Assert.Equal("ingame_trap_on", trap.GetComponent<UITexture>().mainTexture.name);
		TestGame.RunUntil(() => !trap.GetComponent<BoxCollider>().enabled, "the trap off");
		Assert.Equal("ingame_trap_off", trap.GetComponent<UITexture>().mainTexture.name);
		TestGame.RunUntil(() => trap.GetComponent<BoxCollider>().enabled, "the trap on again");

		Player.Drag(TrapLane);
		TestGame.RunUntil(() => TestGame.Shows("RestartButton"), "game over");
		Assert.Equal("dead", OmiAnim);
		// Either of the first two cells of the trap lane is accepted as the start of Omi's last
		// move.
		Assert.True(OmiMove.from == Cell("Path50") || OmiMove.from == Cell("Path51"));
	}

	[Fact]
	public void TriggersShowStarsAndSoundJumpTransportAndBumpIntoTheirTargets()
	{
		StartStage(4);
		// Before the drag, only the trigger on Path21 shows stars and plays the trigger clip.
		// Bridge and Chest are hidden, T1's collider is off, and E1 still sits on Path60 after two
		// spans of play.
		GameObject drawn = GameObject.Find("Path21").transform.FindChild("Trigger(Clone)").gameObject;
		Assert.True(drawn.transform.FindChild("Stars").gameObject.activeSelf);
		Assert.False(GameObject.Find("Path22").transform.FindChild("Trigger(Clone)/Stars").gameObject.activeSelf);
		Assert.Equal("trigger", drawn.GetComponent<AudioSource>().clip.name);
		Assert.False(Element("Bridge").activeSelf);
		Assert.False(Element("Chest").activeSelf);
		Assert.False(Element("T1").GetComponent<BoxCollider>().enabled);
		TestGame.Play(2);
		Assert.Equal(Cell("Path60"), Element("E1").transform.localPosition);

		// The path runs out along Path20 to Path27 and back along Path47 to Path40, crossing the
		// Path21 trigger. The bridge shows and the rock hides as soon as the path is drawn, before
		// Omi walks it.
		Player.Drag("Path20", "Path21", "Path22", "Path23", "Path24", "Path25", "Path26", "Path27", "Path37", "Path47", "Path46",
			"Path45", "Path44", "Path43", "Path42", "Path41", "Path40");
		Assert.True(Element("Bridge").activeSelf);
		Assert.False(Element("Rock").activeSelf);
		Assert.Equal("ingame_switch_on", drawn.GetComponent<UITexture>().mainTexture.name);

		// Bumping into the bell shows the chest and turns T1's collider on. 1.2 spans later, the
		// cloud sits at Path77's world position and E1 has left Path60.
		TestGame.RunUntil(() => Element("Chest").activeSelf, "Omi bumping into the bell");
		Assert.True(Element("T1").GetComponent<BoxCollider>().enabled);
		TestGame.Play(1.2f);
		Assert.Equal(GameObject.Find("Path77").transform.position, Element("Cloud").transform.position);
		Assert.NotEqual(Cell("Path60"), Element("E1").transform.localPosition);

		// The spring starts a jump whose move tween lasts 0.3. After landing, Omi is carried on
		// from Path46 with T3 already switched on, and he reaches the goal alive.
		TestGame.RunUntil(() => Omi.IsJump, "Omi jumping on the spring");
		Assert.Equal(0.3f, OmiMove.duration);
		TestGame.RunUntil(() => !Omi.IsJump, "Omi landing");
		TestGame.RunUntil(() => OmiMove.from == Cell("Path46"), "Omi carried past the trap");
		Assert.True(Element("T3").GetComponent<BoxCollider>().enabled);
		TestGame.RunUntil(() => TestGame.Shows("Bottom"), "the result box");
		Assert.Equal("stand_victory", OmiAnim);
	}

	[Fact]
	public void ItemsAreCollectedAndSentAsCollectionsAndTheFriendFollowsOmi()
	{
		StartStage(3);
		// The friend waits on Path63. Once Omi passes, it steps to Path64 and keeps following
		// until it stands on the goal Path47, after the result box has shown.
		GameObject friend = GameObject.FindGameObjectWithTag("ItemFriend");
		Assert.Equal(Cell("Path63"), friend.transform.localPosition);

		Player.Drag(ItemLane);
		// Path62 is down to one child once its item is taken, and the Hat1 sprite switches to
		// hat01.
		TestGame.RunUntil(() => GameObject.Find("Path62").transform.childCount == 1, "the first item taken");
		Assert.Equal("hat01", GameObject.Find("Hat1").GetComponent<UISprite>().spriteName);
		TestGame.RunUntil(() => friend.transform.localPosition == Cell("Path64"), "the friend following");
		Assert.True(OmiMove.from == Cell("Path65") || OmiMove.from == Cell("Path66"));
		TestGame.RunUntil(() => TestGame.Shows("Bottom"), "the result box");
		TestGame.RunUntil(() => friend.transform.localPosition == Cell("Path47"), "the friend at the goal");

		// Three things count toward the mission. m_CollectItems lists CO006 before CO003, and the
		// saved result puts both into the server account.
		Assert.Equal(3, EventItemController.iMissionCount);
		Assert.Equal(new[] { "CO006", "CO003" }, m_Data.m_CollectItems.ToArray());
		GameServer.Account account = TestGame.Server.FindAccount(m_Data.m_strFENTATRAToken);
		// The test waits for the account to hold CO003 before checking CO006, because the save is
		// seen some frames after the result box.
		TestGame.RunUntil(() => account.Collections.Contains("CO003"), "the result saved");
		Assert.Contains("CO006", account.Collections);
		Assert.True(TestGame.Shows("NextButton"));
	}

	[Fact]
	public void PoisonOnThePathHitsTheEnemyInOmisWay()
	{
		StartStage(3);
		GameObject enemy = Element("E2");
		Player.Drag(PoisonLane);
		// The poison on the lane fires a PoisonBullet object. E2 dies with its collider off, and
		// the ef004 object on Path21 is gone. The test waits for the bullet to disappear before
		// the result box.
		TestGame.RunUntil(() => TestGame.Shows("PoisonBullet"), "the poison shot");
		TestGame.RunUntil(() => Anim(enemy) == "dead", "the enemy hit");
		Assert.Null(GameObject.Find("Path21").transform.FindChild("ef004(Clone)"));
		Assert.False(enemy.GetComponent<BoxCollider>().enabled);
		TestGame.RunUntil(() => !TestGame.Shows("PoisonBullet"), "the poison at its end");
		TestGame.RunUntil(() => TestGame.Shows("Bottom"), "the result box");
		Assert.Equal("stand_victory", OmiAnim);
	}

	[Fact]
	public void EachToolBroughtIsUsedInPlayAndHasItsEffect()
	{
		// Time stop and poison, tapped on their buttons in the bar (the one on Path21 has none): the clock stands, the
		// enemy in the way dies; a used tool's second tap does nothing.
		StartStage(3, "ef001", "ef004");
		// Button#1 and Button#2 are the first and second objects named Button, in the order the
		// tools were passed. Two taps on Button#2 create only one Poison(Clone).
		Player.Drag(EnemyLane);
		Player.Tap("Button#2", "OnClick", null);
		Player.Tap("Button#2", "OnClick", null);
		Assert.NotNull(Player.Find("Poison(Clone)#1"));
		Assert.Null(Player.Find("Poison(Clone)#2"));
		Player.Tap("Button#1", "OnClick", null);
		// The game time read right after the time stop has to be unchanged two spans later, and by
		// then E1 lies dead from the poison.
		int time = TimeController.iGameTime;
		TestGame.Play(2);
		Assert.Equal(time, TimeController.iGameTime);
		Assert.Equal("dead", Anim(Element("E1")));
		Assert.False(GameObject.Find("ef001(Clone)").transform.FindChild("Button").GetComponent<UIButton>().isEnabled);
		TestGame.RunUntil(() => TestGame.Shows("Bottom"), "the result box");
		Assert.Equal("stand_victory", OmiAnim);
		// m_UseTools lists the tools in the order they were tapped: ef004 first, then ef001.
		Assert.Equal(new[] { "ef004", "ef001" }, m_Data.m_UseTools.ToArray());

		// Disguise and jump: Omi jumps, and walks past the enemy as one of them.
		StartStage(3, "ef002", "ef005");
		Player.Drag(EnemyLane);
		// In this run Button#1 belongs to ef002: it hides Omi's mesh and shows an enemy image.
		// Button#2 belongs to ef005 and starts a jump at once.
		Player.Tap("Button#1", "OnClick", null);
		Assert.True(TestGame.Shows("Enemy1Image(Clone)"));
		Assert.False(GameObject.Find("Omi").GetComponent<MeshRenderer>().enabled);
		Player.Tap("Button#2", "OnClick", null);
		Assert.True(Omi.IsJump);
		TestGame.RunUntil(() => !Omi.IsJump, "Omi landing");
		TestGame.RunUntil(() => TestGame.Shows("Bottom"), "the result box");
		Assert.Equal("stand_victory", OmiAnim);

		// Transport: Omi carried three cells on (the tool's cell count).
		StartStage(3, "ef003");
		Player.Drag(ItemLane);
		// With a single tool there is only one Button. The tween read right after the tap runs
		// from Path61 to Path62.
		Player.Tap("Button", "OnClick", null);
		Assert.Equal(Cell("Path61"), OmiMove.from);
		Assert.Equal(Cell("Path62"), OmiMove.to);
	}

	[Fact]
	public void TheTutorialsTipsStepThroughTriggerEnterMoveTimeStopAndTheEnd()
	{
		// Resetting the key makes the 1-2 tips show. The last assertion expects the key at 1 once
		// the tips have run to the end.
		PlayerPrefs.SetInt("TipInGameState1-2", 0);
		StartStage(2, "ef001");
		TestGame.RunUntil(() => TestGame.Shows("TipMsgBox(Clone)"), "the tip box");
		Assert.Equal("Draw Omi's path over the switch.", TestGame.Text("TipMsgBox(Clone)", "MsgBox/Label"));
		Assert.True(TestGame.Shows("YArrow"));

		Player.Drag("Path40", "Path41", "Path42", "Path43", "Path44", "Path45", "Path46", "Path47");
		Assert.True(Element("Bridge").activeSelf);
		Assert.Equal("Draw on to the flag and let go.", TestGame.Text("TipMsgBox(Clone)", "MsgBox/Label"));
		TestGame.Play(1.2f);
		Assert.Equal("Draw on to the flag and let go.", TestGame.Text("TipMsgBox(Clone)", "MsgBox/Label"));
		// The tip pauses the game at timeScale 0. Tapping the clock button resumes at 1 and moves
		// on to the closing message.
		TestGame.RunUntil(() => Time.timeScale == 0f, "the game paused by the tip");
		Assert.Equal("Tap the clock to stop the time.", TestGame.Text("TipMsgBox(Clone)", "MsgBox/Label"));

		Player.Tap("Button", "OnClick", null);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal("Well done! Omi is on his way.", TestGame.Text("TipMsgBox(Clone)", "MsgBox/Label"));
		TestGame.RunUntil(() => TestGame.Shows("Bottom"), "the result box");
		Assert.False(TestGame.Shows("TipMsgBox(Clone)"));
		Assert.Equal(1, PlayerPrefs.GetInt("TipInGameState1-2", 0));
	}
}
