/*
 * Positions this window beside another window on that window's screen, inset horizontally by a gap
 * and vertically centred on the other window's midpoint.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using FenvaRix.Avalonia.Utils;

namespace FenvaRix.Avalonia.IndependentRunner;

public abstract class RecordingCalculateAlignedWindow : TopmostWindow
{
    protected Window AdditionalWindow { get; private set; } = null!;

    protected void CalculateAlignedPosition(Window additionalWindow, Thickness rootContainerPadding)
    {
        AdditionalWindow = additionalWindow;

        var screen = additionalWindow.SafeGetScreen();

        var isRight = additionalWindow.HorizontalAlignment == HorizontalAlignment.Right;

        // The gap is 26 pixels minus the container padding on the aligned side, floored at 0; e.g.
        // right padding 10 gives 16, and padding 30 gives 0.
        var safePadding = 26;
        if (isRight)
        {
            safePadding = rootContainerPadding.Right > safePadding ? 0 : safePadding - (int)rootContainerPadding.Right;
        }
        else
        {
            safePadding = rootContainerPadding.Left > safePadding ? 0 : safePadding - (int)rootContainerPadding.Left;
        }
        var additionalWindowYPosition = additionalWindow.PointToScreen(new Point(0, additionalWindow.Height / 2)).Y;

        var x = this.CalculateAlignedPosition(screen, additionalWindow.HorizontalAlignment).X;
        // A right-aligned window moves left by the gap, and any other alignment moves right.
        x = isRight ? x - safePadding : x + safePadding;

        // Half of this window's height is scaled to screen pixels before it is subtracted, so both
        // centres line up.
        var y = this.CalculateAlignedPositionYByRelativeY(screen, (int)(additionalWindowYPosition - Height * screen.Scaling / 2));
        Position = new PixelPoint(x, y);
    }
}
