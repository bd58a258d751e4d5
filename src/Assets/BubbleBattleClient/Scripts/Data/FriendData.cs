/*
 * Holds one friend entry read from a LitJson object. SetData clears first, then fills each field
 * only when its key exists with the expected type.
 */
using System.Collections;

/// <summary>
/// 好友資料
/// </summary>
public class FriendData
{
	public int m_iId;
	public string m_strFbId;
	public int m_iAction;
	public int m_iArea;
	public int m_iStage;
	public string m_strNickName;
	
    public FriendData()
	{
		
	}
    /// <summary>
    /// 設定資料
    /// </summary>
    /// <param name="jsonData"></param>
	public void SetData(LitJson.JsonData jsonData)
	{
		Clear();
		
		// A null or non-object input leaves the cleared defaults in place, including action -1.
		if(jsonData != null && jsonData.IsObject)
		{
			IDictionary dictionary = (IDictionary) jsonData;
			
			if(dictionary.Contains("id") && jsonData["id"].IsInt)
			{
				m_iId = (int)jsonData["id"];
			}
			
			if(dictionary.Contains("action") && jsonData["action"].IsString)
			{
				// action arrives as a string. When the text is not a number, TryParse writes 0
				// into m_iAction, replacing the -1 set by Clear.
				int.TryParse(jsonData["action"].ToString(), out m_iAction);
			}
			
			if(dictionary.Contains("fb_id") && jsonData["fb_id"].IsString)
			{
				m_strFbId = jsonData["fb_id"].ToString();
			}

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
		}
	}
	
	/// <summary>
	/// 清除
	/// </summary>
	public void Clear()
	{
		m_iId = 0;
		m_strFbId = string.Empty;
		m_iAction = -1;//-1是沒有動作
		m_iArea = 0;
		m_iStage = 0;
		m_strNickName = string.Empty;
	}
}
