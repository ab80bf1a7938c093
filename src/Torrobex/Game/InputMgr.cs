using UnityEngine;

namespace Torrobex.Game {
/// <summary>
/// One pointer from the first touch, else the mouse.
/// </summary>
public static class InputMgr
{
    public static Vector3 mousePosition
    {
        get
        {
            if (Input.touchCount > 0)
            {
                return Input.GetTouch(0).position;
            }
            return Input.mousePosition;
        }
    }

    public static bool GetMouseButtonDown(int button)
    {
        if (Input.touchCount > 0)
        {
            return Input.GetTouch(0).phase == TouchPhase.Began;
        }
        return Input.GetMouseButtonDown(button);
    }

    public static bool GetMouseButton(int button)
    {
        if (Input.touchCount > 0)
        {
            TouchPhase phase = Input.GetTouch(0).phase;
            return phase != TouchPhase.Ended && phase != TouchPhase.Canceled;
        }
        return Input.GetMouseButton(button);
    }

    public static bool GetMouseButtonUp(int button)
    {
        if (Input.touchCount > 0)
        {
            TouchPhase phase = Input.GetTouch(0).phase;
            return phase == TouchPhase.Ended || phase == TouchPhase.Canceled;
        }
        return Input.GetMouseButtonUp(button);
    }
}
}
