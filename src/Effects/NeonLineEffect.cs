/*
 * Draws a neon line that follows recent mouse positions. Update appends the current position on
 * each call, trims the oldest points past the cap, ages every point and drops expired ones from
 * the front. Render builds one polyline and strokes it three times: a wide faint glow, a medium
 * tinted line, and finally a thin bright white core on top.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace AlbeRix.Effects;

public class NeonLineEffect : IEffect
{
    public string Name => "Neon Line";
    private readonly List<TrailPoint> _trail = new();

    public void Init() => _trail.Clear();
    public void Reset() => _trail.Clear();

    private struct TrailPoint
    {
        public double X, Y, Life;
    }

    public void Update(double mx, double my, double dt, UserConfig c, double speed)
    {
        // Trail length 50 allows 100 points, and 75 or more is clamped to 150.
        int maxTrail = System.Math.Min(c.TrailLength * 2, 150);
        _trail.Add(new TrailPoint { X = mx, Y = my, Life = 1.0 });
        while (_trail.Count > maxTrail) _trail.RemoveAt(0);

        for (int i = 0; i < _trail.Count; i++)
        {
            var t = _trail[i];
            t.Life -= (c.FadeSpeed / 80.0) * dt;
            _trail[i] = t;
        }
        // Points are appended in order and all age at the same rate, so the oldest sit at the
        // front and expire first.
        while (_trail.Count > 0 && _trail[0].Life <= 0)
            _trail.RemoveAt(0);
    }

    public void Render(DrawingContext dc, UserConfig c)
    {
        // A line needs at least two points.
        if (_trail.Count < 2) return;
        var mc = c.GetMediaColor();
        // Size 50 gives a 4-pixel core, and the other pens are 2.5 and 4 times wider.
        double width = c.Size / 50.0 * 4;

        var geo = new StreamGeometry();
        using (var ctx = geo.Open())
        {
            ctx.BeginFigure(new Point(_trail[0].X, _trail[0].Y), false, false);
            for (int i = 1; i < _trail.Count; i++)
                ctx.LineTo(new Point(_trail[i].X, _trail[i].Y), true, true);
        }
        geo.Freeze();

        // outer glow
        var outerPen = new Pen(new SolidColorBrush(Color.FromArgb(
            (byte)(0.08 * (c.Opacity / 100.0) * 255), mc.R, mc.G, mc.B)), width * 4);
        outerPen.StartLineCap = PenLineCap.Round;
        outerPen.EndLineCap = PenLineCap.Round;
        outerPen.Freeze();
        dc.DrawGeometry(null, outerPen, geo);

        // line
        var linePen = new Pen(new SolidColorBrush(Color.FromArgb(
            (byte)(0.15 * (c.Opacity / 100.0) * 255), mc.R, mc.G, mc.B)), width * 2.5);
        linePen.StartLineCap = PenLineCap.Round;
        linePen.EndLineCap = PenLineCap.Round;
        linePen.Freeze();
        dc.DrawGeometry(null, linePen, geo);

        // core
        var corePen = new Pen(new SolidColorBrush(Color.FromArgb(
            (byte)(0.9 * (c.Opacity / 100.0) * 255), 255, 255, 255)), width);
        corePen.StartLineCap = PenLineCap.Round;
        corePen.EndLineCap = PenLineCap.Round;
        corePen.Freeze();
        dc.DrawGeometry(null, corePen, geo);
    }
}
