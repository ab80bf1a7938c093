/*
 * Carries a map level number and whether that level is locked.
 */
using UnityEngine;

public class MapButtonClickArgs
{
    public int level;
    public bool isLocked;
}
