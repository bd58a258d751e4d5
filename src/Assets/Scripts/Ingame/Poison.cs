/*
 * Places a poison source and launches its bullet, then removes the source when that same bullet
 * enters its trigger.
 */
using UnityEngine;

public class Poison : MonoBehaviour {
	public GameObject PoisonBullet;

	
	void OnTriggerEnter(Collider other) 
	{
		// Only the linked bullet destroys this object; any other collider is ignored.
		if (other.gameObject.Equals(PoisonBullet))
		{
			Destroy(gameObject);
		}
		return;
	}
	
	public void SetUpData(Vector3 wallPos, Vector3 pos, Vector3 vDirc)
	{			
		gameObject.transform.position = wallPos;
		PoisonBullet.transform.position = pos;		
		// Without a Rigidbody the bullet is only placed, neither rotated nor launched.
		Rigidbody PoisonBody = PoisonBullet.GetComponent<Rigidbody>();		
		if (PoisonBody != null)
		{	
			Vector3 UnitDircNormalize = vDirc.normalized;			
			// Exact unit-vector matches: right, left and down set the z rotation to -90, 90 and
			// 180, while any other direction keeps the current rotation.
			if (Vector3.right.Equals(UnitDircNormalize))
			{				
				PoisonBullet.transform.localEulerAngles = new Vector3(PoisonBullet.transform.localEulerAngles.x, PoisonBullet.transform.localEulerAngles.y, -90.0f);	
			}
			else if (Vector3.left.Equals(UnitDircNormalize))
			{
				
				PoisonBullet.transform.localEulerAngles = new Vector3(PoisonBullet.transform.localEulerAngles.x, PoisonBullet.transform.localEulerAngles.y, 90.0f);			
			}
			else if (Vector3.down.Equals(UnitDircNormalize))
			{
				
				PoisonBullet.transform.localEulerAngles = new Vector3(PoisonBullet.transform.localEulerAngles.x, PoisonBullet.transform.localEulerAngles.y, 180.0f);				
			}			
			// The raw vector is used, so its length sets the bullet's speed.
			PoisonBody.velocity = vDirc;
		}
	}	
}
