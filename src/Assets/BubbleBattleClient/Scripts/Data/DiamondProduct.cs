/*
 * Holds one diamond shop entry parsed from a LitJson object. SetData first resets every field with
 * Clear. It then copies each key only when the key is present with the expected JSON type, so
 * missing or mistyped keys leave the empty or zero defaults. Which price key is read depends on
 * the current Localization language.
 */
using System.Collections;

/// <summary>
/// 鑽石產品
/// </summary>
public class DiamondProduct
{
	public string m_strProductName;//產品名稱
	public string m_strImageName;//圖片名稱
	public int m_iDiamond;//鑽石數量
	public float m_fPrice;//價格
	public int m_iBonus;//購買加值
	
    public DiamondProduct()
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
			
			if(dictionary.Contains("product_name") && jsonData["product_name"].IsString)
			{
				m_strProductName = jsonData["product_name"].ToString();
				m_strProductName = m_strProductName.Trim();
			}
			
			if(dictionary.Contains("image_name") && jsonData["image_name"].IsString)
			{
				m_strImageName = jsonData["image_name"].ToString();
				m_strImageName = m_strImageName.Trim();
			}

			if(dictionary.Contains("diamond") && jsonData["diamond"].IsInt)
			{
				m_iDiamond = (int)jsonData["diamond"];
			}

			// TraditionalChinese reads price, SimplifiedChinese reads cny_price, Japanese reads
			// jpy_price, and any other language reads usd_price. The first three must be JSON
			// ints, which are converted to float. Only usd_price must be a double, and LitJson
			// parses a whole number such as 3 as an int, which leaves the price at 0.
			if(Localization.language.Equals("TraditionalChinese"))
			{
				if(dictionary.Contains("price") && jsonData["price"].IsInt)
				{
					int price = (int)jsonData["price"];
					m_fPrice = price;
				}
			}
			else if(Localization.language.Equals("SimplifiedChinese"))
			{
				if(dictionary.Contains("cny_price") && jsonData["cny_price"].IsInt)
				{
					int price = (int)jsonData["cny_price"];
					m_fPrice = price;
				}
			}
			else if(Localization.language.Equals("Japanese"))
			{
				if(dictionary.Contains("jpy_price") && jsonData["jpy_price"].IsInt)
				{
					int price = (int)jsonData["jpy_price"];
					m_fPrice = price;
				}
			}
			else
			{
				if(dictionary.Contains("usd_price") && jsonData["usd_price"].IsDouble)
				{
					double price = (double)jsonData["usd_price"];
					m_fPrice = (float)price;
				}
			}


			
			if(dictionary.Contains("bonus") && jsonData["bonus"].IsInt)
			{
				m_iBonus = (int)jsonData["bonus"];
			}
		}
	}
	
	/// <summary>
	/// 清除
	/// </summary>
	public void Clear()
	{
		m_strProductName = string.Empty;
		m_strImageName = string.Empty;
		m_iDiamond = 0;
		m_fPrice = 0f;
		m_iBonus = 0;
	}
}
