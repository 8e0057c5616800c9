// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code; only what the game's scripts and the console host use.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public RectTransform rectTransform => go?.transform as RectTransform;
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
	}

	public class RawImage : Graphic { }

	public class Text : Graphic
	{
		string value = "";

		public string text { get => value; set => this.value = value ?? ""; }
	}

	public class Selectable : Behaviour
	{
		Image img;

		public bool interactable { get; set; } = true;
		public Image image { get => img != null ? img : GetComponent<Image>(); set => img = value; }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		ButtonClickedEvent clicked = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get => clicked; set => clicked = value ?? new ButtonClickedEvent(); }

		/// <summary>The host's part, not Unity's API: a click; runs onClick only when interactable, enabled and active in hierarchy.</summary>
		public void Click()
		{
			if (interactable && enabled && !dying && !destroyed && go != null && go.activeInHierarchy) clicked.Invoke();
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		SliderEvent changed = new SliderEvent();
		float current, low, high = 1;

		public SliderEvent onValueChanged { get => changed; set => changed = value ?? new SliderEvent(); }
		public float minValue { get => low; set { low = value; Set(current); } }
		public float maxValue { get => high; set { high = value; Set(current); } }
		public float value { get => current; set => Set(value); }

		void Set(float v)
		{
			if (v > high) v = high;
			if (v < low) v = low;
			if (v == current) return;
			current = v;
			changed.Invoke(v);
		}
	}

	public class Scrollbar : Selectable
	{
		public class ScrollEvent : UnityEvent<float> { }

		ScrollEvent changed = new ScrollEvent();
		float current;

		public ScrollEvent onValueChanged { get => changed; set => changed = value ?? new ScrollEvent(); }

		public float value
		{
			get => current;
			set
			{
				float v = value < 0 ? 0 : value > 1 ? 1 : value;
				if (v == current) return;
				current = v;
				changed.Invoke(v);
			}
		}
	}

	public class ScrollRect : Behaviour
	{
		float position;

		public Scrollbar verticalScrollbar;
		public Vector2 velocity { get; set; }

		/// <summary>
		/// The position is only stored and pushed to the scrollbar; Unity's ScrollRect derives it
		/// from the content and viewport and moves the content when set.
		/// </summary>
		public float verticalNormalizedPosition
		{
			get => position;
			set
			{
				position = value;
				if (verticalScrollbar != null) verticalScrollbar.value = value;
			}
		}
	}

	public class InputField : Selectable
	{
		string value = "";

		public string text { get => value; set => this.value = value ?? ""; }
	}
}
