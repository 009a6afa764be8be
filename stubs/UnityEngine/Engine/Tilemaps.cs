// Stand-in for UnityEngine's Grid and GridLayout and for UnityEngine.Tilemaps (Tilemap, Tile, TileBase,
// TilemapRenderer, TilemapCollider2D). A tilemap keeps its tiles per cell (copied by Instantiate, settable from a view
// through its "m_Cells" list); cell/world conversions use the tilemap's transform and the parent Grid's cell size.
// A TilemapCollider2D answers Physics2D queries with the cells whose tiles collide.
using System;
using System.Collections.Generic;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    public class GridLayout : Behaviour
    {
        internal GridLayout() { }

        internal Vector3 CellSize
        {
            get
            {
                var grid = this as Grid ?? GetComponentInParent<Grid>(true);
                return grid != null ? grid.m_CellSize : new Vector3(1f, 1f, 0f);
            }
        }

        static int Floor(float v, float size) { return (int)Math.Floor(size != 0f ? v / size : v); }

        /// <summary>
        /// Only a rectangular grid is handled here: the cell is the floor of the local position
        /// divided by the cell size. Unity's GridLayout also applies the cell gap, cell layout and
        /// cell swizzle, which this stub leaves out.
        /// </summary>
        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            var local = transform.InverseTransformPoint(worldPosition);
            var cs = CellSize;
            return new Vector3Int(Floor(local.x, cs.x), Floor(local.y, cs.y), Floor(local.z, cs.z));
        }

        internal Vector3 CellToLocal(Vector3 cell)
        {
            var cs = CellSize;
            return new Vector3(cell.x * cs.x, cell.y * cs.y, cell.z * cs.z);
        }
    }

    /// <summary>
    /// Unity's Grid exposes cellSize, cellGap, cellLayout and cellSwizzle as public properties.
    /// This stub keeps only an internal cell size, which defaults to 1x1x0.
    /// </summary>
    public sealed class Grid : GridLayout
    {
        internal Vector3 m_CellSize = new Vector3(1f, 1f, 0f);
        Grid() { }
    }
}

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject, IArtAsset
    {
    }

    public class Tile : TileBase
    {
        public enum ColliderType { None = 0, Sprite = 1, Grid = 2 }

        Sprite m_Sprite;
        ColliderType m_ColliderType = ColliderType.Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public ColliderType colliderType { get { return m_ColliderType; } set { m_ColliderType = value; } }
    }

    public sealed class Tilemap : GridLayout
    {
        /// <summary>One painted cell (its collider type is the tile's unless SetColliderType changed it).</summary>
        internal struct Cell
        {
            public Vector3Int position;
            public TileBase tile;
            public Color color;
            public int colliderOverride;   // 0: the tile's; else ColliderType + 1
        }

        internal List<Cell> m_Cells = new List<Cell>();
        Color m_Color = new Color(1f, 1f, 1f, 1f);
        [NonSerialized] Dictionary<Vector3Int, int> m_Index;
        [NonSerialized] bool m_Flat;    // every cell at z = 0

        Tilemap() { }

        Dictionary<Vector3Int, int> Index
        {
            get
            {
                if (m_Index == null || m_Index.Count != m_Cells.Count)
                {
                    m_Index = new Dictionary<Vector3Int, int>();
                    m_Flat = true;
                    for (int i = 0; i < m_Cells.Count; i++)
                    {
                        m_Index[m_Cells[i].position] = i;
                        if (m_Cells[i].position.z != 0) m_Flat = false;
                    }
                }
                return m_Index;
            }
        }

        internal bool Flat { get { return Index != null && m_Flat; } }

        internal bool TryGetCell(Vector3Int position, out Cell cell)
        {
            if (Index.TryGetValue(position, out int i)) { cell = m_Cells[i]; return true; }
            cell = default;
            return false;
        }

        public Color color { get { return m_Color; } set { m_Color = value; } }

        /// <summary>
        /// Every painted cell starts white here, and the tile's own color and flags are never read.
        /// Unity instead fills the cell from the tile's data, including a Tile's color.
        /// </summary>
        public void SetTile(Vector3Int position, TileBase tile)
        {
            var index = Index;
            if (index.TryGetValue(position, out int i))
            {
                if (tile == null)
                {
                    int last = m_Cells.Count - 1;
                    m_Cells[i] = m_Cells[last];
                    index[m_Cells[i].position] = i;
                    m_Cells.RemoveAt(last);
                    index.Remove(position);
                }
                else m_Cells[i] = new Cell { position = position, tile = tile, color = new Color(1f, 1f, 1f, 1f) };
                return;
            }
            if (tile == null) return;
            m_Cells.Add(new Cell { position = position, tile = tile, color = new Color(1f, 1f, 1f, 1f) });
            index[position] = m_Cells.Count - 1;
            if (position.z != 0) m_Flat = false;
        }

        public TileBase GetTile(Vector3Int position) { return TryGetCell(position, out var c) ? c.tile : null; }
        public bool HasTile(Vector3Int position) { return TryGetCell(position, out _); }
        public Sprite GetSprite(Vector3Int position) { return TryGetCell(position, out var c) ? (c.tile as Tile)?.sprite : null; }
        public Color GetColor(Vector3Int position) { return TryGetCell(position, out var c) ? c.color : new Color(0f, 0f, 0f, 0f); }

        public void ClearAllTiles()
        {
            m_Cells.Clear();
            m_Index = null;
        }

        public void SetColliderType(Vector3Int position, Tile.ColliderType colliderType)
        {
            if (!Index.TryGetValue(position, out int i)) return;
            var c = m_Cells[i];
            c.colliderOverride = (int)colliderType + 1;
            m_Cells[i] = c;
        }

        internal Tile.ColliderType ColliderTypeOf(Cell c)
        {
            if (c.colliderOverride > 0) return (Tile.ColliderType)(c.colliderOverride - 1);
            return c.tile is Tile t ? t.colliderType : Tile.ColliderType.None;
        }

        /// <summary>The smallest cell box holding every painted cell.</summary>
        public BoundsInt cellBounds
        {
            get
            {
                // The box is recomputed as the tightest fit around the painted cells on every
                // read, so it shrinks when tiles are removed and is a zero box for an empty map.
                // Unity's cellBounds only grows until CompressBounds is called.
                if (m_Cells.Count == 0) return new BoundsInt();
                var min = m_Cells[0].position;
                var max = min;
                foreach (var c in m_Cells)
                {
                    var p = c.position;
                    min = new Vector3Int(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                    max = new Vector3Int(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                }
                return new BoundsInt { position = min, size = new Vector3Int(max.x - min.x + 1, max.y - min.y + 1, max.z - min.z + 1) };
            }
        }

        public Vector3 GetCellCenterWorld(Vector3Int position)
        {
            var cs = CellSize;
            var local = CellToLocal(new Vector3(position.x, position.y, position.z));
            return transform.TransformPoint(new Vector3(local.x + cs.x * 0.5f, local.y + cs.y * 0.5f, local.z));
        }

        /// <summary>The local rectangle (center, size) of a cell's collider, or false when the cell does not collide.</summary>
        internal bool ColliderRect(Cell c, out Vector2 center, out Vector2 size)
        {
            var cs = CellSize;
            var local = CellToLocal(new Vector3(c.position.x, c.position.y, 0f));
            center = new Vector2(local.x + cs.x * 0.5f, local.y + cs.y * 0.5f);
            size = new Vector2(cs.x, cs.y);
            switch (ColliderTypeOf(c))
            {
                case Tile.ColliderType.Grid:
                    return true;
                case Tile.ColliderType.Sprite:
                    // the sprite's outline, approximated by its rect, placed at the cell center
                    var sprite = (c.tile as Tile)?.sprite;
                    if (sprite == null) return false;
                    var b = sprite.bounds;
                    center += new Vector2(b.center.x, b.center.y);
                    size = new Vector2(b.size.x, b.size.y);
                    return size.x > 0f && size.y > 0f;
                default:
                    return false;
            }
        }
    }

    public sealed class TilemapRenderer : Renderer
    {
        public enum Mode { Chunk = 0, Individual = 1 }

        Mode m_Mode;
        TilemapRenderer() { }

        public Mode mode { get { return m_Mode; } set { m_Mode = value; } }

        internal override Bounds LocalBounds
        {
            get
            {
                var map = GetComponent<Tilemap>();
                if (map == null || map.m_Cells.Count == 0) return new Bounds(Vector3.zero, Vector3.zero);
                var cb = map.cellBounds;
                var min = map.CellToLocal(new Vector3(cb.xMin, cb.yMin, 0f));
                var max = map.CellToLocal(new Vector3(cb.xMax, cb.yMax, 0f));
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public sealed class TilemapCollider2D : Collider2D
    {
        TilemapCollider2D() { }

        /// <summary>Unity rebuilds the collider from pending tile changes here; the shapes are always read from the tiles.</summary>
        public void ProcessTilemapChanges() { }

        internal override void GetShapes(List<Shape2D> shapes, Rect? region)
        {
            var map = GetComponent<Tilemap>();
            if (map == null || map.m_Cells.Count == 0) return;
            var t = transform;
            if (region.HasValue && !float.IsInfinity(region.Value.width) && region.Value.width < 1e6f && region.Value.height < 1e6f)
            {
                // the cells under the region (one cell of margin for sprite outlines larger than a cell)
                var r = region.Value;
                int x0 = int.MaxValue, y0 = int.MaxValue, x1 = int.MinValue, y1 = int.MinValue;
                foreach (var corner in new[] { new Vector3(r.xMin, r.yMin), new Vector3(r.xMax, r.yMin), new Vector3(r.xMin, r.yMax), new Vector3(r.xMax, r.yMax) })
                {
                    var cell = map.WorldToCell(corner);
                    x0 = Math.Min(x0, cell.x); y0 = Math.Min(y0, cell.y);
                    x1 = Math.Max(x1, cell.x); y1 = Math.Max(y1, cell.y);
                }
                long area = (long)(x1 - x0 + 3) * (y1 - y0 + 3);
                if (area <= map.m_Cells.Count && map.Flat)
                {
                    for (int x = x0 - 1; x <= x1 + 1; x++)
                        for (int y = y0 - 1; y <= y1 + 1; y++)
                            if (map.TryGetCell(new Vector3Int(x, y, 0), out var c)) Add(map, t, c, shapes);
                    return;
                }
                foreach (var c in map.m_Cells)
                    if (c.position.x >= x0 - 1 && c.position.x <= x1 + 1 && c.position.y >= y0 - 1 && c.position.y <= y1 + 1) Add(map, t, c, shapes);
                return;
            }
            foreach (var c in map.m_Cells) Add(map, t, c, shapes);
        }

        static void Add(Tilemap map, Transform t, Tilemap.Cell c, List<Shape2D> shapes)
        {
            if (map.ColliderRect(c, out var center, out var size)) shapes.Add(Shape2D.Polygon(Geometry.WorldRect(t, center, size)));
        }
    }
}
