// Stand-in for the game's servers: one player's account as the server keeps it, in memory and in a file in
// the save folder (Application.persistentDataPath), read when the server starts and written after each answer,
// so that the next start finds the same accounts. Tests may read and change these fields
// (GameServer.FindAccount) to set up a case.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

public partial class GameServer
{
	public const int MaxEnergy = 5;
	public const int StartCoins = 1000;
	public const int StartDiamonds = 20;
	// Diamonds asked for each missing energy point when energy is bought back to full.
	public const int DiamondsPerEnergy = 2;

	public class Account
	{
		public int UserId;
		public string Name;              // "account"
		public string Password;
		public string LoginType;         // "guest", "fb"
		public string FbId;              // the sign-in service's id (the access token the client sends)
		public readonly List<string> Tokens = new List<string>();

		public int Energy = MaxEnergy;
		public DateTime EnergyClock;     // when the point now coming back started (energy below max)
		public int Coins = StartCoins;
		public int Diamonds = StartDiamonds;
		public int CurArea = 1;          // the stage open to play is CurStage + 1 of CurArea
		public int CurStage = 0;
		public readonly Dictionary<string, int> Evaluations = new Dictionary<string, int>();   // "area-stage" -> stars
		public readonly Dictionary<string, int> Tools = new Dictionary<string, int>();         // tool id -> count
		public readonly HashSet<string> Collections = new HashSet<string>();                   // collection ids
		public readonly HashSet<string> ClaimedAwards = new HashSet<string>();                 // "area-stage"
		public readonly Dictionary<int, int> FriendActions = new Dictionary<int, int>();       // friend id -> action
		public int ContinueDays;         // days in a row the login award was taken (1-7)
		public int LastAwardDay = int.MinValue;   // server day the login award was last taken
		public readonly HashSet<string> UsedTransactions = new HashSet<string>();

		public int FullEnergyDiamondNeed { get { return (MaxEnergy - Energy) * DiamondsPerEnergy; } }
	}

	readonly List<Account> m_Accounts = new List<Account>();
	readonly Dictionary<string, Account> m_ByToken = new Dictionary<string, Account>();
	int m_DayOffset;
	string m_strAccountsPath;

	// The accounts and the server's calendar that the file in the save folder holds, each account found again
	// by its tokens.
	void LoadAccounts()
	{
		m_strAccountsPath = Path.Combine(UnityEngine.Application.persistentDataPath, "GameServerAccounts.json");
		if (File.Exists(m_strAccountsPath))
		{
			JObject saved = JObject.Parse(File.ReadAllText(m_strAccountsPath));
			m_DayOffset = (int)saved["day_offset"];
			m_Accounts.AddRange(saved["accounts"].ToObject<List<Account>>());
		}
		foreach (Account account in m_Accounts)
		{
			foreach (string token in account.Tokens)
			{
				m_ByToken[token] = account;
			}
		}
	}

	// Called under m_Lock.
	void SaveAccounts()
	{
		Directory.CreateDirectory(Path.GetDirectoryName(m_strAccountsPath));
		JObject saved = new JObject { { "day_offset", m_DayOffset }, { "accounts", JArray.FromObject(m_Accounts) } };
		File.WriteAllText(m_strAccountsPath, saved.ToString());
	}

	// The account with this token or account name, or null.
	public Account FindAccount(string tokenOrName)
	{
		lock (m_Lock)
		{
			Account account;
			if (tokenOrName != null && m_ByToken.TryGetValue(tokenOrName, out account))
			{
				return account;
			}
			return m_Accounts.Find(a => a.Name == tokenOrName);
		}
	}

	// Moves the server's calendar on by one day: every account's next login is the first of a new day.
	public void StartNewDay()
	{
		lock (m_Lock)
		{
			m_DayOffset++;
		}
	}

	int Today { get { return (int)(DateTime.Today - DateTime.MinValue).TotalDays + m_DayOffset; } }

	bool IsFirstLoginToday(Account account)
	{
		return account.LastAwardDay != Today;
	}

	Account NewAccount(string loginType)
	{
		Account account = new Account();
		account.UserId = 1001 + m_Accounts.Count;
		account.Name = (loginType == "fb" ? "fb" : "guest") + account.UserId;
		account.Password = Guid.NewGuid().ToString("N").Substring(0, 10);
		account.LoginType = loginType;
		foreach (var friend in m_Friends)
		{
			account.FriendActions[(int)friend["id"]] = int.Parse((string)friend["action"]);
		}
		m_Accounts.Add(account);
		return account;
	}

	string NewToken(Account account)
	{
		string token = Guid.NewGuid().ToString("N");
		account.Tokens.Add(token);
		m_ByToken[token] = account;
		return token;
	}

	// Energy comes back one point each EnergyRecoverSeconds up to the max.
	void RecoverEnergy(Account account)
	{
		DateTime now = DateTime.UtcNow;
		if (account.Energy >= MaxEnergy)
		{
			account.EnergyClock = now;
			return;
		}
		TimeSpan period = TimeSpan.FromSeconds(Math.Max(1, EnergyRecoverSeconds));
		while (account.Energy < MaxEnergy && now - account.EnergyClock >= period)
		{
			account.Energy++;
			account.EnergyClock += period;
		}
		if (account.Energy >= MaxEnergy)
		{
			account.EnergyClock = now;
		}
	}

	int SecondsToNextEnergy(Account account)
	{
		if (account.Energy >= MaxEnergy)
		{
			return 0;
		}
		double left = EnergyRecoverSeconds - (DateTime.UtcNow - account.EnergyClock).TotalSeconds;
		return Math.Max(0, (int)Math.Ceiling(left));
	}
}
