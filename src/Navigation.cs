/*
 * Grid A* pathfinding for a walker that can also jump. NavWorld holds a flat int array of per-cell
 * bit flags, indexed x + y*width. It converts world positions to cells and generates successor
 * cells, jump targets included. Search runs A* over those successors using static open and closed
 * lists, then links the winning parent chain forward through Node.Next. Node is both search record
 * and singly linked path element, compared by cell coordinates only. Each NavWorld constructor
 * sets the static Node.CellSize and derives the jump ranges, so a NavWorld must exist before
 * searching.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FarseerPhysics.Collision;
using Microsoft.Xna.Framework;

public static class Navigation {
	/// <summary>
	/// kPathFound comes with a path, kPathIncomplete means the open list ran dry, and kNoPath is
	/// left when start and goal share a cell.
	/// </summary>
	public enum PathingResult : int { kPathFound=0, kPathIncomplete, kNoPath };

	public class Node {
		public Node Next { get; private set; }

		/// <summary>
		/// Set only through the five-argument constructor; DrawGizmos paints such nodes red.
		/// </summary>
		bool _INSERTED					= false;
		public Node _parent;
		/// <summary>
		/// _g holds the single step cost when a successor is created, and Search overwrites it with
		/// the accumulated cost from the start.
		/// </summary>
		public float _g,_h;
		public int _x, _y;
		public bool _jump;

		public Node(int x, int y, int g, bool jump) { _x = x; _y = y; _g = g; _jump = jump; }
		public Node(int x, int y, int g, bool jump, bool inserted) { _x = x; _y = y; _g = g; _jump = jump; _INSERTED = inserted; }

		/// <summary>
		/// Delegates to operator==, so two distinct Node objects on the same cell are equal; the
		/// open and closed lookups in Search rely on this.
		/// </summary>
		public override bool Equals(object obj) {
			if(obj is Node) {
				return (Node)obj == this;
			}

			return false;
		}

		/// <summary>
		/// Consistent with equality because it uses only the coordinates; distinct cells can
		/// collide, e.g. (1,2) and (2,1) both hash to 3.
		/// </summary>
		public override int GetHashCode() { return _x ^ _y; }
		public override string ToString() { return string.Format("({0},{1}) {2}+{3}={4}", _x,_y, _g,_h,Cost); }
		public bool Contains(FVector2 p) {
			FVector2 min = new FVector2((float)_x * CellSize,(float)_y * CellSize);
			FVector2 max = min + new FVector2(CellSize,CellSize);

            // AABB here is Farseer's axis-aligned box spanning exactly one cell.
            return new AABB(min, max).Contains(ref p);
		}

		int LengthInternal() {
			int len = 1;
			Node n = Next;
			while(!object.ReferenceEquals(n,null)) {
				len++;
				n = n.Next;
			}

			return len;
		}

		/// <summary>
		/// Splices appendee directly after this node, keeping the rest of the chain behind it.
		/// </summary>
		public void Append(Node appendee) {
			appendee.Next = this.Next;
			this.Next = appendee;
		}

		/// <summary>
		/// Walks ahead links first, so ahead 0 inserts right after this node.
		/// </summary>
		public void Append(int ahead, Node appendee) {
			Node n = this;
			for(int i = 0; i < ahead; i++) {
				n = n.Next;
			}

			n.Append(appendee);
		}

		public static int Length(Node n) {
			if(!object.ReferenceEquals(n,null)) {
				return n.LengthInternal();
			}

			return 0;
		}

		/// <param name="p">The path to be limited</param>
		/// <param name="length">Numbers of cells to keep</param>
		public static void LimitTo(Node p, int length) {
			int i = 0;
			for(; i < length && !object.ReferenceEquals(p,null); p = p.Next)
				++i;

			if(!object.ReferenceEquals(p,null)) {
				p.Next = null;
			}
		}

		public float Cost { get { return _g + _h; } }

		public static float CellSize { get; set; }

		/// <summary>
		/// Centre of the cell in world units, unlike Contains, which uses the cell's lower corner
		/// as min.
		/// </summary>
		public FVector2 Position { get { return new FVector2(_x*CellSize + CellSize*0.5f, _y*CellSize + CellSize*0.5f); } }

        /// <summary>
        /// Search returns the goal node with only _parent links; this walks back to the start,
        /// setting each parent's Next to its child, and returns the start. For goal C with C→B→A
        /// parents, the result is A→B→C.
        /// </summary>
        public static Node Bidirection(Node path) {
			Node parent = path._parent;
			while(!object.ReferenceEquals(parent,null)) {
				parent.Next = path;
				path = parent;
				parent = path._parent;
			}

			return path;
		}

		public static void DrawGizmos(Node n, bool bigger, Color col) {
			if(object.ReferenceEquals(n, null)) return;

			// Starts at the second node, so the first node of the path is never drawn.
			Node k = n.Next;
			float gray = 1.0f;
			// When bigger is set, each drawn cube is 1% larger than the previous one, so later
			// path cells stand out.
			float rate = bigger ? 1.01f : 1.0f;

			while(!object.ReferenceEquals(k,null)) {
				Gizmos.color = col;
				
				if(k._INSERTED)
					Gizmos.color = Color.red;

				Gizmos.DrawWireCube(new Vector3(k._x*CellSize + CellSize*0.5f, k._y*CellSize + CellSize*0.5f, 10.0f), Vector3.one * CellSize * 0.5f * gray);

				k = k.Next;
				gray *= rate;
			}
		}

		public static bool operator==(Node a, Node b) { return object.ReferenceEquals(a, b) || !object.ReferenceEquals(a, null) && !object.ReferenceEquals(b, null) && a._x == b._x && a._y == b._y; }
		public static bool operator!=(Node a, Node b) { return !(a == b); }
	}

	/// <summary>
	/// Shared by every Search call and cleared at its start; _open is kept sorted by Cost, lowest
	/// first.
	/// </summary>
	private static List<Node> _open;
	private static List<Node> _closed;
	
	static Navigation() {
		_open	= new List<Node>();
		_closed = new List<Node>();
	}

	static int JumpHeightInCells() {
		// Scales the tuned jump height by 0.1 into world units, converts it to cells, subtracts
		// one and clamps at zero before truncating.
		return (int)Mathf.Max(0.0f, (Tuning.Instance.Player_JumpHeight * 0.1f) / Node.CellSize - 1);
	}

	static void Reset() {
		_open.Clear();
		_closed.Clear();
	}

	public static Node Search(FVector2 start, FVector2 end, NavWorld navWorld, out PathingResult ePathResult) {
		ePathResult = PathingResult.kNoPath;
        // Clears only the jump points kept for drawing; the grid itself is not touched.
        navWorld.Reset();

		int ex, ey;
		navWorld.Cell(start, out ex, out ey);

		int ox, oy;
		navWorld.Cell(end, out ox, out oy);

		// Start and goal in one cell give null with kNoPath.
		if(ex == ox && oy == ey) {
			return null;
		}

		Reset();

		Node p = new Node(ex,ey,0,false);
		_open.Add(p);

		while(_open.Count > 0) {
			p = _open[0];
			_open.RemoveAt(0);
			_closed.Add(p);
	
			int dx = Mathf.Abs(ox - p._x);
			int dy = Mathf.Abs(oy - p._y);

			// Goal test is loose: any cell within 1 column and 2 rows of the goal counts as
			// reached.
			if(dx < 2 && dy < 3) {
				ePathResult = PathingResult.kPathFound;
				return Node.Bidirection(p);
			}
		
			List<Node> succ = navWorld.Successors(p);
			foreach(Node succNode in succ) {
				// Closed cells are skipped, matched by coordinates rather than by reference.
				if(!_closed.Exists(delegate(Node n) { return n == succNode; })) {
					float g = p._g + succNode._g;
					float h = navWorld.HCost(succNode._x, succNode._y, ox, oy);

					// Each successor is a fresh Node, so an existing open entry for the same cell
					// is found by coordinates and only relinked when the new g is lower.
					Node openNode = _open.Find(delegate(Node n) { return n == succNode; });
					if(object.ReferenceEquals(openNode, null)) {
						succNode._g = g;
						succNode._h = h;
						succNode._parent = p;

						_open.Add(succNode);
						// Re-sorting after each change keeps the cheapest node at index 0 for the
						// next pop.
						_open.Sort(delegate(Node a, Node b) { return a.Cost.CompareTo(b.Cost); });
					} else if(g < openNode._g) {
						openNode._parent = p;
						openNode._g = g;
						_open.Sort(delegate(Node a, Node b) { return a.Cost.CompareTo(b.Cost); });
					}
				}
			}
		}

		// Reached only after the whole reachable region has been expanded without meeting the goal
		// test.
		ePathResult = PathingResult.kPathIncomplete;
		return null;
	}

	static void DumpOpen() {
		UnityEngine.Debug.Log("Open: ");
		foreach(Node n in _open)
			UnityEngine.Debug.Log("o: " + n);
	}

	public class NavWorld {
		public const int cCellFree				= 0;
		/// <summary>
		/// Flags combine bitwise in one int per cell; a cell equal to cCellFree has no flag at all.
		/// </summary>
		public const int cCellTerrainBlocked	= 1 << 1;	// 2
		public const int cCellStaticBlocked		= 1 << 2;   // 4
		public const int cCellWalkable			= 1 << 3;	// 8

		int _dx, _dy;
		float _cdim;
		int[] _cells;

		/// <summary>
		/// Records every jump node produced since the last Reset, only for DrawGizmos.
		/// </summary>
		List<Node>JUMPPOINTS = new List<Node>();

		public NavWorld(int x, int y, float cdim) {
			_dx = x;
			_dy = y;
			_cdim = cdim;
			_cells = new int[_dx*_dy];

			// CellSize is static, so the most recently built NavWorld sets it for all nodes.
			Node.CellSize = cdim;
			Navigation.InitJumpCellDistances();
		}

		public NavWorld(int[] cells, int x, int y, float dim) {
			_dx = x;
			_dy = y;
			_cdim = dim;
			_cells = cells;
			Node.CellSize = _cdim;
		    InitJumpCellDistances();
		}

		/// <summary>
		/// Columns are x offset, y offset, step cost, and whether the target must be walkable. The
		/// four moves with y offset 0 or +1 need walkability; the two with y offset −1 cost 24 and
		/// do not.
		/// </summary>
		static int[,] _successorDirs = new int[,] {
			{	-1,		0,		10,			1},
			{	-1,		1,		14,			1},
			{	 1,		1,		14,			1},
			{	 1,		0,		10,			1},
			{	 1,	   -1,		24,			0},
			{	-1,	   -1,		24,			0},
		};

		public void Reset(){
			JUMPPOINTS.Clear();
		}

		/// <summary>
		/// Only y is bounds-checked; x must already be in range.
		/// </summary>
		public void SetCell(int x, int y, int mask) { if(y < _dy) _cells[x + y * _dx] |= mask; }
		public void ClearCell(int x, int y, int mask) { if(y < _dy) _cells[x + y * _dx] &= ~mask; }

		public void Cell(FVector2 p, out int x, out int y) {
			x = Mathf.FloorToInt(p.X / _cdim);
			y = Mathf.FloorToInt(p.Y / _cdim);
		}

		public int Width { get { return _dx; } }
		public int Height { get { return _dy; } }

		const int halfSpanX = 5;
		const int halfSpanY = 4;
		const int spanX = halfSpanX*2+1;
		const int spanY = halfSpanY*2+1;

		/// <summary>
		/// Scans a window around n for walkable cells that are ledge edges (clear neighbour on the
		/// side facing away from n). Far cells qualify when distX is over 3 but within
		/// JumpCellsHorizontalMax, near ones when distX and distY are both under 3. For n at
		/// (20,10) unclamped, the window is columns 15–25, rows 9–13. distX is measured from column
		/// 20, distY from row 13.
		/// </summary>
		List<Node> JumpPointsFrom(Node n) {
		    int minX = Mathf.Max(n._x - halfSpanX, 1);
		    int maxX = Mathf.Min(minX + spanX, Width - 1);
		    int minY = Mathf.Max(n._y - 1, 0);
		    int maxY = Mathf.Min(minY + halfSpanY + 1, Height);
		    List<Node> list = new List<Node>();
		    for (int i = minY; i < maxY; i++) {
            	int distY = Mathf.Abs(minY + halfSpanY - i);
		        for (int j = minX; j < maxX; j++) {
		            int distX = Mathf.Abs(minX + halfSpanX - j);
		            if ((((distX > 3) && (distX <= Navigation.JumpCellsHorizontalMax)) || ((distY < 3) && (distX < 3))) && (this.IsCell(j, i, 8))) {
		                if ((this.IsCellClear(j - 1, i) && (j > n._x))) {
		                    // Jump nodes start with g 0, so a jump adds no step cost in Search.
		                    list.Add(new Node(j, i, 0, true));
		                }
		                else if (this.IsCellClear(j + 1, i) && (j < n._x)) {
		                    list.Add(new Node(j, i, 0, true));
		                }
		                
		            }
		        }
		    }

		    return list;
		}

		FVector2 CellPos(int x, int y) {
			 return new FVector2((float)x*Node.CellSize + Node.CellSize*0.5f, (float)y*Node.CellSize - Node.CellSize*0.5f);
		}

		/// <summary>
		/// True when any bit of mask is set in the cell.
		/// </summary>
		bool IsCell(int x, int y, int mask) { return !((_cells[x + y * _dx] & mask) == cCellFree); }
		bool IsCellClear(int x, int y) { return _cells[x + y * _dx] == cCellFree; }
		bool IsCellInBounds(int x,int y) { return x >= 0 && x < _dx && y >= 0 && y < _dy; }

		public bool IsCellClearChecked(int x, int y) {
			if(IsCellInBounds(x,y)) {
				return IsCellClear(x,y);
			}

			// Out-of-bounds cells count as clear.
			return true;
		}

		public int[] NavCells { get { return _cells; } }

		/// <summary>
		/// Clears terrain and walkable flags for cells whose sample point lies strictly inside the
		/// circle. A cleared cell becomes walkable again when the cell below it is static- or
		/// terrain-blocked.
		/// </summary>
		public void Clear(FVector2 c, float r) {
			float rsq = r * r;
			FVector2 min = new FVector2(c.X - r, c.Y - r);
			FVector2 max = new FVector2(c.X + r, c.Y + r);
			int minx = ToCellMin(min.X, _dx);
			int miny = ToCellMin(min.Y, _dy);
			int maxx = ToCellMax(max.X, _dx);
			int maxy = ToCellMax(max.Y, _dy);
			for(int y = miny; y < maxy; ++y) {
				FVector2 p;
				p.Y = y * Node.CellSize - Node.CellSize * 0.5f;
				for(int x = minx; x < maxx; ++x) {
					p.X = x * Node.CellSize - Node.CellSize * 0.5f;
					if(FVector2.DistanceSquared(p, c) < rsq) {
						ClearCell(x, y, cCellTerrainBlocked | cCellWalkable);
						if(y > 0 && IsCell(x,y-1,cCellStaticBlocked | cCellTerrainBlocked)) {
							SetCell(x,y,cCellWalkable);
						}
					}

				}
			}
		}

		/// <summary>
		/// Clamps to [0, num-1]; with CellSize 1, −3.2 gives 0.
		/// </summary>
		public int ToCellMin(float f, int num) { return Mathf.Min(Mathf.Max(0, Mathf.FloorToInt(f / Node.CellSize)), num-1); }
		/// <summary>
		/// Clamps to [0, num] for use as an exclusive upper bound; with CellSize 1 and num 10, 12.5
		/// gives 10.
		/// </summary>
		public int ToCellMax(float f, int num) { return Mathf.Max(0,Mathf.Min(Mathf.CeilToInt(f / Node.CellSize),num)); }

		public FVector2 ToWorld(int x, int y) { return new FVector2((float)x * Node.CellSize + (Node.CellSize * 0.5f), (float)y*Node.CellSize + (Node.CellSize*0.5f)); }
		public void ToCell(FVector2 p, out int x, out int y) {
			x = Mathf.FloorToInt(p.X / Node.CellSize);
			y = Mathf.FloorToInt(p.Y / Node.CellSize);
		}

		public bool FreeAccessiblePosition(FVector2 p, FVector2 min, FVector2 max, out FVector2 pos) {
			int minx = ToCellMin(min.X, _dx);
			int miny = ToCellMin(min.Y, _dy);
			int maxx = ToCellMax(max.X, _dx);
			int maxy = ToCellMax(max.Y, _dy);

			// Up to five random cells in the box; from each, scans down up to 15 rows for the
			// first walkable cell. Row 0 is never reached, because the scan stops at yy <= 0.
			for(int i = 0; i < 5; ++i) {
				// The integer Range overload excludes maxx, matching ToCellMax's exclusive bound.
				int x = UnityEngine.Random.Range(minx,maxx);
				int y = UnityEngine.Random.Range(miny,maxy);

				for(int j = 0; j < 15; ++j) {
					int yy = y - j;
					if(yy <= 0) break;
					if(IsCell(x,yy,cCellWalkable)) {
						pos = ToWorld(x,yy);
						return true;
					}
				}

				
			}

			pos = FVector2.Zero;

			Debug.Log(string.Format("Failed to find a place to flee using p={0}, min={1}, max={2}", p, min, max));
			return false;
		}

		public List<Node> Successors(Node n) {
			List<Node> nodeList = new List<Node>();
			for(int i= 0; i < _successorDirs.GetLength(0); i++) {
				int dx = n._x + _successorDirs[i,0];
				int dy = n._y + _successorDirs[i,1];
				
				if(dx < 0 || dx > (_dx-1) || dy < 0 || dy > (_dy-1)) {
					continue;
				}

				int cell = _cells[dx + dy * _dx];
				if(!IsCell(dx, dy, cCellTerrainBlocked | cCellStaticBlocked)) {
					bool walkable = (cell & cCellWalkable) != cCellFree;
					if(_successorDirs[i,3] == 1 && !walkable) {
						continue;
					}

					int g = _successorDirs[i,2];
					nodeList.Add(new Node(dx,dy,g,false));
				}
			}

			//Insert Jumpable Nodes
			if(n._x >= 0 && n._x < _dx && n._y >= 0 && n._y < _dy) {
				if (!IsCellClear(n._x, n._y)) {

					List<Node> jumps = JumpPointsFrom(n);
					JUMPPOINTS.AddRange(jumps);

					nodeList.AddRange(jumps);

				}
			}

			return nodeList;
		}

		public void DrawGizmos() {
			float cellsize = Node.CellSize;
			for(int h = 0; h < _dy; h++) {
				for(int w = 0; w < _dx; w++) {
					int x = _cells[w + h*_dx];
					if(x == cCellFree) continue;
		
					// The tests run in order, so walkable wins over the blocked flags; static and
					// terrain together draw magenta.
					if((x & (1 << 3)) != 0) {
						Gizmos.color = Color.cyan;
					} else if((x & (1 << 1)) != 0 && (x & (1 << 2))!=0) {
						Gizmos.color = Color.magenta;
					} else if((x & (1 << 1)) != 0) {
						Gizmos.color = Color.green;
					} else if((x & (1 << 2)) != 0) {
						Gizmos.color = Color.red;
					}

					
					
					
					Gizmos.DrawWireCube(new Vector3(w*cellsize + cellsize*0.5f, h*cellsize + cellsize*0.5f, 10.0f), Vector3.one * Node.CellSize);
				}
			}

			
			

			Gizmos.color = new Color(1,0.5f,0);
			foreach(Node n in JUMPPOINTS) {
				Gizmos.DrawWireCube(new Vector3(n._x*cellsize + cellsize * 0.5f, n._y*cellsize + cellsize*0.5f, 10), Vector3.one * Node.CellSize * 0.8f);
			}
		
		}

		public int HCost(int sx, int sy, int ex, int ey) {
			// Manhattan distance scaled by 10, the cost of one straight step, so (0,0) to (3,4)
			// gives 70.
			return (Mathf.Abs(ex - sx) + Mathf.Abs(ey - sy)) * 10;

		}
	}

	public static float JumpHorizontalMax { get; private set; }
	public static float JumpVerticalMax { get; private set; }
	public static int JumpCellsHorizontalMax { get; private set; }
	public static int JumpCellsVerticalMax { get; private set; }
	

	public static void InitJumpCellDistances() {
		//Convert jump height to cell distance
		float cell = LevelData.Instance.CellDim;
		// Farseer gravity points along negative Y, so negation gives a positive magnitude.
		float grav = -FSWorldComponent.PhysicsWorld.Gravity.Y;
	    float runSpeed = Tuning.Instance.Player_RunSpeed;
		float yJumpImpulse = Misc.JumpSpeedRequiredToAttainHeight(Tuning.Instance.Player_JumpHeight * 0.1f, grav);

		// Treats the jump as a projectile: vertical launch speed from the jump height, horizontal
		// speed equal to the run speed, theta the launch angle.
		float yDotX = Mathf.Sqrt((yJumpImpulse*yJumpImpulse) + (runSpeed*runSpeed));
		float theta = Mathf.Atan(yJumpImpulse / runSpeed);

		float cosTheta = Mathf.Cos(theta);

		// Standard projectile range, v² sin 2θ / g.
		JumpHorizontalMax = ((yDotX*yDotX*Mathf.Sin(2.0f*theta)) / (grav));

		float xh = (JumpHorizontalMax) * 0.5f;
		// Trajectory height x tanθ − g x² / (2 v² cos²θ) at half the range, which is the apex.
		JumpVerticalMax = xh * (yJumpImpulse/runSpeed) - grav*xh*xh/(2.0f*(yDotX*yDotX*cosTheta*cosTheta));

		// Cell counts round up and use the unreduced range; the quarter-cell pull-down below
		// affects only JumpHorizontalMax.
		JumpCellsHorizontalMax = Mathf.CeilToInt(JumpHorizontalMax / cell);
		JumpCellsVerticalMax = Mathf.CeilToInt(JumpVerticalMax / cell);

		//Pull down a little, tweaking
		JumpHorizontalMax = JumpHorizontalMax - cell * 0.25f;
		EB.Debug.Log("cell jumps : " + JumpCellsHorizontalMax + " " + JumpCellsVerticalMax);

	}
}
