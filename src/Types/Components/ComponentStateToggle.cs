using System;

namespace SelreTo.Types.Components;

/// <summary>
/// A boolean state of a component, shown as a checked item in its context menu and as a line of its Message.
/// </summary>
public class ComponentStateToggle
{
	public string ComponentAttributeName { get; }
	public string MenuText { get; }
	public string FalseStateMessage { get; }
	public string TrueStateMessage { get; }
	public string Tooltip { get; }
	public bool State { get; set; }

	public event EventHandler<ToggleClickedEventArgs> ToggleClicked;

	public ComponentStateToggle(string componentAttributeName, string menuText, string falseStateMessage, string trueStateMessage, string tooltip, bool defaultState)
	{
		ComponentAttributeName = componentAttributeName;
		MenuText = menuText;
		FalseStateMessage = falseStateMessage;
		TrueStateMessage = trueStateMessage;
		Tooltip = tooltip;
		State = defaultState;
	}

	public string CurrentMessage => State ? TrueStateMessage : FalseStateMessage;

	/// <summary>
	/// Flips the state and tells the listeners.
	/// </summary>
	internal void Click()
	{
		State = !State;
		ToggleClicked?.Invoke(this, new ToggleClickedEventArgs(ComponentAttributeName, State));
	}

	public class ToggleClickedEventArgs : EventArgs
	{
		public string ComponentAttributeName { get; }
		public bool State { get; }

		public ToggleClickedEventArgs(string componentAttributeName, bool state)
		{
			ComponentAttributeName = componentAttributeName;
			State = state;
		}
	}
}
