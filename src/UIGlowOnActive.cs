/*
 * Once at start, shows the glow object when this component's sign is the active one and hides it
 * otherwise. A set temporary sign takes precedence over the player's sign, and invert swaps the
 * result.
 */
using UnityEngine;

public class UIGlowOnActive : MonoBehaviour {
  [SerializeField]
  Horoscope.Sign sign;
  [SerializeField]
  GameObject glowObj;
  [SerializeField]
  bool invert;

  void Start() {
    if (glowObj == null) {
      return;
    }

    Horoscope.Sign playerSign = PlayerData.GetSign();
    Horoscope.Sign tempSign = PlayerData.GetTempSign();

    if (tempSign != Horoscope.Sign.Null && sign == tempSign) {
      glowObj.SetActive(!invert);
    }
    else if (tempSign == Horoscope.Sign.Null && sign == playerSign) {
      glowObj.SetActive(!invert);
    }
    else {
      glowObj.SetActive(invert);
    }
  }
}
