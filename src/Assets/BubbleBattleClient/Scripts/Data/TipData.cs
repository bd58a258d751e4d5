/*
 * Holds one tutorial tip step read from a LitJson object: localized message text, message box Y
 * position, arrows, an optional pointing hand with its position, next state, animation point pairs
 * and stop point, plus flow flags and a delay. SetData first resets the fields Clear covers, then
 * fills a field only when its key exists and has the expected JSON type. Any field left unset
 * keeps the default Clear gave it. The message key depends on Localization.language, and each
 * arrow entry is parsed by ArrowData.SetData.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 步驟
/// </summary>
public class TipData
{
	public string m_strMsgDesp;
	public float m_iMsgBoxY;
	public bool m_bTipHandShow;
	public Vector3 m_TipHandPos;
	public int m_iTipHandNextState;
	public bool m_bCanOperate;
	public Vector3 m_TipHandStopPos;
	public string m_strNext;
	public bool m_bDestroy;
	public string m_strRecoverFunction;
	public float m_fTimeDelayNextState;
	
	//Pause
	public bool m_bPause;
	public bool m_bBlockDisable;
	
	/// <summary>
	/// Static, so a single value is shared by all TipData instances rather than kept per step.
	/// </summary>
	public static bool TipStateCanOperate = false;

	public List<ArrowData> m_Arrows = null;
	
	//TipHand Anim.
	public List<Vector3> m_Anim1 = null;
	
	public List<Vector3> m_Anim2 = null;
	
    public TipData()
	{
	
	}
	

	
    /// <summary>
    /// 設定資料
    /// </summary>
    /// <param name="jsonData"></param>
	public void SetData(LitJson.JsonData jsonData)
	{
		// Null or non-object input returns at once without calling Clear, so the instance keeps
		// whatever it held before.
		if(jsonData != null && jsonData.IsObject)
		{
			Clear();
			
			IDictionary dictionary = (IDictionary)jsonData;
			
			string strKey = "MsgDesp";
			
			// Builds the localized key, for example "Japanese" gives "MsgDesp_JP". Any language
			// not listed falls back to "MsgDesp_EN".
			if(Localization.language.Equals("TraditionalChinese"))
			{
				strKey += "_TW";
			}
			else if(Localization.language.Equals("SimplifiedChinese"))
			{
				strKey += "_CN";
			}
			else if(Localization.language.Equals("Japanese"))
			{
				strKey += "_JP";
			}
			else
			{
				strKey += "_EN";
			}
			
			if(dictionary.Contains(strKey) && jsonData[strKey].IsString)                      
			{
				m_strMsgDesp = jsonData[strKey].ToString();
			}
			
			//Arrow
			if(dictionary.Contains("Arrow") && jsonData["Arrow"].IsArray)
			{
				// A new list replaces any earlier one, and arrows are added in the same order as
				// in the JSON array.
				m_Arrows = new List<ArrowData>();
				for(int i=0; i<jsonData["Arrow"].Count; i++)
				{
					ArrowData data = new ArrowData();
					data.SetData(jsonData["Arrow"][i]);
					m_Arrows.Add(data);
				}
			}

			if(dictionary.Contains("MsgBoxPosY") && jsonData["MsgBoxPosY"].IsInt)
			{
				// Only an integer JSON value is accepted, and it is stored in a float field.
				// Otherwise the value stays at Clear's -1064.
				m_iMsgBoxY = (int)jsonData["MsgBoxPosY"];
			}
			
			if(dictionary.Contains("TipHand") && jsonData["TipHand"].IsObject)
			{
				// The hand is marked as shown as soon as a TipHand object exists, even if it has
				// no coordinates.
				m_bTipHandShow = true;
				
				// A missing or non-integer coordinate stays at -5000. For example, a TipHand with
				// only "y":200 gives a position of (-5000, 200, 0).
				int x = -5000;
				int y = -5000;
				IDictionary tipHandDictionary = (IDictionary)jsonData["TipHand"];
				if(tipHandDictionary.Contains("x") && jsonData["TipHand"]["x"].IsInt)
				{
					int.TryParse( jsonData["TipHand"]["x"].ToString(), out x);
				}
				
				if(tipHandDictionary.Contains("y") && jsonData["TipHand"]["y"].IsInt)
				{
					int.TryParse(jsonData["TipHand"]["y"].ToString(), out y);
				}
				m_TipHandPos = new Vector3(x, y, 0f);
				
				// If this key is missing, the next state stays at Clear's -1.
				if(tipHandDictionary.Contains("nextState") && jsonData["TipHand"]["nextState"].IsInt)
				{
					int.TryParse(jsonData["TipHand"]["nextState"].ToString(), out m_iTipHandNextState);
				}
				
				//Anim
				if(tipHandDictionary.Contains("Anim") && jsonData["TipHand"]["Anim"].IsArray)
				{
					m_Anim1 = new List<Vector3>();
					m_Anim2 = new List<Vector3>();
					// Each Anim element adds one entry to both lists, so index i in m_Anim1 and
					// m_Anim2 forms a pair. Missing coordinates become 0, so {"x1":10,"y2":5}
					// gives (10,0,0) and (0,5,0).
					for(int i=0; i<jsonData["TipHand"]["Anim"].Count; i++)
					{
						IDictionary animDictionary = (IDictionary)jsonData["TipHand"]["Anim"][i];
						int x1 = 0;
						int y1 = 0;
						int x2 = 0;
						int y2 = 0;
						if(animDictionary.Contains("x1") && jsonData["TipHand"]["Anim"][i]["x1"].IsInt)
						{
							int.TryParse(jsonData["TipHand"]["Anim"][i]["x1"].ToString(), out x1);
						}
						if(animDictionary.Contains("y1") && jsonData["TipHand"]["Anim"][i]["y1"].IsInt)
						{
							int.TryParse(jsonData["TipHand"]["Anim"][i]["y1"].ToString(), out y1);
						}
						if(animDictionary.Contains("x2") && jsonData["TipHand"]["Anim"][i]["x2"].IsInt)
						{
							int.TryParse(jsonData["TipHand"]["Anim"][i]["x2"].ToString(), out x2);
						}
						if(animDictionary.Contains("y2") && jsonData["TipHand"]["Anim"][i]["y2"].IsInt)
						{
							int.TryParse(jsonData["TipHand"]["Anim"][i]["y2"].ToString(), out y2);
						}
						
						m_Anim1.Add(new Vector3(x1, y1, 0f));
						m_Anim2.Add(new Vector3(x2, y2, 0f));
					}
				}
				
				//TipHandStop
				if(tipHandDictionary.Contains("TipHandStop") && jsonData["TipHand"]["TipHandStop"].IsObject)
				{
					IDictionary tipHandStopDictionary = (IDictionary)jsonData["TipHand"]["TipHandStop"];
					// These defaults apply only when TipHandStop is present. Without it, the stop
					// position stays at Clear's Vector3.zero.
					int stopX = -5000;
					int stopY = -5000;
					if(tipHandStopDictionary.Contains("x") && jsonData["TipHand"]["TipHandStop"]["x"].IsInt)
					{
						int.TryParse(jsonData["TipHand"]["TipHandStop"]["x"].ToString(), out stopX);
					}
					
					if(tipHandStopDictionary.Contains("y") && jsonData["TipHand"]["TipHandStop"]["y"].IsInt)
					{
						int.TryParse(jsonData["TipHand"]["TipHandStop"]["y"].ToString(), out stopY);
					}
					m_TipHandStopPos = new Vector3(stopX, stopY, 0f);
				}
			}

			if(dictionary.Contains("CanOperate") && jsonData["CanOperate"].IsBoolean)
			{
				m_bCanOperate = (bool)jsonData["CanOperate"];
			}

			if(dictionary.Contains("next") && jsonData["next"].IsString)
			{
				m_strNext = jsonData["next"].ToString();
			}

			if(dictionary.Contains("RecoverFunction") && jsonData["RecoverFunction"].IsString)
			{
				m_strRecoverFunction = jsonData["RecoverFunction"].ToString();
			}
			
			if(dictionary.Contains("Destroy") && jsonData["Destroy"].IsBoolean)
			{
				m_bDestroy = (bool)jsonData["Destroy"];
			}
			
			// Only a JSON number that LitJson reads as a double passes this check. An integer
			// literal such as 2 is skipped and the delay stays 0, while 1.5 gives 1.5f.
			if(dictionary.Contains("timeDelayNextState") && jsonData["timeDelayNextState"].IsDouble)                      
			{
				double delay = (double)jsonData["timeDelayNextState"];
				m_fTimeDelayNextState = (float)delay;
			}
			
			if(dictionary.Contains("Pause") && jsonData["Pause"].IsBoolean)
			{
				m_bPause = (bool)jsonData["Pause"];
			}

			if(dictionary.Contains("BlockDisable") && jsonData["BlockDisable"].IsBoolean)
			{
				m_bBlockDisable = (bool)jsonData["BlockDisable"];
			}
		}
	}
	
	/// <summary>
	/// 清除
	/// </summary>
	public void Clear()
	{
		// These are the defaults that SetData starts from on each call for every field that the
		// JSON does not supply.
		m_strMsgDesp = string.Empty;
		m_iMsgBoxY = -1064f;
		m_bTipHandShow = false;
		m_TipHandPos = Vector3.zero;
		m_iTipHandNextState = -1;
		m_bCanOperate = false;
		m_TipHandStopPos = Vector3.zero;
		m_strNext = string.Empty;
		m_strRecoverFunction = string.Empty;
		m_bDestroy = false;
		m_fTimeDelayNextState = 0f;
		m_bPause = false;
		m_bBlockDisable = false;
	}
}
