/*
 * Draws a circular percentage gauge entirely in OnRender instead of a template. Every property is
 * registered with AffectsRender, so changing any of them triggers a repaint. Rendering draws a
 * full grey track ring, then an accent arc clockwise from twelve o'clock proportional to Value. It
 * then stacks three centred text lines: the value, the upper-cased label and the detail. Geometry
 * scales with the smaller of the two actual dimensions.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace UpdateForgeUltimate.Controls;

public sealed class RadialGauge : FrameworkElement
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(RadialGauge), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(nameof(Label), typeof(string), typeof(RadialGauge), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty DetailProperty = DependencyProperty.Register(nameof(Detail), typeof(string), typeof(RadialGauge), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty ValueTextProperty = DependencyProperty.Register(nameof(ValueText), typeof(string), typeof(RadialGauge), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty AccentProperty = DependencyProperty.Register(nameof(Accent), typeof(Brush), typeof(RadialGauge), new FrameworkPropertyMetadata(Brushes.Cyan, FrameworkPropertyMetadataOptions.AffectsRender));

    public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
    public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
    public Brush Accent { get => (Brush)GetValue(AccentProperty); set => SetValue(AccentProperty, value); }
    public string ValueText { get => (string)GetValue(ValueTextProperty); set => SetValue(ValueTextProperty, value); }

    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);
        // For a 200 by 200 element: size 200, radius max(10, 86) = 86, thickness max(8, 13) = 13.
        // The floors keep the ring visible when the element is very small.
        double size = Math.Min(ActualWidth, ActualHeight);
        double radius = Math.Max(10, size / 2 - 14);
        double thickness = Math.Max(8, size * .065);
        // The centre sits 3 units above the true middle to leave room for the text lines below it.
        Point center = new(ActualWidth / 2, ActualHeight / 2 - 3);
        Pen track = new(new SolidColorBrush(Color.FromRgb(36,48,68)), thickness);
        dc.DrawEllipse(null, track, center, radius, radius);
        double v = Math.Clamp(Value, 0, 100);
        // The sweep is capped just short of 360 because an arc whose end point equals its start
        // point draws nothing, so a full 100 would show an empty ring.
        double sweep = v / 100 * 359.99;
        // Sweeps of 0.1 degrees or less skip the arc entirely. That applies to Value below about
        // 0.028, including 0 and negatives after clamping.
        if (sweep > .1) {
            Point start = PointAt(center, radius, -90), end = PointAt(center, radius, -90 + sweep);
            PathFigure fig = new() { StartPoint = start };
            // The large-arc flag must be set past 180 degrees, or the shorter arc between the
            // points would be drawn. For example, Value 75 gives a sweep of about 270, with the
            // end near nine o'clock, and the large arc.
            fig.Segments.Add(new ArcSegment(end, new Size(radius, radius), 0, sweep > 180, SweepDirection.Clockwise, true));
            PathGeometry geom = new(new[] { fig });
            Pen pen = new(Accent, thickness) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
            dc.DrawGeometry(null, pen, geom);
        }
        // Without ValueText, the clamped value is shown rounded, so 42.6 shows "43%".
        DrawText(dc, string.IsNullOrWhiteSpace(ValueText) ? $"{v:0}%" : ValueText, 27, FontWeights.SemiBold, center.Y - 22, Brushes.White);
        DrawText(dc, Label?.ToUpperInvariant(), 11, FontWeights.SemiBold, center.Y + 12, Accent);
        DrawText(dc, Detail, 10, FontWeights.Normal, center.Y + 33, new SolidColorBrush(Color.FromRgb(142,156,178)));
    }
    /// <summary>
    /// Converts degrees to a point on the circle. Screen Y grows downward, so -90 is the top and
    /// increasing angles run clockwise.
    /// </summary>
    private static Point PointAt(Point c, double r, double deg) { double a = deg * Math.PI / 180; return new Point(c.X + Math.Cos(a) * r, c.Y + Math.Sin(a) * r); }
    private void DrawText(DrawingContext dc, string? text, double size, FontWeight weight, double y, Brush brush)
    {
        FormattedText t = new(text ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(new FontFamily("Segoe UI Variable Text"), FontStyles.Normal, weight, FontStretches.Normal), size, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        // Centres each line horizontally. The y argument is the top of the text, not its baseline.
        dc.DrawText(t, new Point((ActualWidth - t.Width) / 2, y));
    }
}
