/// <summary>
/// 原生平台的定義
/// </summary>
public class Native
{
	/// <summary>
	/// 裝置語系
	/// </summary>
	public enum Language
	{
		English,
		Chinese_T,
		Chinese_S,
		Japanese,
	}
}
