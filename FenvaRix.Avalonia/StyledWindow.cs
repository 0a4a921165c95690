/*
 * A window subclass whose template puts a title bar over the content, configured through four
 * styled properties that the template can bind: title content, draggable, close button and a title
 * height of 56 by default. StyleKeyOverride makes subclasses pick up the StyledWindow style from
 * App.axaml. OnApplyTemplate looks up PART_DraggablePanel and PART_CloseButton by name and wires
 * whichever it finds. A drag moves through pressed, moved and released: the press records a start
 * point and captures the pointer, each move shifts Position, and the release clears the point and
 * calls the AfterDraggablePanelPointerReleased hook.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;

namespace FenvaRix.Avalonia;

/// <summary>
/// 带标题栏的窗口：标题栏叠在内容顶部，按住可拖动窗口，右侧可显示关闭按钮。外观见 App.axaml
/// </summary>
public class StyledWindow : Window
{
    /// <summary>
    /// 标题栏内容
    /// </summary>
    public static readonly StyledProperty<object?> TitleContentProperty =
        AvaloniaProperty.Register<StyledWindow, object?>(nameof(TitleContent));

    /// <summary>
    /// 是否可以拖动标题栏移动窗口
    /// </summary>
    public static readonly StyledProperty<bool> IsDraggableProperty =
        AvaloniaProperty.Register<StyledWindow, bool>(nameof(IsDraggable), true);

    /// <summary>
    /// 是否显示关闭按钮
    /// </summary>
    public static readonly StyledProperty<bool> IsCloseButtonVisibleProperty =
        AvaloniaProperty.Register<StyledWindow, bool>(nameof(IsCloseButtonVisible), true);

    /// <summary>
    /// 标题栏高度
    /// </summary>
    public static readonly StyledProperty<double> TitleHeightProperty =
        AvaloniaProperty.Register<StyledWindow, double>(nameof(TitleHeight), 56);

    /// <summary>
    /// 拖动开始时指针在窗口中的位置，未拖动时为 null
    /// </summary>
    private Point? _dragStartPoint;

    /// <summary>
    /// 标题栏内容
    /// </summary>
    public object? TitleContent
    {
        get => GetValue(TitleContentProperty);
        set => SetValue(TitleContentProperty, value);
    }

    /// <summary>
    /// 是否可以拖动标题栏移动窗口
    /// </summary>
    public bool IsDraggable
    {
        get => GetValue(IsDraggableProperty);
        set => SetValue(IsDraggableProperty, value);
    }

    /// <summary>
    /// 是否显示关闭按钮
    /// </summary>
    public bool IsCloseButtonVisible
    {
        get => GetValue(IsCloseButtonVisibleProperty);
        set => SetValue(IsCloseButtonVisibleProperty, value);
    }

    /// <summary>
    /// 标题栏高度
    /// </summary>
    public double TitleHeight
    {
        get => GetValue(TitleHeightProperty);
        set => SetValue(TitleHeightProperty, value);
    }

    /// <summary>
    /// 窗口是否已关闭
    /// </summary>
    public bool IsClosed { get; private set; }

    /// <inheritdoc />
    protected override Type StyleKeyOverride => typeof(StyledWindow);

    /// <inheritdoc />
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        // Template parts are optional: a template without this name simply gives a window that
        // cannot be dragged.
        if (e.NameScope.Find<Control>("PART_DraggablePanel") is { } draggablePanel)
        {
            draggablePanel.PointerPressed += DraggablePanel_OnPointerPressed;
            draggablePanel.PointerMoved += DraggablePanel_OnPointerMoved;
            draggablePanel.PointerReleased += DraggablePanel_OnPointerReleased;
        }

        if (e.NameScope.Find<Button>("PART_CloseButton") is { } closeButton)
        {
            closeButton.Click += (_, _) => Close();
        }
    }

    /// <summary>
    /// 拖动标题栏后松开指针时调用
    /// </summary>
    protected virtual void AfterDraggablePanelPointerReleased()
    {
    }

    /// <inheritdoc />
    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        // Only ever set to true here, so it tells callers the window has closed, not just been
        // hidden.
        IsClosed = true;
    }

    private void DraggablePanel_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only a left-button press starts a drag, and only while IsDraggable is true; other
        // presses leave _dragStartPoint null.
        if (!IsDraggable || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            return;
        }

        _dragStartPoint = e.GetPosition(this);
        // Capture keeps PointerMoved and PointerReleased coming to the panel even when the pointer
        // slips outside it during a fast drag.
        e.Pointer.Capture(sender as IInputElement);
    }

    private void DraggablePanel_OnPointerMoved(object? sender, PointerEventArgs e)
    {
        // A null start point means no drag is in progress, so plain hovering over the title bar
        // moves nothing.
        if (_dragStartPoint is not { } startPoint)
        {
            return;
        }

        // 指针相对窗口的位移换算成像素，窗口随之移动
        var offset = e.GetPosition(this) - startPoint;
        // GetPosition is in device-independent units and Position is in pixels, hence the
        // RenderScaling factor: starting at (10,10) with the pointer now at (14,12) at 1.5 scaling
        // moves the window by (6,3) pixels. The start point is not updated because, once the
        // window follows, the pointer sits at about the same window-relative point again.
        Position = new PixelPoint(
            Position.X + (int)Math.Round(offset.X * RenderScaling),
            Position.Y + (int)Math.Round(offset.Y * RenderScaling));
    }

    private void DraggablePanel_OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // A release with no drag in progress, such as after a right-button press, is ignored and
        // does not fire the hook.
        if (_dragStartPoint is null)
        {
            return;
        }

        _dragStartPoint = null;
        // Releases the capture taken on press so later pointer input reaches other controls
        // normally.
        e.Pointer.Capture(null);
        // The hook runs once per finished drag, after the state is cleared.
        AfterDraggablePanelPointerReleased();
    }
}
