/*
 * Holds the per-cell state used when drawing a path: which sides the cell can be entered and left
 * by, whether it is enclosed, whether it is the goal, whether it is usable, and whether it is
 * already added to a line. Awake opens all eight sides and clears the sprite. Start builds the
 * world rectangle from the BoxCollider, so Rectangle is only meaningful after Start has run.
 * ChangeSpriteName and ChangeColor update LineSprite, and CloseSprite resets it along with the
 * added flag.
 */
using UnityEngine;

public class BrickScript : MonoBehaviour 
{
	public UISprite LineSprite;

	/// <summary>
	/// Static, so every brick shares this value, and changing it affects all cells at once.
	/// </summary>
	public static float fUnitLength = 250f;	//單元格子大小

	// 該格子已被加入線段
	private bool m_bIsAdd = false;

	// 矩形
	private Rect m_Rect;

	/// <Summary>
	/// 位置資訊
	/// </Summary>
	BarrierScript.PathData Entrance = new BarrierScript.PathData();
	BarrierScript.PathData Exit = new BarrierScript.PathData();

	/// <Summary>
	/// 是否在被外邊圍住
	/// </Summary>
	private bool m_bIsOutSet;

	/// <Summary>
	/// 是否為終點
	/// </Summary>
	private bool m_bIsGoal;

	/// <Summary>
	/// Is Can Use.
	/// </Summary>
	private bool m_bIsEnable ;

	#region --- property ---

	/// <Summary>
	/// 是否被增加
	/// </Summary>
	public bool IsAdd
	{
		set
		{
			m_bIsAdd = value;
		}
		get 
		{
			return m_bIsAdd;
		}
	}

	/// <Summary>
	/// 取得矩型
	/// </Summary>
	public Rect Rectangle
	{
		get 
		{
			return m_Rect;
		}
	}

	/// <Summary>
	/// 取的路徑資料
	/// </Summary>
	public BarrierScript.PathData EntranceData
	{
		get 
		{
			return Entrance;
		}
		set 
		{
			Entrance = value;	
		}
	}

	/// <Summary>
	/// 取的路徑資料
	/// </Summary>
	public BarrierScript.PathData ExitData
	{
		get 
		{
			return Exit;
		}
		set 
		{
			Exit = value;	
		}
	}

	/// <Summary>
	/// 是否全阻擋
	/// </Summary>
	public bool IsAllBlock
	{
		get
		{
			// Checks the brick's own Entrance, which Awake opens on all sides. It therefore stays
			// false until Entrance is changed, either through EntranceData or through the object
			// that property returns.
			return (!Entrance.Left && !Entrance.Right && !Entrance.Up && !Entrance.Down);
		}
	}

	/// <Summary>
	/// 是否被全包
	/// </Summary>
	public bool IsOutSet
	{
		get
		{
			return m_bIsOutSet;	
		}
		set
		{
			m_bIsOutSet = value;	
		}
	}

	/// <Summary>
	/// 是否為終點
	/// </Summary>
	public bool IsGoal
	{
		get
		{
			return m_bIsGoal;	
		}
		set
		{
			m_bIsGoal = value;	
		}
	}

	/// <Summary>
	/// Is Can Use.
	/// </Summary>
	public bool IsEnable
	{
		get
		{
			return m_bIsEnable;	
		}
		set
		{
			m_bIsEnable = value;	
		}
	}
	#endregion


	#region --- mono ---

	void Awake () 
	{
		Entrance.Left = true;
		Entrance.Right = true;
		Entrance.Down = true;
		Entrance.Up = true;

		Exit.Left = true;
		Exit.Right = true;
		Exit.Down = true;
		Exit.Up = true;

		m_bIsOutSet = false;
		
		m_bIsGoal = false;
		
		m_bIsEnable = true;

		//關閉sprite顯示
		CloseSprite ();
	}

	void Start () 
	{
		Vector3 pos = this.gameObject.transform.position;

		if (this.GetComponent<BoxCollider> ())
		{
			Vector3 size = this.GetComponent<BoxCollider> ().bounds.size;
			
			// The rect is anchored at the lower-left corner. For example, position (100, 50) with
			// a collider size of 250×250 gives x = -25, y = -75, width 250 and height 250.
			m_Rect = new Rect (pos.x - (size.x / 2), pos.y - (size.y / 2), size.x, size.y);
		} 
		else
		{
			// A zero-size rect placed far to the left cannot contain ordinary positions.
			m_Rect = new Rect (-5000, 0, 0, 0);	//如果沒有撈到碰撞器 不給顯示 否則會Display 左上角
		}
	}

	#endregion
	
	#region --- public ---

	/// <Summary>
	/// 關閉sprite
	/// </Summary>
	public void CloseSprite()
	{
		//關閉顯示
		m_bIsAdd = false;

		if(LineSprite)
		{
			LineSprite.spriteName = "";
			LineSprite.color = Color.white;
		}
	}

	public void ChangeColor()
	{
		if(LineSprite)
		{
			LineSprite.color = Color.green;
		}
	}

	/// <summary>
	/// 取得目前的Local位置
	/// </summary>
	/// <returns></returns>
	public Vector3 GetLocalPosition()
	{
		//在父類身上
		return this.gameObject.transform.parent.transform.localPosition;
	}

	/// <Summary>
	/// 轉換線段圖像
	/// </Summary>
	public void ChangeSpriteName(string name, float z)
	{
		if(LineSprite)
		{
			LineSprite.spriteName = name;
		}
		
		// Only the Z rotation is replaced, so the brick turns in the UI plane while its X and Y
		// angles stay as they were.
		this.gameObject.transform.localEulerAngles = new Vector3(this.transform.localEulerAngles.x, this.transform.localEulerAngles.y, z);
	}

	#endregion	

}
