/*
 * Holds one stage's settings parsed from a LitJson object: timings, path and mission counts,
 * evaluation thresholds, energy cost, coin and diamond rewards, up to three tools and three
 * collections, and four localized descriptions. SetData resets everything with Clear first, then
 * copies each key only when it is present with the expected type. m_iEvaluate has no key, so it
 * stays 0 after SetData.
 */
using System.Collections;

/// <summary>
/// 關卡資料
/// </summary>
public class StageData
{
	public string m_strStageType;//關卡元素
	public int m_iArea;//關卡類別
	public int m_iStage;//關卡標號
	public int m_iGTime;//遊戲時間
	public int m_iPassTime;//初始通關時間
	public int m_iPathCount;//初始可走格子數
	public int m_iMissionCount;//初始任務數
	public int m_iTimeEGood;
	public int m_iMissionEGood;
	public int m_iPathEGood;
	public int m_iPathENormal;
	public int m_iPathEBad;
	public int m_iEnergyLoss;
	public int m_iFirstPassDiamond;
	public int m_iFirstPassCoin;
	public int m_iExcellentCoin;
	public int m_iGoodCoin;
	public int m_iNormalCoin;
	public int m_iEvaluate;
	public string[] m_Tools;
	public string[] m_Collections;
	public string m_strTwDesp;
	public string m_strCnDesp;
	public string m_strJpDesp;
	public string m_strEnDesp;
	
    public StageData()
	{
	
	}
	
    /// <summary>
    /// 設定資料
    /// </summary>
    /// <param name="jsonData"></param>
	public void SetData(LitJson.JsonData jsonData)
	{
		// Clear blanks the old tool and collection arrays in place. SetData assigns new three-slot
		// arrays below only for object input, so a null or non-object input keeps the old arrays
		// holding empty strings, or null if no arrays were ever set.
		Clear();
		
		if(jsonData != null && jsonData.IsObject)
		{
			IDictionary dictionary = (IDictionary) jsonData;

			if(dictionary.Contains("stage_type") && jsonData["stage_type"].IsString)
			{
				m_strStageType = jsonData["stage_type"].ToString();
			}
			// Trim runs even when the key was absent. This works because Clear set the field to an
			// empty string rather than null.
			m_strStageType = m_strStageType.Trim();

			if(dictionary.Contains("area") && jsonData["area"].IsInt)
			{
				m_iArea = (int)jsonData["area"];
			}
			
			if(dictionary.Contains("stage") && jsonData["stage"].IsInt)
			{
				m_iStage = (int)jsonData["stage"];
			}
			
			if(dictionary.Contains("game_time") && jsonData["game_time"].IsInt)
			{
				m_iGTime = (int)jsonData["game_time"];
			}
			
			if(dictionary.Contains("pass_time") && jsonData["pass_time"].IsInt)
			{
				m_iPassTime = (int)jsonData["pass_time"];
			}

            if (dictionary.Contains("path_count") && jsonData["path_count"].IsInt)
			{
				m_iPathCount = (int)jsonData["path_count"];
			}
			
			if(dictionary.Contains("mission_count") && jsonData["mission_count"].IsInt)
			{
				m_iMissionCount = (int)jsonData["mission_count"];
			}
			
			if(dictionary.Contains("time_evaluate_good") && jsonData["time_evaluate_good"].IsInt)
			{
				m_iTimeEGood = (int)jsonData["time_evaluate_good"];
			}
			
			if(dictionary.Contains("mission_evaluate_good") && jsonData["mission_evaluate_good"].IsInt)
			{
				m_iMissionEGood = (int)jsonData["mission_evaluate_good"];
			}
			
			if(dictionary.Contains("path_evaluate_good") && jsonData["path_evaluate_good"].IsInt)
			{
				m_iPathEGood = (int)jsonData["path_evaluate_good"];
			}
			
			if(dictionary.Contains("path_evaluate_normal") && jsonData["path_evaluate_normal"].IsInt)
			{
				m_iPathENormal = (int)jsonData["path_evaluate_normal"];
			}
			
			if(dictionary.Contains("path_evaluate_bad") && jsonData["path_evaluate_bad"].IsInt)
			{
				m_iPathEBad = (int)jsonData["path_evaluate_bad"];
			}
			
			if(dictionary.Contains("energy_loss") && jsonData["energy_loss"].IsInt)
			{
				m_iEnergyLoss = (int)jsonData["energy_loss"];
			}
			
			// The key is spelled firstpass_diamon, and the JSON must use that exact spelling for
			// this reward to load.
			if(dictionary.Contains("firstpass_diamon") && jsonData["firstpass_diamon"].IsInt)
			{
				m_iFirstPassDiamond = (int)jsonData["firstpass_diamon"];
			}

			if(dictionary.Contains("firstpass_coin") && jsonData["firstpass_coin"].IsInt)
			{
				m_iFirstPassCoin = (int)jsonData["firstpass_coin"];
			}
			
			if(dictionary.Contains("excellent_coin") && jsonData["excellent_coin"].IsInt)
			{
				m_iExcellentCoin = (int)jsonData["excellent_coin"];
			}
			
			if(dictionary.Contains("good_coin") && jsonData["good_coin"].IsInt)
			{
				m_iGoodCoin = (int)jsonData["good_coin"];
			}
			
			if(dictionary.Contains("normal_coin") && jsonData["normal_coin"].IsInt)
			{
				m_iNormalCoin = (int)jsonData["normal_coin"];
			}

			// Always three slots, filled from tool1 to tool3, and a missing or non-string key
			// leaves its slot empty. Arrays obtained before this call were already blanked by
			// Clear and are not the ones filled here.
			m_Tools = new string[3] { string.Empty, string.Empty, string.Empty };
			if(dictionary.Contains("tool1") && jsonData["tool1"].IsString)
			{
				m_Tools[0] = jsonData["tool1"].ToString();
			}
			// Each slot starts as an empty string, so Trim is safe whether or not the key was
			// found. A value with surrounding spaces is stored without them.
			m_Tools[0] = m_Tools[0].Trim();

			if(dictionary.Contains("tool2") && jsonData["tool2"].IsString)
			{
				m_Tools[1] = jsonData["tool2"].ToString();
			}
			m_Tools[1] = m_Tools[1].Trim();

			if (dictionary.Contains("tool3") && jsonData["tool3"].IsString)
			{
				m_Tools[2] = jsonData["tool3"].ToString();
			}
			m_Tools[2] = m_Tools[2].Trim();

			// Uses the same three-slot pattern as the tools, read from collection1 to collection3.
			m_Collections = new string[3] { string.Empty, string.Empty, string.Empty };
			if(dictionary.Contains("collection1") && jsonData["collection1"].IsString)
			{
				m_Collections[0] = jsonData["collection1"].ToString();
			}
			m_Collections[0] = m_Collections[0].Trim();

			if(dictionary.Contains("collection2") && jsonData["collection2"].IsString)
			{
				m_Collections[1] = jsonData["collection2"].ToString();
			}
			m_Collections[1] = m_Collections[1].Trim();

			if(dictionary.Contains("collection3") && jsonData["collection3"].IsString)
			{
				m_Collections[2] = jsonData["collection3"].ToString();
			}
			m_Collections[2] = m_Collections[2].Trim();

			// Descriptions are stored as sent, without trimming, unlike the stage type, tools and
			// collections.
			if(dictionary.Contains("tw_description") && jsonData["tw_description"].IsString)
			{
				m_strTwDesp = jsonData["tw_description"].ToString();
			}

			if(dictionary.Contains("cn_description") && jsonData["cn_description"].IsString)
			{
				m_strCnDesp = jsonData["cn_description"].ToString();
			}

			if(dictionary.Contains("jp_description") && jsonData["jp_description"].IsString)
			{
				m_strJpDesp = jsonData["jp_description"].ToString();
			}

			if(dictionary.Contains("en_description") && jsonData["en_description"].IsString)
			{
				m_strEnDesp = jsonData["en_description"].ToString();
			}
		}
	}
	
	/// <summary>
	/// 清除
	/// </summary>
	public void Clear()
	{
		m_strStageType = string.Empty;
		m_iArea = 0;
		m_iStage = 0;
		m_iGTime = 0;
		m_iPassTime = 0;
		m_iPathCount = 0;
		m_iMissionCount = 0;
		m_iTimeEGood = 0;
		m_iMissionEGood = 0;
		m_iPathEGood = 0;
		m_iPathENormal = 0;
		m_iPathEBad = 0;
		m_iEnergyLoss = 0;
		m_iFirstPassDiamond = 0;
		m_iFirstPassCoin = 0;
		m_iExcellentCoin = 0;
		m_iGoodCoin = 0;
		m_iNormalCoin = 0;
		m_iEvaluate = 0;

		// Before the first SetData both arrays are null, so the guard skips them. After that,
		// their existing three entries are blanked rather than replaced.
		if(m_Tools != null)
		{
			for(int i=0; i<m_Tools.Length; i++)
			{
				m_Tools[i] = string.Empty;
			}
		}

		if(m_Collections != null)
		{
			for(int i=0; i<m_Collections.Length; i++)
			{
				m_Collections[i] = string.Empty;
			}
		}

		m_strTwDesp = string.Empty;
		m_strCnDesp = string.Empty;
		m_strJpDesp = string.Empty;
		m_strEnDesp = string.Empty;
	}
}
