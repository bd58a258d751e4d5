/// <summary>
/// 對話框按鈕的回呼
/// </summary>
public interface IPopUpBoxCallback
{
	/// <summary>
	/// BookPopUpScript uses the left button to retry its last request.
	/// </summary>
	void PopUpBoxLeftButtonCallback();
	void PopUpBoxRightButtonCallback();
	void PopUpBoxCenterButtonCallback();
}
