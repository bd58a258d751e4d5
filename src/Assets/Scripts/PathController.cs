/*
 * Tracks a path the player drags across a grid of bricks named "Path" plus row plus column, up to
 * MaxRow by MaxColumn. Initialized must run after Awake: it maps each brick's cell to its
 * BrickScript, copies openings from any barrier child, marks the start and goal from edge
 * children, and seeds the path with the start cell. CheckPath takes an input position and either
 * extends the path into a walkable cell whose rectangle holds it or steps back one cell, then
 * redraws sprites and rebuilds the walkable cells. ReleaseMouse reports success when the path ends
 * on the goal and otherwise resets it to the start.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathController : MonoBehaviour {
	/// <summary>
	/// Cells are stored as Vector2 with x as row and y as column, so left and right change y while
	/// up and down change x.
	/// </summary>
	public int MaxRow = 9;
	public int MaxColumn = 8;
	public enum DIRECTION { LEFT,RIGHT,UP,DOWN }

	/// <summary>
	/// Set from the last non-target edge found in the scan; stays (0,0) if there is none.
	/// </summary>
	private Vector2 m_BeginVector;
	private Dictionary<Vector2,BrickScript> m_DictBrickScript;
	
	/// <summary>
	/// Cells the next drag may enter: open neighbours of the path's last cell plus the cell before
	/// it.
	/// </summary>
	private List<Vector2> m_ListCanWalk;
	/// <summary>
	/// Ordered cells of the current path, starting at m_BeginVector; the last element is the
	/// player's current cell.
	/// </summary>
	private List<Vector2> PathList;	
	
	public Dictionary<Vector2,BrickScript> OMIBrickScript{ get { return m_DictBrickScript; } } 
	public List<Vector2> OMIPathList{ get { return PathList; } }

	void Awake () {
		m_ListCanWalk = new List<Vector2>();
		m_DictBrickScript = new Dictionary<Vector2,BrickScript>();
		PathList = new List<Vector2>();
	}

	public void Initialized() {
		for( int i = 0; i < MaxRow; ++i )
		for( int j = 0; j < MaxColumn; ++j ){
			Vector2 cordinatePair = new Vector2(i,j);
			// Row and column digits are joined directly, e.g. row 3, column 5 gives "Path35".
			GameObject g = GameObject.Find("Path"+i+j);
			
			if( g != null )
			{
				GameObject b = g.transform.FindChild("Brick").gameObject;
				if( b != null)
				{
					BrickScript brickScript = b.GetComponent<BrickScript>();
					if( brickScript != null && g.transform.childCount > 0 )
					{
						GameObject barrier;
						if( g.transform.FindChild("Barrier(Clone)") != null )
						{
							barrier = g.transform.FindChild("Barrier(Clone)").gameObject;
							if( barrier != null )
							{
								BarrierScript bar = barrier.GetComponent<BarrierScript>();
								if( bar != null ){
									brickScript.EntranceData = bar.Entrance;
									brickScript.ExitData = bar.Exit;
								}
							}
						}
						
						if( g.transform.FindChild("Edge(Clone)") != null )
						{
							GameObject edge = g.transform.FindChild("Edge(Clone)").gameObject;
							if( edge != null )
							{
								EdgeScript edgeScript = edge.GetComponent<EdgeScript>();
								if( edgeScript != null )
								{
									// A non-target edge marks the start cell and a target edge
									// marks the goal.
									if( !edgeScript.IsTarget )
									{
										m_BeginVector = cordinatePair;
										brickScript.IsOutSet = true;
									}
									else
										brickScript.IsGoal = true;

								}
							}
						}
						//跑圖完把所有tile push到新的list
						m_DictBrickScript.Add( cordinatePair , brickScript );
					}
				}
			}
		}
		//Let's Begin It !!
		PathList.Add(m_BeginVector);
		// A brick must exist at the start cell, because the dictionary indexer throws for a
		// missing key.
		BrickScript newAdd = m_DictBrickScript[m_BeginVector];
		newAdd.IsAdd = true;
		ResetListCanWalk( m_BeginVector );
		
		//傳送事件 Initialized Done 0
		GameObject g2 = GameObject.Find( "GameWorld" );
		// Broadcasts InitialDone to GameWorld and its children; receivers are optional.
		g2.BroadcastMessage( "InitialDone",null, SendMessageOptions.DontRequireReceiver  );
		
	}//初始化把所有的磚塊放進list
	
	//NewAdd 即為Omi正準備經過的新磚塊
	void ResetListCanWalk(Vector2 BasePos) {

		// Appends without clearing, so callers clear m_ListCanWalk first. A neighbour is added
		// when this brick exits toward it, or is disabled, and the neighbour enters from the
		// opposite side and is not the start, or is itself disabled.
		if( m_DictBrickScript.ContainsKey(BasePos) )
		{
			BrickScript basePath = m_DictBrickScript[BasePos];

			//判斷目前磚塊的左方是否還有通路
			Vector2 left = new Vector2( BasePos.x, BasePos.y-1 );
			if( left.y >= 0 && m_DictBrickScript.ContainsKey(left) )
			{
				if( basePath.ExitData.Left || !basePath.IsEnable )
				{
					BrickScript BaseLeft = m_DictBrickScript[left];
					if( ( BaseLeft.EntranceData.Right && !BaseLeft.IsOutSet ) || !BaseLeft.IsEnable )
						m_ListCanWalk.Add( left );
				}
			}

			//判斷目前磚塊的右方是否還有通路
			Vector2 right = new Vector2( BasePos.x, BasePos.y+1 );
			if( right.y < MaxColumn && m_DictBrickScript.ContainsKey(right) )
			{
				if( basePath.ExitData.Right || !basePath.IsEnable )
				{
					BrickScript BaseRight = m_DictBrickScript[right];
					if( ( BaseRight.EntranceData.Left && !BaseRight.IsOutSet ) || !BaseRight.IsEnable )
						m_ListCanWalk.Add( right );
				}
			}

			//判斷目前磚塊的上方是否還有通路
			Vector2 up = new Vector2( BasePos.x-1, BasePos.y );
			if( up.x >= 0 && m_DictBrickScript.ContainsKey(up) )
			{
				if( basePath.ExitData.Up || !basePath.IsEnable )
				{
					BrickScript BaseUp = m_DictBrickScript[up];
					if( ( BaseUp.EntranceData.Down && !BaseUp.IsOutSet ) || !BaseUp.IsEnable )
						m_ListCanWalk.Add( up );
				}
			}


			//判斷目前磚塊的下方是否還有通路
			Vector2 down = new Vector2( BasePos.x+1, BasePos.y );
			if( down.x < MaxRow && m_DictBrickScript.ContainsKey(down) )
			{
				if( basePath.ExitData.Down || !basePath.IsEnable )
				{
					BrickScript BaseDown = m_DictBrickScript[down];
					if( ( BaseDown.EntranceData.Up && !BaseDown.IsOutSet ) || !BaseDown.IsEnable )
						m_ListCanWalk.Add( down );
				}
			}
		}
		//上一塊也加入
		if( PathList.Count > 1 ){
			// The previous cell stays walkable so CheckPath can step back onto it; Contains keeps
			// it from being listed twice.
			Vector2 preBrick = PathList[PathList.Count-2];
			if( !m_ListCanWalk.Contains( preBrick ) )
				m_ListCanWalk.Add( preBrick );
		}

	}//確認可以新增的路徑
	
	//確認路徑以及貼圖更換
	void CheckAddPath(Vector2 newAdd) {

		// Redraws the end cap of the last cell and the sprite of the cell before it. At least two
		// path cells are needed, and CheckPath calls here only after adding a cell or after
		// stepping back from three or more.
		Vector2 lastPath = PathList[PathList.Count-1];
		if( lastPath.Equals(newAdd) ){
			// d[0] is the step into the previous cell and d[1] the step into the new one; d[0]
			// keeps the enum default LEFT while the path has two cells.
			DIRECTION[] d = new DIRECTION[2];
			Vector2 prePath = PathList[PathList.Count-2];
			BrickScript prePathScript = m_DictBrickScript[prePath];
			// Example: from (2,3) to (2,4) dir is (0,1), so d[1] is RIGHT and the end cap rotates
			// by 90; going left gives -90.
			Vector2 dir = lastPath - prePath;
			BrickScript newAddScript = m_DictBrickScript[newAdd];
			if( dir.y != 0 ) //left or right
			{
				d[1] = dir.y>0?DIRECTION.RIGHT:DIRECTION.LEFT;
				newAddScript.ChangeSpriteName( "begin" , dir.y * 90 );
			}
			else if( dir.x != 0 )
			{
				d[1] = dir.x>0?DIRECTION.DOWN:DIRECTION.UP;
				newAddScript.ChangeSpriteName( "begin" , dir.x>0?0:180 );
			}

			// With three or more cells the previous cell is a middle cell: the same direction in
			// and out gives a straight line, a turn gives a corner.
			if( PathList.Count > 2 )
			{
				Vector2 prePrePath = PathList[PathList.Count-3];					
				Vector2 dir2 = prePath - prePrePath;
				if( dir2.y != 0 ) //left or right
				{
					d[0] = dir2.y>0?DIRECTION.RIGHT:DIRECTION.LEFT;
				}
				else if( dir2.x != 0 )
				{
					d[0] = dir2.x>0?DIRECTION.DOWN:DIRECTION.UP;
				}

				if( prePathScript )
				{
					if( d[0] == d[1] )
					{
						if( d[0] == DIRECTION.RIGHT || d[0] == DIRECTION.LEFT )
						{
							prePathScript.ChangeSpriteName( "line" , 90 );
						}
						else
						{
							prePathScript.ChangeSpriteName( "line" , 0 );
						}
					}
					else
					{
						// Example: RIGHT then UP gives 90, RIGHT then DOWN 180, UP then RIGHT -90;
						// LEFT then UP and DOWN then RIGHT keep 0.
						float rotation=0;

						if( d[0] == DIRECTION.RIGHT )
						{
							if( d[1] == DIRECTION.UP )
							{
								rotation = 90;
							}
							else
							{
								rotation = 180;
							}
						}
						else if( d[0] == DIRECTION.LEFT )
						{
							if( d[1] == DIRECTION.DOWN )
							{
								rotation = -90;
							}
						}
						else if( d[0] == DIRECTION.DOWN )
						{
							if( d[1] == DIRECTION.LEFT )
							{
								rotation = 90;
							}
						}
						else
						{
							if( d[1] == DIRECTION.RIGHT )
							{
								rotation = -90;
							}
							else
							{
								rotation = 180;
							}
						}

						prePathScript.ChangeSpriteName( "corner" , rotation );
					}
				}
			}
			else
			{
				if( PathList.Count - 2 > 0)
				{
					if( d[1] == DIRECTION.LEFT || d[1] == DIRECTION.RIGHT )
					{
						prePathScript.ChangeSpriteName( "line" , 90 );
					}
					else
					{
						prePathScript.ChangeSpriteName( "line" , 0 );
					}
				}
				else
				{
					// With exactly two cells the previous cell is the start, drawn as a begin
					// sprite turned toward the step.
					if( d[1] == DIRECTION.LEFT )
					{
						prePathScript.ChangeSpriteName( "begin" , 90 );
					}
					else if( d[1] == DIRECTION.RIGHT )
					{
						prePathScript.ChangeSpriteName( "begin" , -90 );
					}
					else if( d[1] == DIRECTION.UP )
					{
						prePathScript.ChangeSpriteName( "begin" , 0 );
					}
					else
					{
						prePathScript.ChangeSpriteName( "begin" , 180 );
					}
				}
			}

		}
	}
	
	//檢查路徑，同時移除前面的
	public int CheckPath(Vector3 InputPosition) {
		// Only the first walkable cell whose rectangle holds the input is handled, and the loop
		// breaks after it even when neither branch applies.
		List<Vector2> newAddList = new List<Vector2>();
		bool result=false;

		for( int i = 0; i < m_ListCanWalk.Count; ++i )
		{
			Vector2 checkWalk =  m_ListCanWalk[i];							//逐一判斷可通過的磚塊
			
			if( m_DictBrickScript.ContainsKey( checkWalk ) )				//確認無誤才可使用
			{
				//取得過的磚塊和待確認的磚塊
				BrickScript nowPath = m_DictBrickScript[PathList[PathList.Count-1]];
				BrickScript walkPath = m_DictBrickScript[checkWalk];
				if( walkPath != null && walkPath.Rectangle.Contains(InputPosition) )
				{
					// Moving forward needs a cell that is not already on the path and a path that
					// does not already end on the goal.
					if( !walkPath.IsAdd && PathList.Count > 0 && !nowPath.IsGoal )	//磚塊確認可加入
					{
						//計算位置相減的絕對總和
						Vector2 lastPath = PathList[PathList.Count-1];
						Vector2 lastWalkResult = lastPath - checkWalk;				//計算位置距離
						// A Manhattan distance of 1 means a direct neighbour.
						if( Mathf.Abs(lastWalkResult.x)+Mathf.Abs(lastWalkResult.y) == 1 )
						{
							walkPath.IsAdd = true;	//磚塊已經加入
							newAddList.Add(checkWalk);
						}
						else if( Mathf.Abs(lastWalkResult.x)+Mathf.Abs(lastWalkResult.y) > 1 )
						{
							// A farther cell tries the corner cell in the last cell's row first,
							// then the one in its column; each must be free, not the goal and open
							// on the matching sides, or be disabled. Example: last (2,3) and
							// target (3,4) give (-1,-1), so possible1 is (2,4) and needs a left
							// entrance and a down exit.
							Vector2 possible1 = new Vector2( lastPath.x, checkWalk.y );
							BrickScript posTile1 = m_DictBrickScript[possible1];
							if( ( !posTile1.IsAdd && !posTile1.IsGoal && ( ((lastWalkResult.y>0)?posTile1.EntranceData.Right:posTile1.EntranceData.Left) && ( ((lastWalkResult.x>0)?posTile1.ExitData.Up:posTile1.ExitData.Down) ) ) ) || !posTile1.IsEnable )
							{
								posTile1.IsAdd = true;
								walkPath.IsAdd = true;	//磚塊已經加入
								newAddList.Add(possible1);
								newAddList.Add(checkWalk);
							}
							else
							{
								Vector2 possible2 = new Vector2( checkWalk.x, lastPath.y );
								BrickScript posTile2 = m_DictBrickScript[possible2];
								if( ( !posTile2.IsAdd && !posTile2.IsGoal && ( ((lastWalkResult.y>0)?posTile2.ExitData.Left:posTile2.ExitData.Right) && ( ((lastWalkResult.x>0)?posTile2.EntranceData.Down:posTile2.EntranceData.Up) ) ) ) || !posTile2.IsEnable )
								{
									posTile2.IsAdd = true;
									walkPath.IsAdd = true;	//磚塊已經加入
									newAddList.Add(possible2);
									newAddList.Add(checkWalk);
								}
							}
						}
						// Set for any forward attempt, even if no corner cell qualified; an empty
						// newAddList then skips the update below.
						result = true;
					}
					else if( PathList.Count > 2 && checkWalk.Equals(PathList[PathList.Count-2]) )
					{
						//修正方向部分
						Vector2 lastPath = PathList[PathList.Count-1];
						// Stepping back needs more than two cells, so dragging never shrinks the
						// path below the start and one more. The last cell's sprite is closed, it
						// leaves the path, and its trigger receives TriggerExit.
						BrickScript lastScript = m_DictBrickScript[lastPath];
						lastScript.CloseSprite();
						PathList.RemoveAt(PathList.Count-1);
						
						//通知
						GameObject g = GameObject.Find( "Path"+(int)lastPath.x+(int)lastPath.y );
						if( g != null && g.transform.FindChild( "Trigger(Clone)" ) != null )
						{
							GameObject trigger = g.transform.FindChild( "Trigger(Clone)" ).gameObject;
							trigger.SendMessage( "TriggerExit" );
						}
						// The new last cell goes through CheckAddPath to redraw its end cap;
						// result is false here, so it is not added again.
						newAddList.Add(checkWalk);
					}
					break;
				}
			}
		}//Walk through for loop

		if( newAddList.Count > 0 )
		{
			// The walkable cells are rebuilt below from the last cell handled.
			m_ListCanWalk.Clear();
			for( int i=0; i < newAddList.Count; ++i )
			{
				Vector2 newAdd = newAddList[i];
				if( result )
				{
					PathList.Add(newAdd);
					//通知
					GameObject g = GameObject.Find( "Path"+(int)newAdd.x+(int)newAdd.y );
					if( g != null && g.transform.FindChild( "Trigger(Clone)" ) != null )
					{
						GameObject trigger = g.transform.FindChild( "Trigger(Clone)" ).gameObject;
						trigger.SendMessage( "TriggerEnter" );
						//通知GameWorld做偵測
						GameObject g2 = GameObject.Find( "GameWorld" );
						GameController gameController = g2.GetComponent<GameController>();
						// Each newly entered cell with a Trigger child fires TriggerEnter, then
						// GameWorld's GameController runs its detection.
						gameController.TriggerEnterDetect();
					}
				}
				
				CheckAddPath(newAdd);			//檢查路徑，修改磚塊
			}

			ResetListCanWalk( newAddList[newAddList.Count-1] );		//NEW ADD
		}

		// Returns the path length, counting the start cell.
		return PathList.Count;
	}

	public bool ReleaseMouse()
	{
		// A path holding only the start cell is left as it is and reports false.
		if( PathList.Count > 1 )
		{

			BrickScript playerpos = m_DictBrickScript[PathList[PathList.Count-1]];

			if( playerpos.IsGoal )
			{
				// On the goal the path is kept and only the start brick's colour changes.
				BrickScript header = m_DictBrickScript[PathList[0]];
				header.ChangeColor();
				return true;
			}

			for( int i=0; i < PathList.Count; ++i )
			{
				Vector2 walk = PathList[i];
				//通知
				GameObject g = GameObject.Find( "Path"+walk.x+walk.y );
				if( g != null && g.transform.FindChild( "Trigger(Clone)" ) != null )
				{
					GameObject trigger = g.transform.FindChild( "Trigger(Clone)" ).gameObject;
					trigger.SendMessage( "TriggerExit" );
				}

				BrickScript walkScript = m_DictBrickScript[walk];
				if( walkScript )
					walkScript.CloseSprite();
			}
			// Resets to the state Initialized leaves: only the start cell, marked added, with its
			// open neighbours walkable.
			PathList.Clear();
			m_ListCanWalk.Clear();
			//Let's Begin It !!
			PathList.Add(m_BeginVector);
			BrickScript newAdd = m_DictBrickScript[m_BeginVector];
			newAdd.IsAdd = true;
			
			//New Add start~
			ResetListCanWalk( m_BeginVector );
		}
		return false;
	}

}
