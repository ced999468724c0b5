// Stand-in for UnityEngine.Tilemaps (Tilemap, TileBase, Tile) (Unity package): tiles kept by cell, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public partial class TileBase : ScriptableObject { }

    public partial class Tile : TileBase { }

    /// <summary>
    /// Tiles by cell. cellBounds grows to take in every cell set (removing a tile does not shrink it);
    /// ClearAllTiles empties it.
    /// </summary>
    public partial class Tilemap : Behaviour
    {
        Dictionary<Vector3Int, TileBase> m_Tiles = new Dictionary<Vector3Int, TileBase>();
        Vector3Int m_Min, m_Max; // max exclusive

        public BoundsInt cellBounds => new BoundsInt(m_Min, m_Max - m_Min);

        public TileBase GetTile(Vector3Int position) => m_Tiles.TryGetValue(position, out var t) ? t : null;

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null) { m_Tiles.Remove(position); return; }
            if (m_Min == m_Max) { m_Min = position; m_Max = position + Vector3Int.one; }
            else
            {
                var p = position;
                m_Min = new Vector3Int(System.Math.Min(m_Min.x, p.x), System.Math.Min(m_Min.y, p.y), System.Math.Min(m_Min.z, p.z));
                m_Max = new Vector3Int(System.Math.Max(m_Max.x, p.x + 1), System.Math.Max(m_Max.y, p.y + 1), System.Math.Max(m_Max.z, p.z + 1));
            }
            m_Tiles[position] = tile;
        }

        public void ClearAllTiles()
        {
            m_Tiles.Clear();
            m_Min = m_Max = Vector3Int.zero;
        }
    }
}
