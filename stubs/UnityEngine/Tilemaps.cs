// A plain stand-in for the Unity engine: tilemaps with cells of size 1, and their collider.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Tilemaps
{
    // A named tile asset.
    public class TileBase : Object
    {
    }

    public class Tilemap : Component
    {
        private readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();

        internal IEnumerable<Vector3Int> Cells => tiles.Keys;

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null)
            {
                tiles.Remove(position);
            }
            else
            {
                tiles[position] = tile;
            }
        }

        public TileBase GetTile(Vector3Int position) => tiles.TryGetValue(position, out TileBase tile) ? tile : null;

        public bool HasTile(Vector3Int position) => tiles.ContainsKey(position);

        public void ClearAllTiles() => tiles.Clear();

        // Covers every tile; xMax and yMax are exclusive, z runs 0..1.
        public BoundsInt cellBounds
        {
            get
            {
                // Worked out from the tiles on each read, so it shrinks when tiles go; Unity's
                // bounds shrink only on CompressBounds.
                if (tiles.Count == 0)
                {
                    return new BoundsInt(new Vector3Int(0, 0, 0), new Vector3Int(0, 0, 1));
                }
                int xMin = tiles.Keys.Min(p => p.x);
                int yMin = tiles.Keys.Min(p => p.y);
                return new BoundsInt(new Vector3Int(xMin, yMin, 0), new Vector3Int(tiles.Keys.Max(p => p.x) + 1 - xMin, tiles.Keys.Max(p => p.y) + 1 - yMin, 1));
            }
        }

        /// <summary>
        /// A cell is one unit here; Unity also applies the grid's cell size and the transform's
        /// rotation and scale.
        /// </summary>
        public Vector3 CellToWorld(Vector3Int cell) => transform.position + new Vector3(cell.x, cell.y, cell.z);

        public Vector3Int WorldToCell(Vector3 world)
        {
            Vector3 local = world - transform.position;
            return new Vector3Int(Mathf.FloorToInt(local.x), Mathf.FloorToInt(local.y), Mathf.FloorToInt(local.z));
        }

        public Vector3 GetCellCenterWorld(Vector3Int cell) => CellToWorld(cell) + new Vector3(0.5f, 0.5f, 0);
    }

    // A unit box for each tile of the Tilemap on the same object.
    public class TilemapCollider2D : Collider2D
    {
        internal override IEnumerable<Box> Boxes()
        {
            Tilemap tilemap = GetComponent<Tilemap>();
            if (tilemap == null)
            {
                yield break;
            }
            foreach (Vector3Int cell in tilemap.Cells.ToList())
            {
                Vector3 corner = tilemap.CellToWorld(cell);
                yield return new Box(corner.x, corner.y, corner.x + 1, corner.y + 1);
            }
        }
    }
}
