/*
 * Spawns stars at the mouse position that orbit their fixed spawn point on a slowly widening
 * circle, twinkle, and fade. Update adds a small burst within a density cap, then advances angle,
 * radius, twinkle phase and life, dropping stars whose life reaches zero. Render turns each star's
 * polar position into screen coordinates and draws a dot whose alpha combines life, twinkle,
 * brightness and opacity.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace AlbeRix.Effects;

public class GalaxyEffect : IEffect
{
    public string Name => "Galaxy";
    private readonly List<Star> _stars = new();
    private readonly Random _rng = new();

    public void Init() => _stars.Clear();
    public void Reset() => _stars.Clear();

    private struct Star
    {
        public double CX, CY, Angle, Radius, OrbitSpeed, Size, Life, Decay;
        public double Twinkle, TwinklePhase, Bright;
    }

    public void Update(double mx, double my, double dt, UserConfig c, double speed)
    {
        // Density 50 allows 100 stars, density 90 would give 180 but is clamped to 150, and
        // performance mode fixes the cap at 60.
        int maxS = Math.Min(c.PerformanceMode ? 60 : c.ParticleDensity * 2, 150);
        // Stars per call: density 50 at speed 0 gives (int)1.25 = 1, and at speed 200 gives
        // (int)2.5 = 2; the result stays between 1 and 3.
        int burst = Math.Min(Math.Max(1, (int)(c.ParticleDensity / 40.0 * (1.0 + speed * 0.005))), 3);
        for (int i = 0; i < burst && _stars.Count < maxS; i++)
        {
            double a = _rng.NextDouble() * Math.PI * 2;
            double r = (5 + _rng.NextDouble() * 55) * (c.Size / 50.0);
            double orbSpeed = (0.5 + _rng.NextDouble() * 2.5) * (_rng.Next(2) == 0 ? 1 : -1);
            _stars.Add(new Star
            {
                CX = mx, CY = my,
                Angle = a, Radius = r,
                OrbitSpeed = orbSpeed,
                Size = (1.0 + _rng.NextDouble() * 3) * (c.Size / 60.0),
                Life = 1.0,
                Decay = (0.3 + _rng.NextDouble() * 0.9) * (c.FadeSpeed / 50.0),
                Twinkle = 3 + _rng.NextDouble() * 5,
                TwinklePhase = _rng.NextDouble() * Math.PI * 2,
                Bright = 0.5 + _rng.NextDouble() * 0.5
            });
        }

        // The loop runs backward so RemoveAt does not skip the next star, and because Star is a
        // struct the changed copy must be written back.
        for (int i = _stars.Count - 1; i >= 0; i--)
        {
            var s = _stars[i];
            s.Angle += s.OrbitSpeed * dt;
            s.Radius += 10 * dt;
            s.TwinklePhase += s.Twinkle * dt;
            s.Life -= s.Decay * dt;
            if (s.Life <= 0) { _stars.RemoveAt(i); continue; }
            _stars[i] = s;
        }
    }

    public void Render(DrawingContext dc, UserConfig c)
    {
        var mc = c.GetMediaColor();
        foreach (var s in _stars)
        {
            double sx = s.CX + Math.Cos(s.Angle) * s.Radius;
            double sy = s.CY + Math.Sin(s.Angle) * s.Radius;
            // Maps the sine of the phase into the range 0 to 1.
            double twinkle = 0.5 + 0.5 * Math.Sin(s.TwinklePhase);
            var brush = new SolidColorBrush(Color.FromArgb(
                (byte)(s.Life * twinkle * s.Bright * (c.Opacity / 100.0) * 255),
                mc.R, mc.G, mc.B));
            brush.Freeze();
            dc.DrawEllipse(brush, null, new Point(sx, sy), s.Size, s.Size);
        }
    }
}
