/*
 * Holds one tool's definition parsed from a LitJson object. As a side effect, it pushes some of
 * its numbers into static fields of EffectScript, chosen by tool id. SetData clears first and
 * copies each key only when it is present with the expected type. tool_id is read and trimmed
 * before time_elapse and cell_count, because the static updates depend on it.
 */
using System.Collections;

/// <summary>
/// 道具資料
/// </summary>
public class ToolData
{
	public string m_strToolId;
	public string m_strName;
	public string m_strTarget;
	public int m_iElapse;
	public int m_iCellCount;
	public string[] m_FakeTargets;
	public string m_strCNDesp;
	public string m_strTWDesp;
	public string m_strJPDesp;
	public string m_strENDesp;
	public int m_iFee;

    public ToolData()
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
			
			if(dictionary.Contains("tool_id") && jsonData["tool_id"].IsString)
			{
				m_strToolId = jsonData["tool_id"].ToString();
			}
			// Trimming here matters because the ef00x comparisons below use exact string equality.
			m_strToolId = m_strToolId.Trim();
			
			if(dictionary.Contains("name") && jsonData["name"].IsString)
			{
				m_strName = jsonData["name"].ToString();
			}
			
			if(dictionary.Contains("target") && jsonData["target"].IsString)
			{
				m_strTarget = jsonData["target"].ToString ();
			}

			if(dictionary.Contains("time_elapse") && jsonData["time_elapse"].IsInt)
			{
				m_iElapse = (int)jsonData["time_elapse"];

				// ef001 sets EffectScript.m_fPauseTime and ef002 sets m_fFakeTime from
				// time_elapse; any other id only keeps the value in this object. Because these
				// fields are static, the last matching tool parsed wins.
				if("ef001".Equals(m_strToolId))
				{
					EffectScript.m_fPauseTime = m_iElapse;
				}
				else if("ef002".Equals(m_strToolId))
				{
					EffectScript.m_fFakeTime = m_iElapse;
				}
			}

			if(dictionary.Contains("cell_count") && jsonData["cell_count"].IsInt)
			{
				m_iCellCount = (int)jsonData["cell_count"];

				// ef003, ef004 and ef005 feed cell_count into m_iTransPortPath, m_iPoisonPath and
				// m_iJumpPath respectively.
				if("ef003".Equals(m_strToolId))
				{
					EffectScript.m_iTransPortPath = m_iCellCount;
				}
				else if("ef004".Equals(m_strToolId))
				{
					EffectScript.m_iPoisonPath = m_iCellCount;
				}
				else if("ef005".Equals(m_strToolId))
				{
					EffectScript.m_iJumpPath = m_iCellCount;
				}
			}

		    if (dictionary.Contains("fake_target") && jsonData["fake_target"].IsString)
			{
				string strFake = jsonData["fake_target"].ToString();
				strFake = strFake.Trim();
				// The string is split on commas without trimming the parts, so "a, b" yields "a"
				// and " b", and an empty string yields one empty entry.
				string[] vs = strFake.Split(',');
				
				m_FakeTargets = new string[vs.Length];
				for(int i=0; i<vs.Length; i++)
				{
					m_FakeTargets[i] = vs[i];	
				}
			}

			if(dictionary.Contains("cn_description") && jsonData["cn_description"].IsString)
			{
				m_strCNDesp = jsonData["cn_description"].ToString();
			}

			if(dictionary.Contains("tw_description") && jsonData["tw_description"].IsString)
			{
				m_strTWDesp = jsonData["tw_description"].ToString();
			}

			if(dictionary.Contains("jp_description") && jsonData["jp_description"].IsString)
			{
				m_strJPDesp = jsonData["jp_description"].ToString();
			}

			if(dictionary.Contains("en_description") && jsonData["en_description"].IsString)
			{
				m_strENDesp = jsonData["en_description"].ToString();
			}

			if(dictionary.Contains("fee") && jsonData["fee"].IsInt)
			{
				m_iFee = (int)jsonData["fee"];
			}
		}
	}
	
	/// <summary>
	/// 清除
	/// </summary>
	public void Clear()
	{
		m_strToolId = string.Empty;
		m_strName = string.Empty;
		m_strTarget = string.Empty;
		m_iElapse = 0;
		m_iCellCount = 0;

		// Blanks the existing entries in place. m_FakeTargets is only reallocated when fake_target
		// is present, so otherwise it keeps its old length, filled with empty strings.
		if(m_FakeTargets != null)
		{
			for(int i=0; i<m_FakeTargets.Length; i++)
			{
				m_FakeTargets[i] = string.Empty;
			}
		}

		m_strCNDesp = string.Empty;
		m_strTWDesp = string.Empty;
		m_strJPDesp = string.Empty;
		m_strENDesp = string.Empty;
		m_iFee = 0;
	}
}
