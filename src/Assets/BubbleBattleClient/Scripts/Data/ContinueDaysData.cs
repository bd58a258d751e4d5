/*
 * Holds one consecutive-login reward entry (day id, type, amount) read from a JSON object. SetData
 * resets it to 0, empty and 0 first, so a missing key or a value of the wrong JSON type keeps that
 * default.
 */
using System.Collections;

/// <summary>
/// 連續登入的獎勵
/// </summary>
public class ContinueDaysData
{
	public int m_iDayId;
	public string m_strType;
	public int m_iAmount;

    public ContinueDaysData()
	{
		
	}
    /// <summary>
    /// 設定資料
    /// </summary>
    /// <param name="jsonData"></param>
	public void SetData(LitJson.JsonData jsonData)
	{
		Clear();
		
		if(jsonData != null && jsonData.IsObject)
		{
			IDictionary dictionary = (IDictionary) jsonData;
			
			// A day_id sent as a string or as a fraction fails IsInt and stays 0.
			if(dictionary.Contains("day_id") && jsonData["day_id"].IsInt)
			{
				m_iDayId = (int)jsonData["day_id"];
			}
			
			if(dictionary.Contains("type") && jsonData["type"].IsString)
			{
				m_strType = jsonData["type"].ToString();
			}
			
			if(dictionary.Contains("amount") && jsonData["amount"].IsInt)
			{
				m_iAmount = (int)jsonData["amount"];
			}
		}
	}
	
	/// <summary>
	/// 清除
	/// </summary>
	public void Clear()
	{
		m_iDayId = 0;
		m_strType = string.Empty;
		m_iAmount = 0;
	}
}
