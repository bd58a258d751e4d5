using UnityEngine;

/// <summary>
/// 使用者資料
/// </summary>
public class UserData
{   
    /// <summary>
    /// 使用者Id
    /// </summary>
    public int m_iUserId;
    
    /// <summary>
    /// 帳號
    /// </summary>
    public string m_strAccount;
    
    /// <summary>
    /// 密碼
    /// </summary>
    public string m_strPassword;
    
    /// <summary>
    /// 驗證碼 會記錄在遊戲檔 之後登入都使用
    /// </summary>
    public string m_strAccessToken;
    
    /// <summary>
    /// 登入方式
    /// </summary>
    public string m_strLoginType;

    public string m_strFBUserId;
    
    /// <summary>
    /// 體力
    /// </summary>
    public int m_iEnergyCount = 0;
    
    /// <summary>
    /// 金幣數量
    /// </summary>
    public int m_iGoldCount = 0;
    
    /// <summary>
    /// 鑽石數量
    /// </summary>
    public int m_iDiamondCount = 0;
    
    public int m_iCurStage;
    
    public int m_iCurArea;


	public int m_iFullEnergyDiamondNeed;
    /// <summary>
    /// 第一次登入
    /// </summary>
    public bool m_bFirstLogin;

    public Native.Language m_eLanguage;
    
	public UserData()
    {
		m_bFirstLogin = false;
		m_strAccount = PlayerPrefs.GetString("FENTATRAAccount", string.Empty);
		m_strPassword = PlayerPrefs.GetString("FENTATRAPassword", string.Empty);
		m_strLoginType = PlayerPrefs.GetString("LoginType", string.Empty);
    }
}
