using UnityEngine;

namespace Torrobex.Game {
/// <summary>
/// Switches scenes. Open screens go with the old scene, without close messages.
/// </summary>
public class SceneMgr
{
    private static readonly SceneMgr instance = new SceneMgr();

    public static SceneMgr Instance { get { return instance; } }

    public void Load(string scene)
    {
        StandIn.LoadScene(scene);
    }
}
}
