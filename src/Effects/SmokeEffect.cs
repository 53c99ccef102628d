/*
 * Emits soft puffs near the mouse that rise, sway, swell and fade. Update spawns up to two puffs
 * per call within a density cap, then moves each puff by its velocity plus a sine sway driven by
 * its remaining life, grows it and decays it, removing expired puffs. Render draws each puff as a
 * large faint circle whose alpha follows life squared.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace AlbeRix.Effects;

public class SmokeEffect : IEffect
{
    public string Name => "Smoke";
    private readonly List<Puff> _puffs = new();
    private readonly Random _rng = new();

    public void Init() => _puffs.Clear();
    public void Reset() => _puffs.Clear();

    private struct Puff
    {
        public double X, Y, VX, VY, Size, Life, Decay, Growth;
        public double Drift, DriftSpeed;
    }

    public void Update(double mx, double my, double dt, UserConfig c, double speed)
    {
        int maxP = Math.Min(c.PerformanceMode ? 30 : c.ParticleDensity, 80);
        // Density 50 gives one puff at low speed and two from about speed 334 upward, since 1 +
        // speed * 0.003 must reach 2.
        int burst = Math.Min(Math.Max(1, (int)(c.ParticleDensity / 50.0 * (1.0 + speed * 0.003))), 2);
        for (int i = 0; i < burst && _puffs.Count < maxP; i++)
        {
            // A negative VY moves puffs upward on screen.
            _puffs.Add(new Puff
            {
                X = mx + (_rng.NextDouble() - 0.5) * 16,
                Y = my + (_rng.NextDouble() - 0.5) * 16,
                VX = (_rng.NextDouble() - 0.5) * 30,
                VY = -(10 + _rng.NextDouble() * 30),
                Size = (15 + _rng.NextDouble() * 20) * (c.Size / 50.0),
                Life = 1.0,
                Decay = (0.3 + _rng.NextDouble() * 0.5) * (c.FadeSpeed / 50.0),
                Growth = 20 + _rng.NextDouble() * 30,
                Drift = (_rng.NextDouble() - 0.5) * 20,
                DriftSpeed = 1 + _rng.NextDouble() * 2
            });
        }

        for (int i = _puffs.Count - 1; i >= 0; i--)
        {
            var p = _puffs[i];
            // The sway uses life as its phase, so it advances with decay rather than with elapsed
            // time.
            p.X += (p.VX + Math.Sin(p.Life * p.DriftSpeed * 5) * p.Drift) * dt;
            p.Y += p.VY * dt;
            p.Size += p.Growth * dt;
            p.VX *= 0.98;
            p.Life -= p.Decay * dt;
            if (p.Life <= 0) { _puffs.RemoveAt(i); continue; }
            _puffs[i] = p;
        }
    }

    public void Render(DrawingContext dc, UserConfig c)
    {
        var mc = c.GetMediaColor();
        foreach (var p in _puffs)
        {
            // Alpha tops out at 20% of the configured opacity and is scaled by life squared.
            double t = p.Life * p.Life;
            var brush = new SolidColorBrush(Color.FromArgb(
                (byte)(t * (c.Opacity / 100.0) * 0.2 * 255),
                mc.R, mc.G, mc.B));
            brush.Freeze();
            dc.DrawEllipse(brush, null, new Point(p.X, p.Y), p.Size, p.Size);
        }
    }
}
