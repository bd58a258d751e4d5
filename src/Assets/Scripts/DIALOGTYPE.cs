/// <summary>
/// 對話框種類 (HandleApiCallback 的狀態值)
/// </summary>
public static class DIALOGTYPE
{
	public const int NORMALDIALOG = 0;
}
