using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace SelreTo.Types.Components;

/// <summary>
/// Component attributes with a button under the component. A press activates the owner (IsButtonActive) and expires its solution.
/// </summary>
public class ComponentButton : GH_ComponentAttributes
{
	private const float ButtonHeight = 22;

	public string DisplayText { get; set; }

	public bool isPressed { get; private set; }

	protected RectangleF ButtonBounds { get; private set; }

	public ComponentButton(GH_Component owner, string buttonText) : base(owner)
	{
		DisplayText = buttonText;
	}

	protected override void Layout()
	{
		base.Layout();
		RectangleF body = Bounds;
		RectangleF button = new RectangleF(body.X, body.Bottom, body.Width, ButtonHeight);
		button.Inflate(-2, -2);
		ButtonBounds = button;
		Bounds = new RectangleF(body.X, body.Y, body.Width, body.Height + ButtonHeight);
	}

	protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
	{
		base.Render(canvas, graphics, channel);
		if (channel != GH_CanvasChannel.Objects) return;

		graphics.FillRectangle(isPressed ? Brushes.DimGray : Brushes.Black, ButtonBounds);
		graphics.DrawRectangle(Selected ? Pens.DarkGreen : Pens.Black, ButtonBounds.X, ButtonBounds.Y, ButtonBounds.Width, ButtonBounds.Height);
		using StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
		graphics.DrawString(DisplayText, SystemFonts.DefaultFont, Owner.Locked ? Brushes.Gray : Brushes.White, ButtonBounds, format);
	}

	public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
	{
		if (e.Button != MouseButtons.Left || !ButtonBounds.Contains(e.CanvasLocation))
			return base.RespondToMouseDown(sender, e);

		isPressed = true;
		OnPress(true);
		if (Owner is SelreToComponent selreToComponent)
			selreToComponent.IsButtonActive = true;
		Owner.ExpireSolution(true);
		return GH_ObjectResponse.Capture;
	}

	public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
	{
		if (!isPressed)
			return base.RespondToMouseUp(sender, e);

		isPressed = false;
		OnPress(false);
		return GH_ObjectResponse.Release;
	}

	/// <summary>
	/// Called when the button goes down (before the owner expires) and when it is released.
	/// </summary>
	protected virtual void OnPress(bool down)
	{
	}
}

/// <summary>
/// The button of a ComponentWithButtonOnly: a press sets the owner's ButtonPressed while it is held down.
/// </summary>
public class ParamButton : ComponentButton
{
	public ParamButton(ComponentWithButtonOnly owner, string buttonText) : base(owner, buttonText)
	{
	}

	protected override void OnPress(bool down)
	{
		((ComponentWithButtonOnly)Owner).ButtonPressed = down;
	}
}
