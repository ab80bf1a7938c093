using UnityEngine;

/// <summary>
/// Marks an object made by Bubble.Create that takes no grid cell; Layout removes it once the well
/// lowers past it.
/// </summary>
public class BounceLine : MonoBehaviour
{
}
