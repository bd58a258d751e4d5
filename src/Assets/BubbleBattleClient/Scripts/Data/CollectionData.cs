/*
 * Holds one collectible's id, image name, name and description, read from a JSON object. SetData
 * clears all four fields to empty first, then copies only the keys that are present with string
 * values, so a null or non-object input leaves every field empty.
 */
using System.Collections;

/// <summary>
/// 收集品
/// </summary>
public class CollectionData
{
	public string m_strId;
	public string m_strImageName;
	public string m_strName;
	public string m_strDesp;

    public CollectionData()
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
			
			// A key holding a number or null is skipped, not converted, so its field stays empty.
			if(dictionary.Contains("id") && jsonData["id"].IsString)
			{
				m_strId = jsonData["id"].ToString();
			}
			
			if(dictionary.Contains("image_name") && jsonData["image_name"].IsString)
			{
				m_strImageName = jsonData["image_name"].ToString();
			}
			
			if(dictionary.Contains("name") && jsonData["name"].IsString)
			{
				m_strName = jsonData["name"].ToString();
			}
			
			if(dictionary.Contains("desp") && jsonData["desp"].IsString)
			{
				m_strDesp = jsonData["desp"].ToString();
			}
		}
	}
	
	/// <summary>
	/// 清除
	/// </summary>
	public void Clear()
	{
		m_strId = string.Empty;
		m_strImageName = string.Empty;
		m_strName = string.Empty;
		m_strDesp = string.Empty;
	}
}
