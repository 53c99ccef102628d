/*
 * Draws short-lived jagged bolts radiating from the mouse, plus white sparks thrown off while the
 * mouse moves fast. Update may add one bolt per call by chance and one spark when speed exceeds
 * 50, then decays the bolts and moves, damps and decays the sparks, removing any whose life
 * reaches zero. Bolt points stay where they were created. Render strokes each bolt twice, first a
 * thin white line and then a wider tinted glow, and then draws the sparks as shrinking white dots.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace AlbeRix.Effects;

public class LightningEffect : IEffect
{
    public string Name => "Lightning";
    private readonly List<Bolt> _bolts = new();
    private readonly List<Spark> _sparks = new();
    private readonly Random _rng = new();

    public void Init() { _bolts.Clear(); _sparks.Clear(); }
    public void Reset() { _bolts.Clear(); _sparks.Clear(); }

    private struct Bolt
    {
        public List<Point> Segments;
        public double Life, Decay;
    }
    private struct Spark
    {
        public double X, Y, VX, VY, Life, Decay, Size;
    }

    public void Update(double mx, double my, double dt, UserConfig c, double speed)
    {
        // This is a chance per call: density 50 gives 0.1 and density 100 gives 0.2, while
        // performance mode uses 0.05 at any density. At most 8 bolts exist at once.
        double boltProb = c.PerformanceMode ? 0.05 : 0.1 * (c.ParticleDensity / 50.0);
        if (_rng.NextDouble() < boltProb && _bolts.Count < 8)
        {
            var segs = new List<Point>();
            double angle = _rng.NextDouble() * Math.PI * 2;
            double len = (40 + _rng.NextDouble() * 80) * (c.Size / 50.0);
            // Four to seven segments. Each point lies a fraction t along the bolt direction,
            // jittered by up to 20 pixels on each axis, so the last point sits near full length.
            int segCount = 4 + _rng.Next(4);
            segs.Add(new Point(mx, my));
            for (int s = 0; s < segCount; s++)
            {
                double t = (s + 1.0) / segCount;
                double jx = mx + Math.Cos(angle) * len * t + (_rng.NextDouble() - 0.5) * 40;
                double jy = my + Math.Sin(angle) * len * t + (_rng.NextDouble() - 0.5) * 40;
                segs.Add(new Point(jx, jy));
            }
            // At fade speed 50, a decay of 3 to 8 per second means a bolt lasts about 0.12 to 0.33
            // seconds.
            _bolts.Add(new Bolt { Segments = segs, Life = 1.0, Decay = (3 + _rng.NextDouble() * 5) * (c.FadeSpeed / 50.0) });
        }

        int maxSparks = Math.Min(c.PerformanceMode ? 40 : c.ParticleDensity * 2, 100);
        // At most one spark is added per call, and only above speed 50, so slow movement shows
        // bolts alone.
        if (speed > 50 && _sparks.Count < maxSparks)
        {
            double a = _rng.NextDouble() * Math.PI * 2;
            double r = 50 + _rng.NextDouble() * 150;
            _sparks.Add(new Spark
            {
                X = mx, Y = my, VX = Math.Cos(a) * r, VY = Math.Sin(a) * r,
                Life = 1.0, Decay = (2 + _rng.NextDouble() * 4) * (c.FadeSpeed / 50.0),
                Size = 1 + _rng.NextDouble() * 2
            });
        }

        for (int i = _bolts.Count - 1; i >= 0; i--)
        {
            var b = _bolts[i];
            b.Life -= b.Decay * dt;
            if (b.Life <= 0) { _bolts.RemoveAt(i); continue; }
            _bolts[i] = b;
        }
        for (int i = _sparks.Count - 1; i >= 0; i--)
        {
            var s = _sparks[i];
            s.X += s.VX * dt; s.Y += s.VY * dt;
            s.VX *= 0.92; s.VY *= 0.92;
            s.Life -= s.Decay * dt;
            if (s.Life <= 0) { _sparks.RemoveAt(i); continue; }
            _sparks[i] = s;
        }
    }

    public void Render(DrawingContext dc, UserConfig c)
    {
        var mc = c.GetMediaColor();
        foreach (var b in _bolts)
        {
            double alpha = b.Life * (c.Opacity / 100.0);
            var pen = new Pen(new SolidColorBrush(Color.FromArgb((byte)(alpha * 255), 255, 255, 255)), 2 * b.Life);
            pen.Freeze();
            for (int i = 1; i < b.Segments.Count; i++)
                dc.DrawLine(pen, b.Segments[i - 1], b.Segments[i]);
            // glow
            var glowPen = new Pen(new SolidColorBrush(Color.FromArgb((byte)(alpha * 0.4 * 255), mc.R, mc.G, mc.B)), 4 * b.Life);
            glowPen.Freeze();
            for (int i = 1; i < b.Segments.Count; i++)
                dc.DrawLine(glowPen, b.Segments[i - 1], b.Segments[i]);
        }
        foreach (var s in _sparks)
        {
            var brush = new SolidColorBrush(Color.FromArgb((byte)(s.Life * (c.Opacity / 100.0) * 255), 255, 255, 255));
            brush.Freeze();
            dc.DrawEllipse(brush, null, new Point(s.X, s.Y), s.Size * s.Life, s.Size * s.Life);
        }
    }
}
