using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace AlbeRix;

/// <summary>
/// A borderless, transparent, click-through window over all monitors that the engine draws into.
/// </summary>
public class OverlayWindow : Window
{
    private const int GWL_EXSTYLE = -20;
    private const int WS_EX_TRANSPARENT = 0x20;
    private const int WS_EX_TOOLWINDOW = 0x80;

    private readonly DrawingVisual _visual = new();
    private readonly DropShadowEffect _glow = new() { ShadowDepth = 0 };

    public OverlayWindow()
    {
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        ResizeMode = ResizeMode.NoResize;
        Topmost = true;
        ShowActivated = false;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.Manual;
        Left = SystemParameters.VirtualScreenLeft;
        Top = SystemParameters.VirtualScreenTop;
        Width = SystemParameters.VirtualScreenWidth;
        Height = SystemParameters.VirtualScreenHeight;
        Content = new VisualHost(_visual);
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // Transparent lets every click through, also over drawn pixels; a tool window stays out
        // of Alt+Tab.
        var hwnd = new WindowInteropHelper(this).Handle;
        SetWindowLong(hwnd, GWL_EXSTYLE, GetWindowLong(hwnd, GWL_EXSTYLE) | WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW);
    }

    /// <summary>
    /// Opens this frame's drawing; the glow is set from the config first, so a change shows on it.
    /// </summary>
    public DrawingContext RenderOpen(UserConfig config)
    {
        if (config.GlowIntensity > 0)
        {
            _glow.Color = config.GetMediaColor();
            _glow.BlurRadius = config.GlowIntensity * 0.3;
            _glow.Opacity = config.GlowIntensity / 100.0;
            _visual.Effect = _glow;
        }
        else
        {
            _visual.Effect = null;
        }
        return _visual.RenderOpen();
    }

    public void Clear() => _visual.RenderOpen().Close();

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr hwnd, int index);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

    // A window's content must be a UIElement, so this element hosts the drawing visual.
    private sealed class VisualHost : FrameworkElement
    {
        private readonly Visual _child;

        public VisualHost(Visual child)
        {
            _child = child;
            AddVisualChild(child);
        }

        protected override int VisualChildrenCount => 1;
        protected override Visual GetVisualChild(int index) => _child;
    }
}
