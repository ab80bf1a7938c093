/*
 * Turns a finished drag into one message. The end position minus the start position is sent up the
 * hierarchy to methodName, and the component removes itself when no name is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIHandleDrag : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler {
  public string methodName;
  private Vector2 posBegin;
  private Vector2 posEnd;

  public void Start() {
    if (string.IsNullOrEmpty(methodName)) {
      Destroy(this);
    }
  }

  public void OnBeginDrag(PointerEventData data) {
    posBegin = data.position;
  }

  public void OnDrag(PointerEventData data) {
  }

  public void OnEndDrag(PointerEventData data) {
    posEnd = data.position;
    Vector2 delta = posEnd - posBegin;
    SendMessageUpwards(methodName, delta, SendMessageOptions.DontRequireReceiver);

    posBegin = Vector2.zero;
    posEnd = Vector2.zero;
  }
}
