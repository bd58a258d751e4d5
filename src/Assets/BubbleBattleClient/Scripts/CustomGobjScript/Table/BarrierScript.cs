/*
 * Marks a table cell as an obstacle. Entrance and Exit record which sides are open. While this
 * object is active, the sibling "Brick" under the same parent has its IsEnable flag set to true,
 * and it is set back to false when this object is disabled.
 */
using UnityEngine;

/// <Summary>
/// 障礙物
/// </Summary>
public class BarrierScript : MonoBehaviour 
{
	/// <summary>
	/// 位置資訊
	/// </summary>
	[System.Serializable]
	public class PathData 
	{
		public bool Left;
		public bool Right;
		public bool Up;
		public bool Down;
	}

	public PathData Entrance;
	public PathData Exit;

	#region --- property ---

	/// <Summary>
	/// 是否全阻擋
	/// </Summary>
	public bool IsAllBlock
	{
		get
		{
			// True only when all four Entrance sides are false. Exit is not consulted, so a
			// barrier whose exit is open still counts as fully blocking.
			return (!Entrance.Left && !Entrance.Right && !Entrance.Up && !Entrance.Down);
		}
	}

	#endregion

	void OnEnable()
	{
		// With no parent there is no cell to search, so neither the brick nor its flag is touched.
		if(this.gameObject.transform.parent != null)
		{
			GameObject objCell = this.gameObject.transform.parent.gameObject;
			if(objCell != null)
			{
				if(objCell.transform.FindChild("Brick") != null)
				{
					GameObject objBrick = objCell.transform.FindChild ("Brick").gameObject;
					BrickScript brickScript = objBrick.GetComponent<BrickScript>();
					if(brickScript != null)
					{
						brickScript.IsEnable = true;
					}
				}
			}
		}
	}
	
	void OnDisable()
	{
		if(this.gameObject.transform.parent != null)
		{
			GameObject objCell = this.gameObject.transform.parent.gameObject;
			if(objCell != null)
			{
				if(objCell.transform.FindChild("Brick") != null)
				{
					GameObject objBrick = objCell.transform.FindChild ("Brick").gameObject;
					BrickScript brickScript = objBrick.GetComponent<BrickScript>();
					if(brickScript != null)
					{
						brickScript.IsEnable = false;
					}
				}
			}
		}
	}
}
