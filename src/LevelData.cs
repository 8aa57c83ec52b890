using System;
using UnityEngine;

/// <summary>
/// One level's walls, obstacles and colours, as GameManager's levelsData holds them.
/// </summary>
[Serializable]
public class LevelData
{
    /// <summary>
    /// The level uses from MinWalls to MaxWalls - 1 of its MaxWalls pooled walls.
    /// </summary>
    public int MinWalls;
    public int MaxWalls;
    public GameObject prefabWall;
    public EmtpyWallData[] emptyWalls;
    public LevelZone[] levelZones;
    // The level's own start walls; null keeps the scene's.
    public Transform startingWalls;
    public ObstacleData[] Obstacles;
    public Color WallColor1;
    public Color WallColor2;
}
