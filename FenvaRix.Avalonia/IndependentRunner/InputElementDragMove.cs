/*
 * Lets the user move something by dragging an element, working through the supplied position
 * getter and setter. A press records the pointer's screen position and the current position, then
 * captures the pointer. Once a move passes the threshold for that pointer type, every move sets
 * the start position plus the total screen delta. Release or lost capture ends the drag, and Start
 * must be called once to hook the events.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

namespace FenvaRix.Avalonia.IndependentRunner;

/// <summary>
/// 按住输入元素拖动来移动窗口：指针移动超过阈值后，按指针在屏幕上移动的像素量设置新位置。
/// </summary>
public class InputElementDragMove
{
    private readonly InputElement _element;
    private readonly Window _window;

    /// <summary>
    /// 按下时指针在屏幕上的像素位置；未按下时为 null。
    /// </summary>
    private PixelPoint? _pressedPointer;

    /// <summary>
    /// 按下时的位置。
    /// </summary>
    private PixelPoint _pressedPosition;

    /// <summary>
    /// Once set, this stays set until the next press, so small moves after the threshold is crossed
    /// still move the target.
    /// </summary>
    private bool _isDragging;

    /// <summary>
    /// 创建拖动移动。
    /// </summary>
    /// <param name="element">按住拖动的元素</param>
    /// <param name="window">元素所在的窗口</param>
    public InputElementDragMove(InputElement element, Window window)
    {
        _element = element;
        _window = window;
    }

    /// <summary>
    /// 开始拖动前指针需移动的像素数（鼠标、触摸、笔）。
    /// </summary>
    public (double Mouse, double Touch, double Pen) DragThreshold { get; init; }

    /// <summary>
    /// 取得当前位置（像素）。
    /// </summary>
    public required Func<PixelPoint> PixelPositionGetter { get; init; }

    /// <summary>
    /// 设置新位置（像素）。
    /// </summary>
    public required Action<PixelPoint> PixelPositionSetter { get; init; }

    /// <summary>
    /// 开始响应拖动。
    /// </summary>
    public void Start()
    {
        _element.PointerPressed += OnPointerPressed;
        _element.PointerMoved += OnPointerMoved;
        _element.PointerReleased += OnPointerReleased;
        // Clearing the press on lost capture makes later moves do nothing until the pointer is
        // pressed again.
        _element.PointerCaptureLost += (_, _) => _pressedPointer = null;
    }

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        _pressedPointer = _window.PointToScreen(e.GetPosition(_window));
        // The new position is always computed from this start value plus the total delta, not in
        // steps, so error from steps cannot add up.
        _pressedPosition = PixelPositionGetter();
        _isDragging = false;
        // Capturing the pointer keeps move and release events coming to the element even when the
        // pointer leaves it.
        e.Pointer.Capture(_element);
    }

    private void OnPointerMoved(object? sender, PointerEventArgs e)
    {
        if (_pressedPointer is not { } pressed)
        {
            return;
        }

        // Example: a press at (100,100) and a move to (104,97) give a delta of (4,-3). With a
        // mouse threshold of 5, neither axis reaches it, so nothing moves yet.
        var delta = _window.PointToScreen(e.GetPosition(_window)) - pressed;
        var threshold = e.Pointer.Type switch
        {
            PointerType.Touch => DragThreshold.Touch,
            PointerType.Pen => DragThreshold.Pen,
            _ => DragThreshold.Mouse,
        };
        // With the default thresholds of zero this check never holds, so the first move starts the
        // drag.
        if (!_isDragging && Math.Abs(delta.X) < threshold && Math.Abs(delta.Y) < threshold)
        {
            return;
        }

        _isDragging = true;
        PixelPositionSetter(_pressedPosition + delta);
    }

    private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        _pressedPointer = null;
        e.Pointer.Capture(null);
    }
}
