// Stand-in for Unity's uGUI (UnityEngine.UI: Selectable, Button, Text, Image, Slider, Toggle), the Canvas
// component and UnityEngine.Events (UnityEvent, UnityAction). Nothing is drawn; the host delivers clicks.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>A list of listeners; runtime listeners are not serialized (Instantiate does not copy them).</summary>
	[Serializable]
	public class UnityEvent
	{
		private readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) => this.listeners.Add(call);

		public void RemoveListener(UnityAction call) => this.listeners.Remove(call);

		public void Invoke()
		{
			foreach (var listener in this.listeners.ToArray()) listener();
		}
	}

	[Serializable]
	public class UnityEvent<T0>
	{
		private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) => this.listeners.Add(call);

		public void RemoveListener(UnityAction<T0> call) => this.listeners.Remove(call);

		public void Invoke(T0 arg0)
		{
			foreach (var listener in this.listeners.ToArray()) listener(arg0);
		}
	}
}

namespace UnityEngine
{
	/// <summary>Root of a UI; holds nothing but its Transform.</summary>
	public sealed class Canvas : Behaviour { }
}

namespace UnityEngine.UI
{
	/// <summary>Base of the controls a user can operate.</summary>
	public class Selectable : MonoBehaviour
	{
		[SerializeField] private bool m_Interactable = true;

		public bool interactable
		{
			get => this.m_Interactable;
			set => this.m_Interactable = value;
		}
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get => this.m_OnClick;
			set => this.m_OnClick = value;
		}

		/// <summary>
		/// Host side: a user's click; fires onClick only when the button is active, enabled and
		/// interactable, and neither it nor a parent is scaled to zero (nothing there can be hit).
		/// </summary>
		public bool click()
		{
			var scale = this.transform.lossyScale;
			if (!this.isActiveAndEnabled || !this.interactable || scale.x == 0 || scale.y == 0) return false;
			EngineHost.guard(this.m_OnClick.Invoke, "onClick of " + this.name);
			return true;
		}
	}

	public class Text : MonoBehaviour
	{
		[SerializeField] private string m_Text = "";

		public string text
		{
			get => this.m_Text;
			set => this.m_Text = value ?? "";
		}
	}

	public class Image : MonoBehaviour
	{
		[SerializeField] private Sprite m_Sprite;

		public Sprite sprite
		{
			get => this.m_Sprite;
			set => this.m_Sprite = value;
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] private float m_Value;
		[SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

		public float value
		{
			get => this.m_Value;
			set
			{
				if (this.m_Value == value) return;
				this.m_Value = value;
				this.m_OnValueChanged.Invoke(value);
			}
		}

		public SliderEvent onValueChanged
		{
			get => this.m_OnValueChanged;
			set => this.m_OnValueChanged = value;
		}
	}

	public class Toggle : Selectable
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] private bool m_IsOn;
		[SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();

		public bool isOn
		{
			get => this.m_IsOn;
			set
			{
				if (this.m_IsOn == value) return;
				this.m_IsOn = value;
				this.m_OnValueChanged.Invoke(value);
			}
		}

		public ToggleEvent onValueChanged
		{
			get => this.m_OnValueChanged;
			set => this.m_OnValueChanged = value;
		}
	}
}
