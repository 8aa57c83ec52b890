/*
 * Names the prefab for one entry of a level's Obstacles.
 */
using System;
using UnityEngine;

[Serializable]
public class ObstacleData
{
    public GameObject perfabObstacle;
}
