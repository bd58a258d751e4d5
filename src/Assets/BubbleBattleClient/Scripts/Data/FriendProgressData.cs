/*
 * Holds a friend's area, stage, nickname and FB id, parsed from a LitJson object. SetData calls
 * Clear before anything else, so a null, non-object or partial input leaves zeros and empty
 * strings in place of any earlier values. Each key is copied only when its JSON type matches.
 */
using System.Collections;

/// <summary>
/// 好友進度的重點
/// </summary>
public class FriendProgressData
{
	public int m_iArea;
	public int m_iStage;
	public string m_strNickName;
	public string m_strFBId;
	
    public FriendProgressData()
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
			
			if(dictionary.Contains("area") && jsonData["area"].IsInt)
			{
				m_iArea = (int)jsonData["area"];
			}
			
			if(dictionary.Contains("stage") && jsonData["stage"].IsInt)
			{
				m_iStage = (int)jsonData["stage"];
			}
			
			if(dictionary.Contains("nick_name") && jsonData["nick_name"].IsString)
			{
				m_strNickName = jsonData["nick_name"].ToString();
			}

			if(dictionary.Contains("fb_id") && jsonData["fb_id"].IsString)
			{
				m_strFBId = jsonData["fb_id"].ToString();
			}
		}
	}
	
	/// <summary>
	/// 清除
	/// </summary>
	public void Clear()
	{
		m_iArea = 0;
		m_iStage = 0;
		m_strNickName = string.Empty;
		m_strFBId = string.Empty;
	}
}
