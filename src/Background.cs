/*
 * Builds a grid of clones of one location's tile prefab, large enough to cover the camera view,
 * and keeps it scrolling behind the world camera. Restart picks the prefab for the current level,
 * rebuilds the grid only when that pick changes, and places it at once. Update then places it
 * again every frame. Init hides the prefabs themselves, so only the clones are seen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Background : SingletonBehaviour<Background>
{
    // One tile prefab per location; its sprite collection holds "<collection name>Tile".
    public BackgroundTile[] TilePrefabs;

    /// <summary>
    /// Stays -1 until the first Restart, so UpdatePosition places nothing while no grid exists and
    /// the tile size is still zero.
    /// </summary>
    [NonSerialized]
    private int _tileIndex = -1;
    [NonSerialized]
    private Vector2Int _tileSize;
    [NonSerialized]
    private readonly List<BackgroundTile> _tiles = new List<BackgroundTile>();

    public int TileIndex
    {
        get { return _tileIndex; }
    }

    public void Init()
    {
        foreach (var prefab in TilePrefabs)
        {
            prefab.gameObject.SetActive(false);
        }
    }

    public void Restart()
    {
        var levelIndex = Game.Player.LevelIndex;
        var backTileIndexes = World.Levels[levelIndex].BackTileIndexes;
        // The level's first back tile index wins; only a level without one falls back to its level
        // set's location.
        var tileIndex = backTileIndexes.IsNullOrEmpty()
            ? Consts.LevelSet.GetByLevel(levelIndex).LocationIndex
            : backTileIndexes[0];

        if (tileIndex != _tileIndex)
        {
            _tileIndex = tileIndex;
            CreateTiles(TilePrefabs[tileIndex]);
        }

        UpdatePosition();
    }

    private void CreateTiles(BackgroundTile prefab)
    {
        foreach (var tile in _tiles)
        {
            Destroy(tile.gameObject);
        }
        _tiles.Clear();

        _tileSize = prefab.Size;
        // Integer division plus two spare tiles, because the grid is shifted left and down by up
        // to one tile. A 1000-wide view with 256-wide tiles gets 3 + 2 = 5 columns.
        var columns = WorldCamera.Width / _tileSize.x + 2;
        var rows = WorldCamera.Height / _tileSize.y + 2;

        for (var i = 0; i < columns; i++)
        {
            for (var j = 0; j < rows; j++)
            {
                var tile = (BackgroundTile)Instantiate(prefab);
                tile.transform.parent = transform;
                tile.transform.ReplaceXYLocal(i * _tileSize.x, j * _tileSize.y);
                tile.gameObject.SetActive(true);
                _tiles.Add(tile);
            }
        }
    }

    private void Update()
    {
        UpdatePosition();
    }

    // The tiles follow the world camera and scroll at SpeedFromWorld of its speed (parallax).
    private void UpdatePosition()
    {
        if (_tileIndex < 0)
        {
            return;
        }

        var pos = transform.position;
        var camPos = World.Instance.Camera.position;
        // The offset wraps at the tile width, so the grid never sits more than one tile left of
        // the camera, and a shift by exactly one tile looks the same.
        pos.x = camPos.x - Mathf.Repeat(camPos.x * Consts.Background.SpeedFromWorld, _tileSize.x);
        pos.y = camPos.y - Mathf.Repeat(camPos.y * Consts.Background.SpeedFromWorld, _tileSize.y);
        transform.position = pos;
    }
}
