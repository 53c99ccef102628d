using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using AlbeRix.Effects;

namespace AlbeRix;

/// <summary>
/// Moves and draws the active effect at the pointer once per rendered frame.
/// </summary>
public class EffectsEngine
{
    private readonly OverlayWindow _overlay;
    private readonly UserConfig _config;
    private readonly Stopwatch _clock = new();
    private double _lastTime;
    private IEffect? _active;
    private Point _pos;
    private bool _hasPos;

    public EffectsEngine(OverlayWindow overlay, UserConfig config)
    {
        _overlay = overlay;
        _config = config;
    }

    /// <summary>
    /// The effects under the keys that UserConfig.ActiveEffect stores, in menu order.
    /// </summary>
    public IReadOnlyDictionary<string, IEffect> Effects { get; } = new Dictionary<string, IEffect>
    {
        ["glow"] = new GlowParticleEffect(),
        ["galaxy"] = new GalaxyEffect(),
        ["lightning"] = new LightningEffect(),
        ["neon"] = new NeonLineEffect(),
        ["paint"] = new PaintBrushEffect(),
        ["ribbon"] = new RibbonEffect(),
        ["smoke"] = new SmokeEffect(),
    };

    public void Start()
    {
        _clock.Restart();
        _lastTime = 0;
        CompositionTarget.Rendering += OnRendering;
    }

    public void Stop() => CompositionTarget.Rendering -= OnRendering;

    private void OnRendering(object? sender, EventArgs e)
    {
        double now = _clock.Elapsed.TotalSeconds;
        double dt = now - _lastTime;
        _lastTime = now;

        if (!_config.Enabled)
        {
            if (_active != null)
            {
                _active.Reset();
                _active = null;
                _overlay.Clear();
            }
            // Drawing resumes at the pointer, not where it was when turned off.
            _hasPos = false;
            return;
        }

        var effect = Effects.TryGetValue(_config.ActiveEffect, out var chosen) ? chosen : Effects["glow"];
        if (effect != _active)
        {
            _active?.Reset();
            effect.Init();
            _active = effect;
        }

        var cursor = System.Windows.Forms.Cursor.Position;
        var target = _overlay.PointFromScreen(new Point(cursor.X, cursor.Y));
        double speed = 0;
        if (!_hasPos)
        {
            _pos = target;
            _hasPos = true;
        }
        else
        {
            // Smoothing is a time constant of up to 0.2 s, so the point eases alike at any frame
            // rate; 0 follows the pointer exactly.
            double k = _config.MotionSmoothing <= 0 ? 1 : 1 - Math.Exp(-dt / (_config.MotionSmoothing / 100.0 * 0.2));
            var next = _pos + (target - _pos) * k;
            if (dt > 0) speed = (next - _pos).Length / dt;
            _pos = next;
        }

        effect.Update(_pos.X, _pos.Y, dt, _config, speed);
        using var dc = _overlay.RenderOpen(_config);
        effect.Render(dc, _config);
    }
}
