/*
 * Holds a guide stage's name and two flags, parsed from a LitJson object.
 */
using System.Collections;

/// <summary>
/// 引導關卡開始狀態
/// </summary>
public class TipStageData
{
	public string m_strStageName;
	public bool m_bInGame;
	public bool m_bPassPopUp;
	
    public TipStageData()
	{
	
	}
	
    /// <summary>
    /// 設定資料
    /// </summary>
    /// <param name="jsonData"></param>
	public void SetUpData(LitJson.JsonData jsonData)
	{
		// Clear runs only inside this check, so a null or non-object input keeps the previous name
		// and flags.
		if(jsonData != null && jsonData.IsObject)
		{
			Clear();
			
			IDictionary dictionary = (IDictionary)jsonData;
			
			if(dictionary.Contains("StageName") && jsonData["StageName"].IsString)                      
			{
				m_strStageName = jsonData["StageName"].ToString();
			}
			
			// PassPopUp and InGame must be JSON booleans. A string such as "true" leaves the flag
			// false.
			if(dictionary.Contains("PassPopUp") && jsonData["PassPopUp"].IsBoolean)
			{
				m_bPassPopUp = (bool)jsonData["PassPopUp"];
			}

			if(dictionary.Contains("InGame") && jsonData["InGame"].IsBoolean)
			{
				m_bInGame = (bool)jsonData["InGame"];
			}
		}
	}

	/// <summary>
	/// 清除
	/// </summary>
	public void Clear()
	{
		m_strStageName = string.Empty;
		m_bInGame = false;
		m_bPassPopUp = false;
	}
}
