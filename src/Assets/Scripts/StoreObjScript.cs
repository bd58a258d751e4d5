/*
 * Fills one store cell's icon and labels from a product's data, and on click reports the index it
 * was given to the PopUpStoreScript above it. OnClick sends m_iIdx, which is 0 until SetUpData has
 * run.
 */
using UnityEngine;

/// <summary>
/// 商店中的一格商品 (prefab "StoreObj")
/// </summary>
public class StoreObjScript : MonoBehaviour
{
	public UISprite IconSprite;
	public UISprite PriceIconSprite;
	public UILabel CountLabel;
	public UILabel BonusLabel;
	public UILabel PriceLabel;

	private int m_iIdx;

	/// <summary>
	/// 設定商品資料
	/// </summary>
	/// <param name="type">金幣或鑽石商店</param>
	/// <param name="size">圖示大小 S, M, L</param>
	/// <param name="idx">商品索引</param>
	/// <param name="count">數量</param>
	/// <param name="bonus">購買加值</param>
	/// <param name="price">金幣商店為鑽石數量，鑽石商店為價格</param>
	public void SetUpData(PopUpStoreScript.POPUPTYPE type, string size, int idx, int count, int bonus, float price)
	{
		m_iIdx = idx;

		// Any size other than "M" or "L", including null, gives the small suffix "01"; a coin item
		// of size "L" uses "list_icon_gold03".
		string num = "01";
		if ("M".Equals(size))
		{
			num = "02";
		}
		else if ("L".Equals(size))
		{
			num = "03";
		}

		bool isCoin = PopUpStoreScript.POPUPTYPE.TYPE_STORE_COIN.Equals(type);
		if (IconSprite != null)
		{
			IconSprite.spriteName = (isCoin ? "list_icon_gold" : "list_icon_diamond") + num;
		}

		if (PriceIconSprite != null)
		{
			PriceIconSprite.enabled = isCoin;
		}

		if (CountLabel != null)
		{
			CountLabel.text = count.ToString();
		}

		if (BonusLabel != null)
		{
			BonusLabel.text = (bonus > 0) ? "+" + bonus : string.Empty;
			BonusLabel.enabled = (bonus > 0);
		}

		if (PriceLabel != null)
		{
			// Coin-store prices are diamond counts and are truncated to whole numbers;
			// diamond-store prices keep up to two decimals, so 2.5 shows "2.5" and 3.0 shows "3".
			PriceLabel.text = isCoin ? ((int)price).ToString() : price.ToString("0.##");
		}
	}

	public void OnClick()
	{
		PopUpStoreScript script = GetComponentInParent<PopUpStoreScript>();

		if (script != null)
		{
			script.CellOnClick(m_iIdx);
		}
	}
}
