// Stand-in for the Facebook SDK (a sign-in service): Init calls back at once; Login signs in one
// stand-in user with an id and an access token and answers through the delegate it is given.
namespace Facebook
{
	internal static class NamespaceMarker
	{
	}
}

namespace Facebook.MiniJSON
{
	internal static class NamespaceMarker
	{
	}
}

public delegate void InitDelegate();

public delegate void HideUnityDelegate(bool isUnityShown);

public delegate void FacebookDelegate(FBResult result);

public class FBResult
{
	public string Error;
	public string Text;
}

public static class FB
{
	public static readonly string StandInUserId = "100000000000001";

	public static bool IsInitialized { get; private set; }
	public static bool IsLoggedIn { get; private set; }
	public static string UserId { get; private set; }
	public static string AccessToken { get; private set; }

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		IsInitialized = true;
		if (onInitComplete != null)
		{
			onInitComplete();
		}
	}

	public static void Login(string scope, FacebookDelegate callback)
	{
		IsLoggedIn = true;
		UserId = StandInUserId;
		AccessToken = "fb-token-" + StandInUserId;
		UnityEngine.Debug.Log("FB.Login " + scope + " as " + UserId);
		if (callback != null)
		{
			FBResult result = new FBResult();
			result.Text = "{\"user_id\":\"" + UserId + "\",\"access_token\":\"" + AccessToken + "\"}";
			callback(result);
		}
	}
}
