// Stand-in for the game's servers: the endpoints of ApiTaskHelper, each answering with the keys that
// the game's parsers read (DataManager.onXDone, the data classes' SetData, the callers of the raw text).
// Keys spelled oddly ("enery", "firstpass_diamon", "coin left", "diamond left") are the server's own.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public partial class GameServer
{
	List<JObject> m_Stages, m_Tools, m_Collections, m_CoinProducts, m_IapProducts, m_ContinueDays, m_Friends;

	void LoadData()
	{
		m_Stages = ReadData("stages.json").ToObject<List<JObject>>();
		m_Tools = ReadData("tools.json").ToObject<List<JObject>>();
		m_Collections = ReadData("collections.json").ToObject<List<JObject>>();
		m_CoinProducts = ReadData("coin_products.json").ToObject<List<JObject>>();
		m_IapProducts = ReadData("iap_products.json").ToObject<List<JObject>>();
		m_ContinueDays = ReadData("continue_days.json").ToObject<List<JObject>>();
		m_Friends = ReadData("friends.json").ToObject<List<JObject>>();
	}

	// null for an unknown endpoint. Called under m_Lock.
	JObject Handle(string name, Dictionary<string, string> form)
	{
		switch (name)
		{
			case "get_assets.php": return GetAssets();
			case "guest_login.php": return Login(NewAccount("guest"), true);
			case "account_login.php": return AccountLogin(form);
			case "social_login.php": return SocialLogin(form);
		}
		Func<Account, Dictionary<string, string>, JObject> handler;
		switch (name)
		{
			case "bundle_account.php": handler = BundleAccount; break;
			case "get_bigmap_info.php": handler = GetBigMapInfo; break;
			case "get_user_info.php": handler = GetUserInfo; break;
			case "get_stages.php": handler = GetStages; break;
			case "get_tools.php": handler = (a, f) => Ok("tools", new JArray(m_Tools)); break;
			case "get_collections.php": handler = (a, f) => Ok("collections", new JArray(m_Collections)); break;
			case "get_coin_product.php": handler = (a, f) => Ok("products", new JArray(m_CoinProducts)); break;
			case "get_iap_product.php": handler = (a, f) => Ok("products", new JArray(m_IapProducts)); break;
			case "minus_energy.php": handler = MinusEnergy; break;
			case "save_game_result.php": handler = SaveGameResult; break;
			case "get_monster_collections.php": handler = GetMonsterCollections; break;
			case "get_collection_award.php": handler = GetCollectionAward; break;
			case "first_login.php": handler = (a, f) => Ok("first_login", IsFirstLoginToday(a) ? 1 : 0); break;
			case "get_continue_days.php": handler = GetContinueDays; break;
			case "get_friends.php": handler = GetFriends; break;
			case "ask_help.php": handler = (a, f) => FriendAction(a, f, 0); break;
			case "help_ask.php": handler = (a, f) => FriendAction(a, f, 1); break;
			case "send_energy.php": handler = (a, f) => FriendAction(a, f, 2); break;
			case "gain_energy.php": handler = (a, f) => FriendAction(a, f, 3); break;
			case "buy_coin.php": handler = BuyCoin; break;
			case "buy_tool.php": handler = BuyTool; break;
			case "buy_energy.php": handler = BuyEnergy; break;
			case "buy_diamond.php": handler = BuyDiamond; break;
			default: return null;
		}
		Account account;
		if (!m_ByToken.TryGetValue(Param(form, "token"), out account))
		{
			return Fail("token error");
		}
		RecoverEnergy(account);
		return handler(account, form);
	}

	static JObject Ok(params object[] keysAndValues)
	{
		JObject answer = new JObject { { "status", "ok" } };
		for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
		{
			answer[(string)keysAndValues[i]] = JToken.FromObject(keysAndValues[i + 1]);
		}
		return answer;
	}

	// {"status":"fail"}, with the message under "error_msg" (or the given key) when there is one.
	static JObject Fail(string message = null, string key = "error_msg")
	{
		JObject answer = new JObject { { "status", "fail" } };
		if (message != null)
		{
			answer[key] = message;
		}
		return answer;
	}

	static string Param(Dictionary<string, string> form, string key)
	{
		string value;
		return form.TryGetValue(key, out value) ? value.Trim() : string.Empty;
	}

	static int IntParam(Dictionary<string, string> form, string key)
	{
		int value;
		int.TryParse(Param(form, key), out value);
		return value;
	}

	//===== login server

	JObject GetAssets()
	{
		JObject asset = new JObject { { "url", Url + AssetsZipPath }, { "version", ClientVersion } };
		return Ok("appver", NewestAppVersion, "assets", new JArray(asset));
	}

	JObject Login(Account account, bool withPassword)
	{
		RecoverEnergy(account);
		JObject answer = Ok("token", NewToken(account), "account", account.Name);
		if (withPassword)
		{
			answer["password"] = account.Password;
		}
		answer["first_login"] = IsFirstLoginToday(account) ? 1 : 0;
		answer["redirect_url"] = "127.0.0.1";
		answer["redirect_http"] = Port;
		return answer;
	}

	JObject AccountLogin(Dictionary<string, string> form)
	{
		Account account = m_Accounts.Find(a => a.Name == Param(form, "account"));
		if (account == null || account.Password != Param(form, "password"))
		{
			return Fail("account or password wrong");
		}
		return Login(account, false);
	}

	// The sign-in service's access token stands for the user: the same token finds the same account.
	JObject SocialLogin(Dictionary<string, string> form)
	{
		string fbId = Param(form, "access_token");
		if (fbId.Length == 0)
		{
			return Fail("no access token");
		}
		Account account = m_Accounts.Find(a => a.FbId == fbId);
		if (account == null)
		{
			account = NewAccount("fb");
			account.FbId = fbId;
		}
		return Login(account, true);
	}

	JObject BundleAccount(Account account, Dictionary<string, string> form)
	{
		string fbId = Param(form, "access_token");
		if (fbId.Length == 0)
		{
			return Fail("no access token");
		}
		foreach (Account other in m_Accounts)
		{
			if (other.FbId == fbId) other.FbId = null;
		}
		account.FbId = fbId;
		account.LoginType = "fb";
		return Ok();
	}

	//===== game server: the player

	JObject UserObject(Account account, bool withArea)
	{
		JObject user = new JObject
		{
			{ "user_id", account.UserId }, { "energy", account.Energy }, { "balance", account.Coins },
			{ "diamond", account.Diamonds }, { "cur_stage", account.CurStage },
		};
		if (withArea)
		{
			user["cur_area"] = account.CurArea;
		}
		user["full_energy_diamond_need"] = account.FullEnergyDiamondNeed;
		user["timeleft_to_add_energy"] = SecondsToNextEnergy(account);
		return user;
	}

	JObject GetUserInfo(Account account, Dictionary<string, string> form)
	{
		return Ok("user", UserObject(account, false));
	}

	JObject GetBigMapInfo(Account account, Dictionary<string, string> form)
	{
		JArray stages = new JArray();
		foreach (JObject stage in m_Stages)
		{
			int evaluation;
			if (account.Evaluations.TryGetValue(StageKey(stage), out evaluation))
			{
				stages.Add(new JObject { { "area", stage["area"] }, { "stage", stage["stage"] }, { "evalue", evaluation } });
			}
		}
		JArray friends = new JArray();
		foreach (JObject friend in FriendsOf(account))
		{
			friends.Add(new JObject
			{
				{ "area", friend["area"] }, { "stage", friend["stage"] },
				{ "nick_name", friend["nick_name"] }, { "fb_id", friend["fb_id"] },
			});
		}
		return Ok("user", UserObject(account, true), "stages", stages, "friends_stage", friends);
	}

	JObject MinusEnergy(Account account, Dictionary<string, string> form)
	{
		if (account.Energy <= 0)
		{
			return Fail("No Energy", "err_msg");
		}
		account.Energy--;
		return Ok("enery", account.Energy);
	}

	//===== game server: stages

	static string StageKey(JObject stage)
	{
		return (int)stage["area"] + "-" + (int)stage["stage"];
	}

	List<JObject> StagesOf(int area)
	{
		return m_Stages.FindAll(s => (int)s["area"] == area);
	}

	JObject FindStage(int area, int stage)
	{
		return m_Stages.Find(s => (int)s["area"] == area && (int)s["stage"] == stage);
	}

	JObject GetStages(Account account, Dictionary<string, string> form)
	{
		List<JObject> stages = StagesOf(IntParam(form, "area"));
		if (stages.Count == 0)
		{
			return Fail("no such area");
		}
		return Ok("stages", new JArray(stages));
	}

	// Records the stars (1-3) of a passed stage, pays its coins (or, the first time it gets 3 stars, its
	// first-pass diamonds and coins, as ResultPopUpScript counts them), keeps the collected items, takes
	// the used tools and opens the next stage (the first of the next area after an area's last).
	JObject SaveGameResult(Account account, Dictionary<string, string> form)
	{
		int area = IntParam(form, "area"), stageId = IntParam(form, "stage");
		int evaluation = Math.Max(0, Math.Min(3, IntParam(form, "evaluation")));
		JObject stage = FindStage(area, stageId);
		if (stage == null)
		{
			return Fail("no such stage");
		}
		string key = StageKey(stage);
		int best;
		account.Evaluations.TryGetValue(key, out best);
		bool first3Star = evaluation >= 3 && best < 3;
		account.Evaluations[key] = Math.Max(best, evaluation);
		if (first3Star)
		{
			account.Diamonds += (int)stage["firstpass_diamon"];
			account.Coins += (int)stage["firstpass_coin"];
		}
		else
		{
			account.Coins += (int)stage[evaluation >= 3 ? "excellent_coin" : evaluation == 2 ? "good_coin" : "normal_coin"];
		}
		foreach (string id in Param(form, "collections").Split(','))
		{
			if (id.Trim().Length > 0) account.Collections.Add(id.Trim());
		}
		foreach (string id in Param(form, "tools").Split(','))
		{
			int count;
			if (account.Tools.TryGetValue(id.Trim(), out count) && count > 0) account.Tools[id.Trim()] = count - 1;
		}
		if (evaluation >= 1 && area == account.CurArea && stageId == account.CurStage + 1)
		{
			account.CurStage++;
			if (account.CurStage >= StagesOf(area).Count && StagesOf(area + 1).Count > 0)
			{
				account.CurArea++;
				account.CurStage = 0;
			}
		}
		return Ok("is_first_3star", first3Star ? "Y" : "N");
	}

	//===== game server: collections and awards

	// The book of one area: for each stage its three collections, whether each is collected, and the
	// stage's award: "award" 0 = can be taken, 1 = not yet (items missing), 2 = taken
	// (the order of BookObjScript.PRESENT_STATE).
	JObject GetMonsterCollections(Account account, Dictionary<string, string> form)
	{
		int area = IntParam(form, "area");
		JArray stages = new JArray();
		foreach (JObject stage in StagesOf(area))
		{
			JObject entry = new JObject { { "area", stage["area"] }, { "stage", stage["stage"] } };
			for (int i = 1; i <= 3; i++)
			{
				string id = (string)stage["collection" + i];
				entry["collection" + i] = id;
				entry["is_collect" + i] = account.Collections.Contains(id) ? 1 : 0;
			}
			entry["award"] = account.ClaimedAwards.Contains(StageKey(stage)) ? 2 : AllCollected(account, stage) ? 0 : 1;
			stages.Add(entry);
		}
		return Ok("area", area, "stages", stages);
	}

	public const int CollectionAwardCoins = 200;

	bool AllCollected(Account account, JObject stage)
	{
		for (int i = 1; i <= 3; i++)
		{
			string id = (string)stage["collection" + i];
			if (!string.IsNullOrEmpty(id) && !account.Collections.Contains(id)) return false;
		}
		return true;
	}

	JObject GetCollectionAward(Account account, Dictionary<string, string> form)
	{
		JObject stage = FindStage(IntParam(form, "area"), IntParam(form, "stage"));
		if (stage == null)
		{
			return Fail("no such stage");
		}
		if (account.ClaimedAwards.Contains(StageKey(stage)))
		{
			return Fail("已領取");
		}
		if (!AllCollected(account, stage))
		{
			return Fail("收集未完成");
		}
		account.ClaimedAwards.Add(StageKey(stage));
		account.Coins += CollectionAwardCoins;
		return Ok("coin", account.Coins, "diamond", account.Diamonds);
	}

	// The login award of the day: taken once a server day; days in a row count up to 7, then start again.
	JObject GetContinueDays(Account account, Dictionary<string, string> form)
	{
		if (IsFirstLoginToday(account))
		{
			account.ContinueDays = account.LastAwardDay == Today - 1 ? account.ContinueDays % m_ContinueDays.Count + 1 : 1;
			account.LastAwardDay = Today;
			JObject award = m_ContinueDays.Find(d => (int)d["day_id"] == account.ContinueDays);
			if (award != null && (string)award["type"] == "C") account.Coins += (int)award["amount"];
			else if (award != null) account.Diamonds += (int)award["amount"];
		}
		return Ok("days", account.ContinueDays, "award", new JArray(m_ContinueDays));
	}

	//===== game server: friends

	// Friends belong to an account with Facebook bound: none for a guest.
	List<JObject> FriendsOf(Account account)
	{
		return account.FbId != null ? m_Friends : new List<JObject>();
	}

	// "action" is what the player can do for the friend now (FriendObjScript.FRIEND_STATE):
	// 0 ask for energy, 1 help (answer their ask), 2 send energy, 3 take the energy they sent, -1 nothing.
	JObject GetFriends(Account account, Dictionary<string, string> form)
	{
		JArray friends = new JArray();
		foreach (JObject friend in FriendsOf(account))
		{
			JObject entry = (JObject)friend.DeepClone();
			entry["action"] = account.FriendActions[(int)friend["id"]].ToString();
			friends.Add(entry);
		}
		return Ok("friends", friends);
	}

	JObject FriendAction(Account account, Dictionary<string, string> form, int action)
	{
		int friendId = IntParam(form, "to_id"), current;
		if (!account.FriendActions.TryGetValue(friendId, out current) || current != action)
		{
			return Fail(); // the client's friend list is out of date
		}
		if (action == 3)
		{
			account.Energy = Math.Min(MaxEnergy, account.Energy + 1);
		}
		account.FriendActions[friendId] = -1;
		return Ok("next_action", "-1", "coin", account.Coins, "diamond", account.Diamonds, "energy", account.Energy);
	}

	//===== game server: store

	JObject BuyCoin(Account account, Dictionary<string, string> form)
	{
		string name = Param(form, "p_name");
		JObject product = m_CoinProducts.Find(p => (string)p["name"] == name || (string)p["p_id"] == name);
		if (product == null)
		{
			return Fail("no such product");
		}
		if (account.Diamonds < (int)product["diamond_need"])
		{
			return Fail("鑽石不足");
		}
		int added = (int)product["coin_count"] + (int)product["bonus"];
		account.Diamonds -= (int)product["diamond_need"];
		account.Coins += added;
		return Ok("coin", account.Coins, "diamond", account.Diamonds, "coin added", added);
	}

	JObject BuyTool(Account account, Dictionary<string, string> form)
	{
		string id = Param(form, "t_id");
		JObject tool = m_Tools.Find(t => (string)t["tool_id"] == id);
		if (tool == null)
		{
			return Fail("no such tool");
		}
		if (account.Coins < (int)tool["fee"])
		{
			JObject fail = Fail("金幣不足");
			fail["coin left"] = account.Coins;
			return fail;
		}
		account.Coins -= (int)tool["fee"];
		int count;
		account.Tools.TryGetValue(id, out count);
		account.Tools[id] = count + 1;
		return Ok("tool", id, "coin left", account.Coins);
	}

	JObject BuyEnergy(Account account, Dictionary<string, string> form)
	{
		int need = account.FullEnergyDiamondNeed;
		if (account.Diamonds < need)
		{
			return Fail("鑽石不足");
		}
		account.Diamonds -= need;
		account.Energy = MaxEnergy;
		RecoverEnergy(account);
		return Ok("diamond left", account.Diamonds);
	}

	// A purchase is known by its transaction id, or by its receipt when the id is empty (Google Play).
	JObject BuyDiamond(Account account, Dictionary<string, string> form)
	{
		string sku = Param(form, "sku");
		JObject product = m_IapProducts.Find(p => (string)p["product_name"] == sku);
		if (product == null)
		{
			return Fail("no such product");
		}
		string transaction = Param(form, "transaction_id");
		if (transaction.Length == 0)
		{
			transaction = Param(form, "receipt_data");
		}
		if (transaction.Length > 0 && !account.UsedTransactions.Add(transaction))
		{
			return Fail("重複的購買要求");
		}
		account.Diamonds += (int)product["diamond"] + (int)product["bonus"];
		return Ok("diamond", account.Diamonds);
	}
}
