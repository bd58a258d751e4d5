using UnityEngine;

/// <summary>
/// 讀取中的遮罩與進度條 (掛在 tag 為 Loading 的物件上)
/// </summary>
public class LoadingScript : MonoBehaviour
{
	public GameObject LoadingPanel;
	public UITexture ProgressBar;

	public void SetVisibility(bool show)
	{
		if (LoadingPanel != null)
		{
			LoadingPanel.SetActive(show);
		}
	}

	public void UpdateProgressBar(float progress)
	{
		if (ProgressBar != null)
		{
			ProgressBar.fillAmount = progress;
		}
	}
}
