using UnityEngine;

namespace Torrobex.Game {
/// <summary>
/// Shows one of two visuals, on or off.
/// </summary>
public class UIOnOff : MonoBehaviour
{
    [SerializeField] private GameObject on;
    [SerializeField] private GameObject off;

    public void Toggle(bool isOn)
    {
        on.SetActive(isOn);
        off.SetActive(!isOn);
    }
}
}
