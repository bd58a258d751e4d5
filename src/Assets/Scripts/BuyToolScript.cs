/*
 * Shows one purchasable tool slot and tracks whether the player has selected it. SetUpData loads
 * the tool's prefab under the background, draws the price with up to four digit sprites and fills
 * in a localized description. BuyOnClick toggles the selection and checks PScript's bought count
 * and gold. Other code reads the outcome through BuyState. Awake must run before SetUpData or
 * BuyOnClick, because both use the cached background sprite.
 */
using UnityEngine;
using System;

public class BuyToolScript : MonoBehaviour
{
	public enum BUY_STATE
	{
		BUY_CANCEL,
		BUY_CONFIRM,
		BUY_MONEY_NOT_ENOUGH, 
		BUY_NUMBER_LIMIT
	}

	public GameObject BuyButton;
	public GameObject CancelButton;

	public GameObject ToolBg;
	public UILabel ToolDesp;
	public UISprite BuyNumber1;
	public UISprite BuyNumber2;
	public UISprite BuyNumber3;
	public UISprite BuyNumber4;
	public GameObject Lock;

	public PassConditionPopUp PScript;

	/// <summary>
	/// Starts as BUY_CANCEL in Awake. BUY_NUMBER_LIMIT and BUY_MONEY_NOT_ENOUGH only record the
	/// outcome of a click and leave the buttons and alpha as they were.
	/// </summary>
	private BUY_STATE m_eBuyState;
	public BUY_STATE BuyState
	{
		get
		{
			return m_eBuyState;
		}
	}
	private UISprite m_ToolBgSprite;
	
	private string m_strToolId;
	public string ToolId
	{
		get
		{
			return m_strToolId;
		}
	}

	private int m_iPrice;

	void Awake()
	{
		m_ToolBgSprite = ToolBg.GetComponent<UISprite>();
		if(m_ToolBgSprite != null)
		{
			m_ToolBgSprite.alpha = 0.7f;
		}
		m_eBuyState = BUY_STATE.BUY_CANCEL;
	}

	public void SetUpData(string toolId, int price)
	{
		m_strToolId = toolId;
		m_iPrice = price;
		CancelButton.SetActive(false);

		if(String.IsNullOrEmpty(toolId))
		{
			BuyButton.SetActive(false);
		}
		else
		{
			GameObject toolPrefab = null;
			// Loads the prefab from the shared asset bundle when it is available, and otherwise
			// from Resources under the same id.
			AssetBundle assetBundle = AssetBundleManager.getAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "IngameSharePrefabBundle.unity3d");
			if(assetBundle != null)
			{
				toolPrefab = assetBundle.Load(toolId, typeof(GameObject)) as GameObject;
			}
			else
			{
				toolPrefab = Resources.Load(toolId, typeof(GameObject)) as GameObject;
			}
			
			GameObject toolObj = NGUITools.AddChild(ToolBg, toolPrefab);
			if(toolObj != null)
			{
				EffectScript es = toolObj.GetComponent<EffectScript>();
				if(es != null)
				{
					es.SetUpData(toolId, false);
				}
			}

			BuyButton.SetActive(true);
			m_ToolBgSprite.spriteName = "article_icon_bg";
			Lock.SetActive(false);

			// Splits the price into thousands, hundreds, tens and ones. For example, 250 gives 0,
			// 2, 5, 0, so BuyNumber1 is hidden and "2", "5", "0" are shown. The ones digit is
			// always shown, so a price of 0 shows "0".
			int numberTemp = m_iPrice;
			int index1 = numberTemp / 1000;
			numberTemp = numberTemp % 1000;
			int index2 = numberTemp / 100;
			numberTemp = numberTemp % 100;
			int index3 = numberTemp / 10;
			int index4 = numberTemp % 10;

			// A digit is hidden only while every higher digit is also zero, which keeps zeros
			// inside the number, such as the 0 in 1050.
			if(index1 == 0)
			{
				BuyNumber1.enabled = false;
			}
			else
			{
				BuyNumber1.spriteName = "buy_number_" + index1;
			}

			if(index1 == 0 && index2 == 0)
			{
				BuyNumber2.enabled = false;
			}
			else
			{
				BuyNumber2.spriteName = "buy_number_" + index2;
			}

			if(index1 == 0 && index2 == 0 && index3 == 0)
			{
				BuyNumber3.enabled = false;
			}
			else
			{
				BuyNumber3.spriteName = "buy_number_" + index3;
			}

			BuyNumber4.spriteName = "buy_number_" + index4;

			// The description is set only when the tool id is in the tool data; otherwise the
			// label keeps its earlier text. Any language other than the three listed gets the
			// English text.
			if(DataManager.GetInstance().m_ToolData.ContainsKey(m_strToolId))
			{
				if("SimplifiedChinese".Equals(Localization.language))
				{
					ToolDesp.text = DataManager.GetInstance().m_ToolData[m_strToolId].m_strCNDesp;
				}
				else if("TraditionalChinese".Equals(Localization.language))
				{
					ToolDesp.text = DataManager.GetInstance().m_ToolData[m_strToolId].m_strTWDesp;
				}
				else if("Japanese".Equals(Localization.language))
				{
					ToolDesp.text = DataManager.GetInstance().m_ToolData[m_strToolId].m_strJPDesp;
				}
				else
				{
					ToolDesp.text = DataManager.GetInstance().m_ToolData[m_strToolId].m_strENDesp;
				}
			}
		}
	}

	public void BuyOnClick()
	{
		// A second click on a confirmed slot deselects it, restoring alpha 0.7 and the buy button.
		if(m_eBuyState.Equals(BUY_STATE.BUY_CONFIRM))
		{
			m_eBuyState = BUY_STATE.BUY_CANCEL;
			m_ToolBgSprite.alpha = 0.7f;
			BuyButton.SetActive(true);
			CancelButton.SetActive(false);
		}
		else
		{
			// The limit check runs before the gold check, so once two or more tools are bought the
			// state is BUY_NUMBER_LIMIT even if the player could afford this one. A price exactly
			// equal to the gold count counts as affordable.
			if(PScript.BuyToolCount >= 2)
			{
				m_eBuyState = BUY_STATE.BUY_NUMBER_LIMIT;
			}
			else if(m_iPrice <= PScript.GoldCount && !m_eBuyState.Equals(BUY_STATE.BUY_CONFIRM))
			{
				m_eBuyState = BUY_STATE.BUY_CONFIRM;
				m_ToolBgSprite.alpha = 1f;
				BuyButton.SetActive(false);
				CancelButton.SetActive(true);
			}
			else
			{
				m_eBuyState = BUY_STATE.BUY_MONEY_NOT_ENOUGH;
			}
		}
	}
}
