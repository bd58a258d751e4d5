/// <summary>
/// 教學提示框要進行下一步時的回呼
/// </summary>
public interface ITipCallback
{
	void TipNextState();
}
