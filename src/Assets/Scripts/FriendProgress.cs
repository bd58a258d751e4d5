/*
 * Loads a friend's picture by id at 100 by 100. On the user's own stage it also switches the frame
 * to "map_photo2".
 */
using UnityEngine;

public class FriendProgress : MonoBehaviour {
	public UrlImageLoader FriendImageLoader;
	public UISprite FrameImage;

	public void SetUpData(string id, bool isUserStage=false)
	{
		if(FriendImageLoader != null)
		{
			FriendImageLoader.ImageLoad(id, 100, 100);
		}

		if(isUserStage && FrameImage != null)
		{
			FrameImage.spriteName = "map_photo2";
		}
	}
}
