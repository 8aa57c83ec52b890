using System;
using UnityEngine;

/// <summary>
/// A zone from slot wallPosNum: its head wall, then zoneLen plain walls in zoneWallColor, turning
/// together as one section.
/// </summary>
[Serializable]
public struct LevelZone
{
    public int wallPosNum;
    public GameObject prefabEmptyWall;
    public int zoneLen;
    public Color zoneWallColor;
}
