// Stand-in for the Unity engine: the UI slider and the events it raises.
namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent<T0>
	{
		private UnityAction<T0> listeners;

		public void AddListener(UnityAction<T0> call) => listeners += call;
		public void Invoke(T0 arg0) => listeners?.Invoke(arg0);
	}
}

namespace UnityEngine.UI
{
	public class Slider : MonoBehaviour
	{
		public Events.UnityEvent<float> onValueChanged = new Events.UnityEvent<float>();
		private float current;

		// A new value is passed to the listeners.
		public float value
		{
			get => current;
			set
			{
				if (value == current) return;
				current = value;
				onValueChanged.Invoke(value);
			}
		}
	}
}
