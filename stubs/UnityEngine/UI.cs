// Part of the engine stand-in (Unity is absent): UI data holders, UnityEvent, EventSystem, social interfaces.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public abstract class UnityEventBase { }

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		[NonSerialized] readonly List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public class UIBehaviour : MonoBehaviour { }

	public class BaseEventData
	{
	}

	public class PointerEventData : BaseEventData
	{
		public Vector2 position { get; set; }
	}

	public class EventSystem : UIBehaviour
	{
		static EventSystem instance;
		/// <summary>
		/// When no EventSystem exists this stub creates one on a new object kept across scene
		/// loads, whereas Unity returns null.
		/// </summary>
		public static EventSystem current {
			get {
				if (instance == null) {
					var go = new GameObject("EventSystem");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<EventSystem>();
				}
				return instance;
			}
		}
		/// <summary>
		/// The pointer id is ignored and the answer is StandIn.PointerOverUI, where Unity raycasts
		/// the UI under that pointer.
		/// </summary>
		public bool IsPointerOverGameObject(int pointerId) { return StandIn.PointerOverUI; }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.EventSystems;
	using UnityEngine.Events;

	public class Graphic : UIBehaviour
	{
	}
	public class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public Sprite sprite { get; set; }
		public Type type { get; set; }
		public float fillAmount { get; set; } = 1f;
	}

	public class RawImage : MaskableGraphic { public Texture texture { get; set; } }

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
		public TextAnchor alignment { get; set; }
		public bool resizeTextForBestFit { get; set; }
		public int fontSize { get; set; } = 14;
	}

	[Serializable]
	public class AnimationTriggers
	{
		public string normalTrigger = "Normal";
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField] AnimationTriggers m_AnimationTriggers = new AnimationTriggers();
		public bool interactable { get; set; } = true;
		public AnimationTriggers animationTriggers { get { return m_AnimationTriggers; } set { m_AnimationTriggers = value; } }
		public Animator animator { get { return GetComponent<Animator>(); } }
	}

	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
	}

	public class Toggle : Selectable { public bool isOn { get; set; } }

	public class ScrollRect : UIBehaviour
	{
		/// <summary>
		/// Only stored in this stub; Unity's ScrollRect also moves its content to match.
		/// </summary>
		public Vector2 normalizedPosition { get; set; }
		public float verticalNormalizedPosition { get { return normalizedPosition.y; } set { normalizedPosition = new Vector2(normalizedPosition.x, value); } }
	}

	public abstract class LayoutGroup : UIBehaviour { }
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
	}
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
