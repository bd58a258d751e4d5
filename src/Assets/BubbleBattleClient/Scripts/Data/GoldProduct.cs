/*
 * Holds one diamond-to-gold shop entry parsed from a LitJson object. SetData resets all fields
 * with Clear, then copies each key only when it is present with the expected type. The name and
 * image name are trimmed, but p_id is kept exactly as sent.
 */
using System.Collections;
/// <summary>
/// 鑽石轉金幣產品
/// </summary>
public class GoldProduct
{
	public string m_strId;//產品Id
	public string m_strName;//產品名稱
	public string m_strImageName;//圖片名稱
	public int m_iCoinCount;//金幣數量
	public int m_iDiamondNeed;//需要鑽石數量
	public int m_iBouns;//購買加值
	
    public GoldProduct()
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
			
			if(dictionary.Contains("p_id") && jsonData["p_id"].IsString)
			{
				m_strId = jsonData["p_id"].ToString();
			}
			
			if(dictionary.Contains("name") && jsonData["name"].IsString)
			{
				m_strName = jsonData["name"].ToString();
				m_strName = m_strName.Trim();
			}
			
			if(dictionary.Contains("image_name") && jsonData["image_name"].IsString)
			{
				m_strImageName = jsonData["image_name"].ToString();
				m_strImageName = m_strImageName.Trim();
			}

			// coin_count and diamond_need must be JSON ints. A string value, or a number LitJson
			// does not read as an int, leaves the field at 0.
			if(dictionary.Contains("coin_count") && jsonData["coin_count"].IsInt)
			{
				m_iCoinCount = (int)jsonData["coin_count"];
			}

			if(dictionary.Contains("diamond_need") && jsonData["diamond_need"].IsInt)
			{
				m_iDiamondNeed = (int)jsonData["diamond_need"];
			}

			if(dictionary.Contains("bonus") && jsonData["bonus"].IsInt)
			{
				// The JSON key is bonus, but the field is spelled m_iBouns, and any code reading
				// it must use that spelling.
				m_iBouns = (int)jsonData["bonus"];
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
		m_iCoinCount = 0;
		m_iDiamondNeed = 0;
		m_iBouns = 0;
	}
}
