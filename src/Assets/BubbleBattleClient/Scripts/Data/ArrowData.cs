/*
 * Holds the name of a target object read from JSON, plus a GameObject slot that SetData leaves
 * null. SetData always starts from Clear, so a missing or non-string "YArrowFollowTarget" leaves
 * the name empty.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 引導箭頭
/// </summary>
public class ArrowData
{
	public string m_strYArrowFollowTarget;
	public GameObject m_YArrowFollowTarget;

    public ArrowData()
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
			
			if(dictionary.Contains("YArrowFollowTarget") && jsonData["YArrowFollowTarget"].IsString)
			{
				m_strYArrowFollowTarget = jsonData["YArrowFollowTarget"].ToString();
			}
		}
	}
	
	/// <summary>
	/// 清除
	/// </summary>
	public void Clear()
	{
		m_strYArrowFollowTarget = string.Empty;
		m_YArrowFollowTarget = null;
	}
}
