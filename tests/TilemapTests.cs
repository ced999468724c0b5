/*
 * Checks the tilemap helpers that measure the cells holding tiles and then redraw tiles shifted so
 * the lower-left corner of the bounds lands at the origin. The constructor gives each test a fresh
 * tilemap and tile.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class TilemapTests : WorldTest
{
    readonly Tilemap mMap;
    readonly Tile mTile;

    public TilemapTests()
    {
        mMap = new GameObject("Map").AddComponent<Tilemap>();
        mTile = ScriptableObject.CreateInstance<Tile>();
    }

    [Fact]
    public void CalcBounds_CoversUsedCells_ApplyTilesShiftLb_MovesThemToTheOrigin()
    {
        mMap.SetTile(new Vector3Int(-2, 1, 0), mTile);
        mMap.SetTile(new Vector3Int(3, 4, 0), mTile);
        var rect = SoldanexTilemap.CalcBounds(mMap);
        Assert.Equal(new Veci2(-2, 1), rect.Min);
        // Max is exclusive: the tile at (3,4) gives a max of (4,5).
        Assert.Equal(new Veci2(4, 5), rect.Max);

        // The shift subtracts min (-2,1), so (-2,1) moves to (0,0) and (3,4) moves to (5,3), and
        // the old cells are cleared.
        SoldanexTilemap.ApplyTilesShiftLb(mMap, new List<Veci2> { new Veci2(-2, 1), new Veci2(3, 4) }, rect, mTile);
        Assert.Same(mTile, mMap.GetTile(new Vector3Int(0, 0, 0)));
        Assert.Same(mTile, mMap.GetTile(new Vector3Int(5, 3, 0)));
        Assert.Null(mMap.GetTile(new Vector3Int(-2, 1, 0)));
    }

    [Fact]
    public void CalcBounds_IgnoresRemovedCellsAndIsZeroWhenEmpty_ListFormAppliesEachTile()
    {
        mMap.SetTile(new Vector3Int(0, 0, 0), mTile);
        mMap.SetTile(new Vector3Int(6, 6, 0), mTile);
        mMap.SetTile(new Vector3Int(6, 6, 0), null); // cellBounds keeps the removed cell
        SoldanexTilemap.CalcBounds(out var min, out var max, mMap);
        // Only (0,0) still holds a tile, so the bounds run from zero to one and do not reach
        // (6,6).
        Assert.Equal((Veci2.zero, Veci2.one), (min, max));

        mMap.SetTile(new Vector3Int(0, 0, 0), null);
        SoldanexTilemap.CalcBounds(out min, out max, mMap);
        // With no tiles left, both corners are zero.
        Assert.Equal((Veci2.zero, Veci2.zero), (min, max));

        var other = ScriptableObject.CreateInstance<Tile>();
        // The list form pairs each position with the tile at the same index; min (2,3) moves (2,3)
        // to (0,0) and (4,3) to (2,0).
        SoldanexTilemap.ApplyTilesShiftLb(mMap, new List<Veci2> { new Veci2(2, 3), new Veci2(4, 3) },
            new Recti(new Veci2(2, 3), new Veci2(5, 4)), new List<TileBase> { mTile, other });
        Assert.Same(mTile, mMap.GetTile(new Vector3Int(0, 0, 0)));
        Assert.Same(other, mMap.GetTile(new Vector3Int(2, 0, 0)));
    }
}
