/*
 * Builds a stage label from cloned digit sprites, with the map number running leftward from the
 * origin and the stage index running rightward, each clone three quarters of the template's width
 * apart. Clear removes every child except the template, so it must run before another SetStageName
 * call or the digits pile up.
 */
using UnityEngine;

public class StageNameScript : MonoBehaviour {

	public GameObject Number;
	public string SpritePrefix;

	private float m_fWidth;
	private UISprite m_Sprite;
	
	void Awake() {
		m_Sprite=Number.GetComponent<UISprite>();
		if(m_Sprite!=null) {
			m_fWidth=m_Sprite.width;
		}
	}
	
	public void SetStageName(int map,int idx) {
		
		if(m_Sprite!=null) {
			m_Sprite.enabled=true;
		}
		
		// Digits are taken from the ones place outward, so for map 12 the first clone shows 2 at
		// -0.75 width and the next shows 1 at -1.5 width, which reads as 12 to the left of the
		// origin.
		int iDigit=map.ToString().Length;
		
		for(int i=0;i<iDigit;i++) {
			GameObject newNumber=NGUITools.AddChild(this.gameObject,Number);
			
			if(newNumber!=null) {
				
				int iNumber=map%10;
				
				UISprite sp=newNumber.GetComponent<UISprite>();
				if(sp!=null) {
					sp.spriteName=SpritePrefix+iNumber;
					sp.enabled=true;
				}
				
				float fDistance=-(i+1)*m_fWidth*3/4;
				
				newNumber.transform.localPosition=new Vector3(fDistance,Number.transform.localPosition.y,0);
				
			}
			
			map/=10;
			
		}
		
		int iStageTens=idx/10;
		int iStageDigit=idx%10;
		float fStageDistance=0;
		
		// A tens sprite is added only for indexes of 10 or more: index 7 gives one sprite at 0.75
		// width, and index 15 gives 1 at 0.75 and 5 at 1.5.
		if(iStageTens>0) {
			GameObject newStageNumber=NGUITools.AddChild(this.gameObject,Number);
			
			if(newStageNumber!=null) {
				UISprite sp=newStageNumber.GetComponent<UISprite>();
				if(sp!=null) {
					sp.spriteName=SpritePrefix+iStageTens;
					sp.enabled=true;
				}
				
				fStageDistance+=m_fWidth*3/4;
				
				newStageNumber.transform.localPosition=new Vector3(fStageDistance,Number.transform.localPosition.y,0);
				
			}
		}
		
		GameObject newIdxNumber=NGUITools.AddChild(this.gameObject,Number);
		
		if(newIdxNumber!=null) {
			UISprite sp=newIdxNumber.GetComponent<UISprite>();
			if(sp!=null) {
				sp.spriteName=SpritePrefix+iStageDigit;
				sp.enabled=true;
			}
			
			fStageDistance+=m_fWidth*3/4;
			
			newIdxNumber.transform.localPosition=new Vector3(fStageDistance,Number.transform.localPosition.y,0);
		}
	}
	
	public void Clear() {
		
		for(int i=0;i<this.gameObject.transform.childCount;i++) {
			GameObject go=this.gameObject.transform.GetChild(i).gameObject;
			if(!go.Equals(Number)) {
				Destroy(go);
			}
		}
	}
}
