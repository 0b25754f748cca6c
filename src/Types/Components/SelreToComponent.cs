using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace SelreTo.Types.Components;

/// <summary>
/// Base of the selreTo components: context menu toggles kept in the component's values, and the button state.
/// </summary>
public abstract class SelreToComponent : GH_Component
{
	protected List<ComponentStateToggle> booleanToggles = new List<ComponentStateToggle>();

	/// <summary>
	/// The model the component works on; components that need it set it before solving (GlobalModelReference.ActiveModel).
	/// </summary>
	internal SelreToModel selreToModel;

	/// <summary>
	/// True for the solution started by a press of the component's button (or a button object that activates it).
	/// </summary>
	public bool IsButtonActive { get; set; }

	protected SelreToComponent(string name, string nickname, string description, string category, string subCategory)
		: base(name, nickname, description, category, subCategory)
	{
	}

	/// <summary>
	/// Registers the value lists that fill themselves when connected to an input.
	/// </summary>
	internal virtual void RegisterAutoFills()
	{
	}

	#region Toggles
	/// <summary>
	/// Adds a toggle to the context menu; its state is kept with SetValue(componentAttributeName) and shown in the Message.
	/// </summary>
	protected virtual void AddToggleState(string componentAttributeName, string menuText, string falseStateMessage, string trueStateMessage, string tooltip, bool defaultState = false)
	{
		ComponentStateToggle toggle = new ComponentStateToggle(componentAttributeName, menuText, falseStateMessage, trueStateMessage, tooltip, GetValue(componentAttributeName, defaultState));
		toggle.ToggleClicked += UpdateToggles;
		booleanToggles.Add(toggle);
		UpdateToggleMessage();
	}

	/// <summary>
	/// Sets a toggle's state without a click (used by the upgraders).
	/// </summary>
	public void SetBooleanToggle(int index, bool state)
	{
		ComponentStateToggle toggle = booleanToggles[index];
		toggle.State = state;
		SetValue(toggle.ComponentAttributeName, state);
		UpdateToggleMessage();
	}

	protected virtual void UpdateToggles(object sender, ComponentStateToggle.ToggleClickedEventArgs eventArgs)
	{
		UpdateToggleMessage();
		ExpireSolution(true);
	}

	private void UpdateToggleMessage()
	{
		Message = string.Join("\n", booleanToggles.Select(t => t.CurrentMessage).Where(m => !string.IsNullOrEmpty(m)));
	}

	protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
	{
		base.AppendAdditionalComponentMenuItems(menu);
		foreach (ComponentStateToggle toggle in booleanToggles)
		{
			ToolStripMenuItem item = Menu_AppendItem(menu, toggle.MenuText, (sender, e) =>
			{
				SetValue(toggle.ComponentAttributeName, !toggle.State);
				toggle.Click();
			}, true, toggle.State);
			item.ToolTipText = toggle.Tooltip;
		}
	}
	#endregion

	/// <summary>
	/// Handler of the "Ignore Case" menu items.
	/// </summary>
	protected void OnMenuClickIgnoreCase(object sender, EventArgs e)
	{
		SetValue("ignoreCase", !GetValue("ignoreCase", true));
		ExpireSolution(true);
	}

	/// <summary>
	/// A press activates exactly the one solution it starts, also when that solution stops early (missing inputs).
	/// </summary>
	public override void ComputeData()
	{
		try
		{
			base.ComputeData();
		}
		finally
		{
			IsButtonActive = false;
		}
	}
}
