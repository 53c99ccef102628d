/*
 * Draws a ribbon behind the mouse that widens and strengthens toward the newest point and shifts
 * colour with movement speed. Update records position and speed on each call, caps the trail, ages
 * the points and drops expired ones from the front. Render turns each pair of consecutive points
 * into a filled quad offset along the segment's normal.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace AlbeRix.Effects;

public class RibbonEffect : IEffect
{
    public string Name => "Ribbon";
    private readonly List<TrailPoint> _trail = new();

    public void Init() => _trail.Clear();
    public void Reset() => _trail.Clear();

    private struct TrailPoint
    {
        public double X, Y, Speed, Life;
    }

    public void Update(double mx, double my, double dt, UserConfig c, double speed)
    {
        int maxTrail = System.Math.Min((int)(c.TrailLength * 1.5), 120);
        _trail.Add(new TrailPoint { X = mx, Y = my, Speed = speed, Life = 1.0 });
        while (_trail.Count > maxTrail) _trail.RemoveAt(0);

        for (int i = 0; i < _trail.Count; i++)
        {
            var t = _trail[i];
            t.Life -= (c.FadeSpeed / 80.0) * dt;
            _trail[i] = t;
        }
        while (_trail.Count > 0 && _trail[0].Life <= 0) _trail.RemoveAt(0);
    }

    public void Render(DrawingContext dc, UserConfig c)
    {
        // The loop below starts at index 2, so at least three points are needed to draw any quad.
        if (_trail.Count < 3) return;
        var mc = c.GetMediaColor();

        for (int i = 2; i < _trail.Count; i++)
        {
            var p1 = _trail[i - 1];
            var p2 = _trail[i];
            double dx = p2.X - p1.X, dy = p2.Y - p1.Y;
            // The added 0.01 keeps the division finite when two consecutive points coincide; (nx,
            // ny) is the unit normal.
            double len = System.Math.Sqrt(dx * dx + dy * dy) + 0.01;
            double nx = -dy / len, ny = dx / len;
            // Speed 250 gives thickness 0.5, which means width 17.5 at size 50 and a colour shift
            // of red +30, green −9 and blue −15.
            double thickness = System.Math.Clamp(p2.Speed / 500.0, 0.1, 1.0);
            double w = (5 + thickness * 25) * (c.Size / 50.0);
            // Progress runs from near 0 at the oldest point to near 1 at the newest, tapering both
            // width and alpha toward the tail.
            double progress = (double)i / _trail.Count;
            double ribbonW = w * progress * p2.Life;
            double colorShift = thickness * 60;

            byte r = (byte)System.Math.Clamp(mc.R + colorShift, 0, 255);
            byte g = (byte)System.Math.Clamp(mc.G - colorShift * 0.3, 0, 255);
            byte b = (byte)System.Math.Clamp(mc.B - colorShift * 0.5, 0, 255);
            double alpha = progress * p2.Life * (c.Opacity / 100.0) * 0.7;

            var geo = new StreamGeometry();
            using (var ctx = geo.Open())
            {
                ctx.BeginFigure(new Point(p1.X + nx * ribbonW, p1.Y + ny * ribbonW), true, true);
                ctx.LineTo(new Point(p2.X + nx * ribbonW, p2.Y + ny * ribbonW), false, false);
                ctx.LineTo(new Point(p2.X - nx * ribbonW, p2.Y - ny * ribbonW), false, false);
                ctx.LineTo(new Point(p1.X - nx * ribbonW, p1.Y - ny * ribbonW), false, false);
            }
            geo.Freeze();

            var brush = new SolidColorBrush(Color.FromArgb((byte)(alpha * 255), r, g, b));
            brush.Freeze();
            dc.DrawGeometry(brush, null, geo);
        }
    }
}
