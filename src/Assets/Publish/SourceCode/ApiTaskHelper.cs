/*
 * Builds the server URL for each request and starts it on its own HttpRequestHelper. Every running
 * helper is kept in a static dictionary keyed by its hash code. doGetAssets adds a helper before
 * it posts, the helper's worker thread removes itself through RemoveThread when it finishes, and
 * AbortAllThread stops whatever is still in the dictionary. Every access to the dictionary locks
 * it, because removals come from worker threads while other calls come from the caller's thread.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading;
using LitJson;

public class ApiTaskHelper {

	/// <summary>
	/// The environment variable overrides the default host. Endpoint names are appended with no
	/// separator, so the host value must end with a slash.
	/// </summary>
	static public readonly string THE_LOGIN_HOST = System.Environment.GetEnvironmentVariable("GAME_LOGIN_HOST") ?? "http://login.game.example/";
	
	static public readonly string ASSETS_NAME = "get_assets.php";
	static public readonly string GUEST_LOGIN_NAME = "guest_login.php";
	static public readonly string FB_LOGIN_NAME = "social_login.php";
	static public readonly string ACCOUNT_LOGIN_NAME = "account_login.php";
	static public readonly string FB_BIND_NAME = "bundle_account.php";
	static public readonly string SAVE_GAMERESULT_NAME = "save_game_result.php";
	static public readonly string BIGMAP_INFO_NAME = "get_bigmap_info.php";
	static public readonly string GET_STAGES_NAME = "get_stages.php";
	static public readonly string GET_STAGE_NAME = "get_stage.php";
	static public readonly string USERINFO_NAME = "get_user_info.php";
	static public readonly string MINUS_ENERGY_NAME = "minus_energy.php";
	static public readonly string GET_TOOLS_NAME = "get_tools.php";
	static public readonly string SET_OBJ_NAME = "set_obj.php";
	static public readonly string GET_USER_COLLECTIONS_NAME = "get_monster_collections.php";
	static public readonly string GET_COLLECTIONS_NAME = "get_collections.php";
	static public readonly string GET_AWARD_NAME = "get_collection_award.php";
	static public readonly string GET_CONTINUE_LOGIN_NAME = "get_continue_days.php";
	static public readonly string CHECK_FIRST_LOGIN_NAME = "first_login.php";

	static public readonly string GET_FRIENDS_NAME = "get_friends.php";
	static public readonly string ASK_HELP_NAME = "ask_help.php";
	static public readonly string HELP_ASK_NAME = "help_ask.php";
	static public readonly string SEND_ENERGY_NAME = "send_energy.php";
	static public readonly string GAIN_ENERGY_NAME = "gain_energy.php";
	
	static public readonly string GOLD_STORE_INFO_NAME = "get_coin_product.php";
	static public readonly string GET_IAP_PRODUCT_NAME = "get_iap_product.php";
	static public readonly string BUY_GOLD_NAME = "buy_coin.php";
	static public readonly string BUY_TOOL_NAME = "buy_tool.php";
	static public readonly string BUY_ENERGY_NAME = "buy_energy.php";
	static public readonly string BUY_DIAMOND_NAME = "buy_diamond.php";

	/// <summary>
	/// Helpers whose request is still running. An entry is added before its request starts and is
	/// removed by that helper's own worker thread when it finishes.
	/// </summary>
	static Dictionary<int, HttpRequestHelper> m_ThreadDict = new Dictionary<int, HttpRequestHelper>();
	
	/// <summary>
	/// TIMEOUT is reported only for connect failures and timeouts. Every other failure stays ERROR.
	/// </summary>
	public enum APISTATE
	{
		API_STATE_SUCCESS,
		API_STATE_TIMEOUT,
		API_STATE_ERROR,
	}
	
	/// <summary>
	/// strResult is the raw response text, or null when a GET or POST fails. For downloads it is a
	/// JSON object holding url and filePath.
	/// </summary>
	public delegate void CallbackDelegate(APISTATE eApiStatus, string strResult);

	public static void doGetAssets(CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string appid, string platform, string version)
	{
		HttpRequestHelper thread = new HttpRequestHelper();
		// The helper is added before PostData starts the thread, so RemoveThread finds the entry
		// even if the request finishes at once.
		lock(m_ThreadDict)
		{
			m_ThreadDict.Add(thread.GetHashCode(), thread);
		}

		string strUrl = "{0}{1}";
		strUrl = string.Format(strUrl, THE_LOGIN_HOST, ASSETS_NAME);

		// Values are inserted as given, without URL encoding.
		string strPostParams = "app_id={0}&os={1}&version={2}";
		strPostParams = string.Format(strPostParams, appid, platform, version);

		if (DataManager.IsDebugMode)
		{
			Debug.Log("doGetAssets " + strUrl + "?" + strPostParams);
		}
		thread.PostData(strUrl, strPostParams, calFunc, dataCalFunc);
	}

	/// <summary>
	/// Called from worker threads when a request ends. A key that is not present is ignored, so a
	/// repeated removal does nothing.
	/// </summary>
	public static void RemoveThread(int hashCode)
	{
		lock(m_ThreadDict)
		{
			if (m_ThreadDict.ContainsKey(hashCode))
			{
				m_ThreadDict.Remove(hashCode);
			}
		}
	}

	/// <summary>
	/// Aborts each listed worker but does not clear the dictionary; removal is left to
	/// RemoveThread.
	/// </summary>
	public static void AbortAllThread()
	{
		lock(m_ThreadDict)
		{
			foreach(KeyValuePair<int, HttpRequestHelper> Thread in m_ThreadDict)
			{
				Thread.Value.AbortSelfThread();
			}
		}
	}
}
