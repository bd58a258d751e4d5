// Stand-in for the Google Analytics V3 plug-in (an analytics service): prints what it is given.
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
	public void LogEvent(string category, string action, string label, long value)
	{
		Debug.Log("GoogleAnalytics event " + category + " " + action + " " + label + " " + value);
	}

	public void LogScreen(string title)
	{
		Debug.Log("GoogleAnalytics screen " + title);
	}
}
