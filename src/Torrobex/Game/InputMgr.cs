using UnityEngine;

namespace Torrobex.Game {
/// <summary>
/// The pointer the game reads: the mouse, which Unity also drives from the first touch.
/// </summary>
public static class InputMgr
{
    public static Vector3 mousePosition
    {
        get { return Input.mousePosition; }
    }

    public static bool GetMouseButtonDown(int button)
    {
        return Input.GetMouseButtonDown(button);
    }

    public static bool GetMouseButton(int button)
    {
        return Input.GetMouseButton(button);
    }

    public static bool GetMouseButtonUp(int button)
    {
        return Input.GetMouseButtonUp(button);
    }
}
}
