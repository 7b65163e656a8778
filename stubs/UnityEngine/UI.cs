// Stand-in for the Unity engine's UI (UnityEngine.UI, .Events, .EventSystems, .SceneManagement):
// widgets hold their state and fire the events that clicks, toggles and typing need.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public class UnityEvent
	{
		[SerializeField] List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) => calls.Add(call);
		public void RemoveAllListeners() => calls.Clear();
		/// <summary>
		/// Only listeners added at runtime are called here, while Unity's UnityEvent also calls
		/// those set up in the Inspector.
		/// </summary>
		public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
	}

	[Serializable]
	public class UnityEvent<T0>
	{
		[SerializeField] List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => calls.Add(call);
		public void RemoveAllListeners() => calls.Clear();
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls.ToArray()) a(arg0); }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Graphic : MonoBehaviour
	{
		[SerializeField] Color col = Color.white;
		/// <summary>
		/// The setter only stores the color, whereas Unity's Graphic also marks its vertices dirty
		/// so it redraws.
		/// </summary>
		public virtual Color color { get => col; set => col = value; }
	}

	public class Text : Graphic
	{
		[SerializeField] string txt = "";
		public int fontSize = 14;
		public virtual string text { get => txt; set => txt = value ?? ""; }
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] bool on = true;
		public bool isOn { get => on; set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }
	}

	public class InputField : Selectable
	{
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public SubmitEvent onEndEdit = new SubmitEvent();
		[SerializeField] string txt = "";
		public string text { get => txt; set { value = value ?? ""; if (txt == value) return; txt = value; onValueChanged.Invoke(value); } }
	}

	public class ScrollRect : MonoBehaviour
	{
		public RectTransform content;
		public float verticalNormalizedPosition = 1;
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public class PointerEventData
	{
		public Vector2 position, delta;
	}
}

namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// Empty in this stub, unlike Unity, whose SceneManager loads and queries scenes.
	/// </summary>
	public static class SceneManager
	{
	}
}
