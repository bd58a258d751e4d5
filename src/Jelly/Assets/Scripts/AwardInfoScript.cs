/*
 * Draws one day slot of the login reward list: the item icon by type, the amount as digit sprites
 * centred under NumberPoint, and the day sprite. The finished overlay is hidden for unfinished
 * days. GetObjectPosition gives the world point the popup's shine moves to.
 */
using UnityEngine;

public class AwardInfoScript : MonoBehaviour {
	public GameObject NumberPoint;
	public GameObject Number;
	public GameObject GetObject;
	public UISprite ItemSprite;
	public UISprite DaySprite;
	public GameObject FinishLayer;
	
	// Use this for initialization
	public void SetUpData (string type,int amount,int day,bool isFinished) {
		if(ItemSprite!=null) {
			// Types other than "C" and "D" leave the sprite unchanged.
			if(type.Equals("C")) {
				ItemSprite.spriteName="top_icon_coin";
			} else if(type.Equals("D")){
				ItemSprite.spriteName="top_icon_diamond";
			}
		}
		
		UISprite NumberSprite=Number.GetComponent<UISprite>();
		float fWidth=NumberSprite.width;
		float distance=0f;
		
		string points=amount.ToString();
		
		// Digits go left to right, 0.8 of a sprite width apart.
		for(int i=0;i<points.Length;i++) {
			string strNumber=points.Substring(i,1);
			GameObject pointObject=NGUITools.AddChild(NumberPoint,Number);
			if(pointObject!=null) {
				pointObject.transform.localPosition=new Vector3(distance,0f,0f);
				UISprite pointSprite=pointObject.GetComponent<UISprite>();
				if(pointSprite!=null) {
					pointSprite.spriteName="list_number_"+strNumber;
					pointSprite.enabled=true;
				}
			}
			distance+=fWidth*0.8f;
		}
		
		
		// set the number point position
		float parentDistance=(((float)points.Length-1)/2)*(fWidth*(0.8f));
		
		NumberPoint.transform.localPosition=new Vector3(-parentDistance,NumberPoint.transform.localPosition.y,0f);
		
		if(DaySprite!=null) {
			DaySprite.spriteName="day_"+day;
		}
		
		if(FinishLayer!=null && !isFinished) {
			FinishLayer.SetActive(false);
		}
		
	}
	
	public Vector3 GetObjectPosition() {
		if(GetObject!=null) {
			return GetObject.transform.position;
		}
		
		// Without GetObject, the shine goes to the world origin.
		return Vector3.zero;
	}
}
