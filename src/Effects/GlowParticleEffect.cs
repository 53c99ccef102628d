/*
 * Emits glowing particles from the mouse that fly outward, slow down and shrink as they fade.
 * Update spawns a speed-scaled burst, moves each particle, damps its velocity and removes those
 * whose life reaches zero. Render sizes and fades each dot by life and colours it either with the
 * configured colour or with a hue that cycles with time and position.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace AlbeRix.Effects;

public class GlowParticleEffect : IEffect
{
    public string Name => "Glow Particles";
    private readonly List<Particle> _particles = new();
    private readonly Random _rng = new();

    public void Init() => _particles.Clear();
    public void Reset() => _particles.Clear();

    private struct Particle
    {
        public double X, Y, VX, VY, Life, Decay, Size;
    }

    public void Update(double mx, double my, double dt, UserConfig c, double speed)
    {
        // Density 50 allows 150 particles, 67 or more clamps to 200, and performance mode uses 80.
        int maxP = Math.Min(c.PerformanceMode ? 80 : c.ParticleDensity * 3, 200);
        // At density 50, speed 100 gives (int)3 = 3 and speed 20 gives 0, which is raised to 1;
        // the burst is capped at 4.
        int burst = Math.Min(Math.Max(1, (int)(speed * 0.03 * (c.ParticleDensity / 50.0))), 4);
        for (int i = 0; i < burst && _particles.Count < maxP; i++)
        {
            double a = _rng.NextDouble() * Math.PI * 2;
            double r = (20 + _rng.NextDouble() * 60) * (c.Size / 50.0);
            _particles.Add(new Particle
            {
                X = mx, Y = my,
                VX = Math.Cos(a) * r,
                VY = Math.Sin(a) * r,
                Life = 1.0,
                Decay = (0.5 + _rng.NextDouble() * 1.5) * (c.FadeSpeed / 50.0),
                Size = (2 + _rng.NextDouble() * 4) * (c.Size / 50.0)
            });
        }

        for (int i = _particles.Count - 1; i >= 0; i--)
        {
            var p = _particles[i];
            p.X += p.VX * dt;
            p.Y += p.VY * dt;
            // Damping is applied once per call and is not scaled by dt.
            p.VX *= 0.96; p.VY *= 0.96;
            p.Life -= p.Decay * dt;
            if (p.Life <= 0) { _particles.RemoveAt(i); continue; }
            _particles[i] = p;
        }
    }

    public void Render(DrawingContext dc, UserConfig c)
    {
        var mc = c.GetMediaColor();
        // Seconds from clock ticks (10,000,000 per second), so the rainbow hue moves with
        // wall-clock time.
        double time = DateTime.Now.Ticks / 10000000.0;
        foreach (var p in _particles)
        {
            Color col;
            if (c.UseRainbow)
            {
                double hue = (time * 100 + p.X * 0.1 + p.Y * 0.1) % 360;
                col = ColorFromHue(hue);
            }
            else
            {
                col = mc;
            }
            // Alpha follows life squared, so a particle at life 0.5 shows a quarter of full
            // opacity.
            var brush = new SolidColorBrush(Color.FromArgb(
                (byte)(p.Life * p.Life * (c.Opacity / 100.0) * 255),
                col.R, col.G, col.B));
            brush.Freeze();
            dc.DrawEllipse(brush, null, new Point(p.X, p.Y), p.Size * p.Life, p.Size * p.Life);
        }
    }

    /// <summary>
    /// HSV to RGB with full saturation and value, so p is 0. For example, hue 90 gives h 1.5,
    /// sector 1, f 0.5 and q 0.5, which yields (127, 255, 0).
    /// </summary>
    private Color ColorFromHue(double hue)
    {
        double s = 1, v = 1;
        double h = hue / 60;
        int i = (int)Math.Floor(h);
        double f = h - i;
        double p = v * (1 - s);
        double q = v * (1 - s * f);
        double t = v * (1 - s * (1 - f));
        switch (i)
        {
            case 0: return Color.FromRgb((byte)(v * 255), (byte)(t * 255), (byte)(p * 255));
            case 1: return Color.FromRgb((byte)(q * 255), (byte)(v * 255), (byte)(p * 255));
            case 2: return Color.FromRgb((byte)(p * 255), (byte)(v * 255), (byte)(t * 255));
            case 3: return Color.FromRgb((byte)(p * 255), (byte)(q * 255), (byte)(v * 255));
            case 4: return Color.FromRgb((byte)(t * 255), (byte)(p * 255), (byte)(v * 255));
            default: return Color.FromRgb((byte)(v * 255), (byte)(p * 255), (byte)(q * 255));
        }
    }
}
