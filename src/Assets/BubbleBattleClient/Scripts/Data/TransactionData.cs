/// <summary>
/// 交易資料 每次購買成功的交易紀錄，客戶端要記錄下來避免因為網路問題失敗需再次處理
/// </summary>
public class TransactionData
{
    /// <summary>
    /// 交易資料目前的狀態
    /// </summary>
    public enum TRANSACTION_STATUS
    {
        STATUS_NONE, //初始化狀態
        STATUS_NEED_UPLOAD_TO_SERVER,//需上傳確認給遊戲伺服器
        STATUS_NEED_CONSUME,//需上傳確認給Apple伺服器
    }
    
    /// <summary>
    /// 產品編號
    /// </summary>
    public string m_strSku;
    
    /// <summary>
    /// 交易Id
    /// </summary>
    public string m_strTransactionId;
    
    /// <summary>
    /// 收據資料
    /// </summary>
    public string m_strReceiptData;

    /// <summary>
    /// 交易紀錄的狀態
    /// </summary>
    public TRANSACTION_STATUS m_eStatus;
    
    public TransactionData()
    {
        Clear();
    }
    
    /// <summary>
    /// 清除資料
    /// </summary>
    public void Clear()
    {
        m_eStatus = TRANSACTION_STATUS.STATUS_NONE;
        m_strSku = string.Empty;
        m_strTransactionId = string.Empty;
        m_strReceiptData = string.Empty;
    }
}
