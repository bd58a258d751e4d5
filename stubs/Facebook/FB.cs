// Stand-in for the Facebook SDK (a sign-in service): Init calls back at once; Login signs in one
// stand-in user with an id and an access token and answers through the delegate it is given; API answers
// a user's picture ("/{id}/picture...") with a blank placeholder Texture named for that user, to a
// signed-in user only (else an Error), and contacts no one.
namespace Facebook
{
	public enum HttpMethod
	{
		GET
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
	public UnityEngine.Texture Texture;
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

	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback)
	{
		FBResult result = new FBResult();
		string[] parts = query.Split('?')[0].Split('/');
		if (!IsLoggedIn)
		{
			result.Error = "not logged in";
		}
		else if (parts.Length == 3 && parts[2] == "picture")
		{
			result.Texture = new UnityEngine.Texture();
			result.Texture.name = "picture_" + parts[1];
		}
		else
		{
			result.Error = "unknown query " + query;
		}
		UnityEngine.Debug.Log("FB.API " + method + " " + query + (result.Error != null ? ": " + result.Error : ""));
		if (callback != null)
		{
			callback(result);
		}
	}
}
