using System;
using UnityEngine;

/// <summary>
/// An empty wall (a wall with a gap) put in at slot wallPosNum.
/// </summary>
[Serializable]
public struct EmtpyWallData
{
    public int wallPosNum;
    public GameObject prefabEmptyWall;
}
