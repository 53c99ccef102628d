/*
 * Paints a brush stroke along the mouse path whose width shrinks as the mouse moves faster, plus
 * occasional splatter dots during fast moves. Update records position and speed on each call, caps
 * and ages the stroke points, and spawns, decays and removes splats. Render draws each stroke
 * segment as a round-capped line and then draws the splats as shrinking dots.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace AlbeRix.Effects;

public class PaintBrushEffect : IEffect
{
    public string Name => "Paint Brush";
    private readonly List<TrailPoint> _points = new();
    private readonly List<Splat> _splats = new();
    private readonly Random _rng = new();

    public void Init() { _points.Clear(); _splats.Clear(); }
    public void Reset() { _points.Clear(); _splats.Clear(); }

    private struct TrailPoint
    {
        public double X, Y, Speed, Life;
    }
    private struct Splat
    {
        public double X, Y, Size, Life, Decay;
    }

    public void Update(double mx, double my, double dt, UserConfig c, double speed)
    {
        int maxTrail = Math.Min(c.TrailLength * 2, 150);
        _points.Add(new TrailPoint { X = mx, Y = my, Speed = speed, Life = 1.0 });
        while (_points.Count > maxTrail) _points.RemoveAt(0);

        int maxSplats = Math.Min(c.ParticleDensity, 60);
        // Splats need speed above 150 and then appear on about one call in five, scattered up to
        // 20 pixels around the cursor.
        if (speed > 150 && _rng.NextDouble() < 0.2 && _splats.Count < maxSplats)
        {
            _splats.Add(new Splat
            {
                X = mx + (_rng.NextDouble() - 0.5) * 40,
                Y = my + (_rng.NextDouble() - 0.5) * 40,
                Size = (2 + _rng.NextDouble() * 6) * (c.Size / 50.0),
                Life = 1.0,
                Decay = (0.5 + _rng.NextDouble()) * (c.FadeSpeed / 50.0)
            });
        }

        for (int i = 0; i < _points.Count; i++)
        {
            var p = _points[i];
            // Stroke points age at half the rate of splat decay; at fade speed 50 a point expires
            // after 2 seconds.
            p.Life -= (c.FadeSpeed / 50.0) * dt * 0.5;
            _points[i] = p;
        }
        while (_points.Count > 0 && _points[0].Life <= 0)
            _points.RemoveAt(0);

        for (int i = _splats.Count - 1; i >= 0; i--)
        {
            var s = _splats[i];
            s.Life -= s.Decay * dt;
            if (s.Life <= 0) { _splats.RemoveAt(i); continue; }
            _splats[i] = s;
        }
    }

    public void Render(DrawingContext dc, UserConfig c)
    {
        if (_points.Count < 2) return;
        var mc = c.GetMediaColor();

        for (int i = 1; i < _points.Count; i++)
        {
            var p1 = _points[i - 1];
            var p2 = _points[i];
            // Faster movement thins the stroke: speed 0 gives 30, speed 400 gives 10, and speed
            // 540 or more hits the floor of 3. The result is then scaled by size.
            double width = Math.Clamp(30 - p2.Speed * 0.05, 3, 40) * (c.Size / 50.0);
            // Each segment takes the alpha of its newer end point.
            var pen = new Pen(new SolidColorBrush(Color.FromArgb(
                (byte)(p2.Life * (c.Opacity / 100.0) * 255), mc.R, mc.G, mc.B)), width);
            pen.StartLineCap = PenLineCap.Round;
            pen.EndLineCap = PenLineCap.Round;
            pen.Freeze();
            dc.DrawLine(pen, new Point(p1.X, p1.Y), new Point(p2.X, p2.Y));
        }

        foreach (var s in _splats)
        {
            var brush = new SolidColorBrush(Color.FromArgb(
                (byte)(s.Life * (c.Opacity / 100.0) * 0.6 * 255), mc.R, mc.G, mc.B));
            brush.Freeze();
            dc.DrawEllipse(brush, null, new Point(s.X, s.Y), s.Size * s.Life, s.Size * s.Life);
        }
    }
}
