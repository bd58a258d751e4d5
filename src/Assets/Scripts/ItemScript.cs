/*
 * Turns a collectible into a pickup when an object tagged Player enters its trigger.
 * StartAnimation hides the item's shine, shadow and stars, asks the scene's EventItemController
 * for a slot, and plays three tweens toward that slot. SendDataAndDestroy is the last step: it
 * reports the stored index to the controller, adds the item's collection entry to DataManager when
 * its texture name is mapped, and destroys the parent object.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class ItemScript : MonoBehaviour {
	
	public UITexture Article;
	public GameObject Shine, Shadow;
	public GameObject[] Stars;
	public TweenPosition TweenAnim1;
	public TweenScale TweenAnim2;
	public TweenAlpha TweenAnim3;
	public BoxCollider boxCollider;

	/// <summary>
	/// Set from EventItemController.iMissionCount when the item is collected; it stays 0 if no
	/// controller was found, and that value is still passed to ShowItem.
	/// </summary>
	private int m_iIdx;

	private void HitAndShow()
  {
		GameObject eventItem = GameObject.Find("EventItemController");
		if(eventItem != null)
		{
			EventItemController eventItemController = eventItem.GetComponent<EventItemController>();
			if(eventItemController != null)
			{
				eventItemController.ShowItem(m_iIdx);
			}
		}

		// Only textures whose name is a key in the collection image mapper produce a collected
		// entry; other items are still shown but not recorded.
		if(DataManager.GetInstance().m_CollectionImageMapper.ContainsKey(Article.mainTexture.name))
		{
			DataManager.GetInstance().m_CollectItems.Add( DataManager.GetInstance().m_CollectionImageMapper[Article.mainTexture.name] );
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.CompareTag("Player"))
		{
			// Disabling the collider stops a second entry from restarting the animation and
			// collecting the item again.
			if( boxCollider != null )
				boxCollider.enabled = false;

			StartAnimation();
		}
	}

	private void StartAnimation()
	{
		Article.depth = 10;

		Shine.SetActive( false );
		Shadow.SetActive( false );
		for( int i = 0; i < Stars.Length; ++i)
			Stars[i].SetActive( false );

		GameObject eventItem = GameObject.Find("EventItemController");
		if(eventItem != null)
		{
			EventItemController eventItemController = eventItem.GetComponent<EventItemController>();
			if(eventItemController != null)
			{
				// Read before CollectItem is called, so it holds the count as it was before this
				// item.
				m_iIdx = EventItemController.iMissionCount;
				eventItemController.CollectItem();

				TweenAnim1.from = gameObject.transform.parent.localPosition;
				Vector3 desPos = eventItemController.GetItemPosition();
				// GetItemPosition gives a world point, so it is converted into the parent's local
				// space for the tween target.
				TweenAnim1.to = gameObject.transform.parent.InverseTransformPoint( desPos );
				TweenAnim1.ResetToBeginning();
				TweenAnim1.PlayForward();

				TweenAnim2.ResetToBeginning();
				TweenAnim2.PlayForward();

				TweenAnim3.ResetToBeginning();
				TweenAnim3.PlayForward();
			}
		}
	}

	public void SendDataAndDestroy(){

		gameObject.transform.parent.localScale = new Vector3( 0.1f , 0.1f , 0.1f);
		
		HitAndShow();

		// Destroying the parent removes this object along with it.
		Destroy( gameObject.transform.parent.gameObject );
	}
}
