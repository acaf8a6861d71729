// Stand-in for LiveCharts.Wpf (0.9 API; not served by NuGet here), written for this project from
// its callers, only the members PlatinumTools calls, plus the chart control that draws them.
using System.Collections.Specialized;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace LiveCharts.Wpf;

public class LineSeries : ISeriesView
{
    public string Title { get; set; } = string.Empty;

    public IChartValues Values { get; set; } = new ChartValues<double>();

    /// <summary>Drawn at each point; null draws the line alone.</summary>
    public Geometry? PointGeometry { get; set; } = new EllipseGeometry(new Point(), 3, 3);
}

/// <summary>
/// Draws each series as a line across the chart's width, scaled between the lowest and highest
/// value of all series, with the two labelled on the left. Redraws when the series or their values
/// change.
/// </summary>
public class CartesianChart : FrameworkElement
{
    private const double LabelWidth = 50, Pad = 10;
    private static readonly Brush[] Palette = [Brushes.OrangeRed, Brushes.SeaGreen, Brushes.MediumPurple];
    private readonly List<INotifyCollectionChanged> _watched = [];

    public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(nameof(Series),
        typeof(SeriesCollection), typeof(CartesianChart), new PropertyMetadata(null, (d, _) => ((CartesianChart)d).Watch()));

    public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register(nameof(LabelFormatter),
        typeof(Func<double, string>), typeof(CartesianChart), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public SeriesCollection? Series
    {
        get => (SeriesCollection?)GetValue(SeriesProperty);
        set => SetValue(SeriesProperty, value);
    }

    /// <summary>Writes the value labels; plain numbers when null.</summary>
    public Func<double, string>? LabelFormatter
    {
        get => (Func<double, string>?)GetValue(LabelFormatterProperty);
        set => SetValue(LabelFormatterProperty, value);
    }

    private void Watch()
    {
        foreach (INotifyCollectionChanged source in _watched) source.CollectionChanged -= OnChanged;
        _watched.Clear();
        if (Series is { } series)
        {
            _watched.Add(series);
            _watched.AddRange(series.Select(s => s.Values).OfType<INotifyCollectionChanged>());
        }

        foreach (INotifyCollectionChanged source in _watched) source.CollectionChanged += OnChanged;
        InvalidateVisual();
    }

    private void OnChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (sender is SeriesCollection) Watch();
        else InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        var lines = (Series ?? []).Select(s => (Series: s, Points: (s.Values ?? new ChartValues<double>()).Cast<object>().Select(Convert.ToDouble).ToArray())).ToList();
        double[] all = lines.SelectMany(l => l.Points).ToArray();
        double width = ActualWidth - LabelWidth - Pad, height = ActualHeight - 2 * Pad;
        if (all.Length == 0 || width <= 0 || height <= 0) return;

        double min = all.Min(), max = all.Max();
        if (max == min) (min, max) = (min - 1, max + 1);
        Brush text = TextElement.GetForeground(this);
        var axis = new Pen(Brushes.Gray, 1);
        dc.DrawLine(axis, new Point(LabelWidth, Pad), new Point(LabelWidth, Pad + height));
        dc.DrawLine(axis, new Point(LabelWidth, Pad + height), new Point(LabelWidth + width, Pad + height));
        Func<double, string> format = LabelFormatter ?? (v => v.ToString("G4", CultureInfo.CurrentCulture));
        DrawText(dc, format(max), text, new Point(0, Pad));
        DrawText(dc, format(min), text, new Point(0, Pad + height - 14));

        for (int i = 0; i < lines.Count; i++)
        {
            double[] points = lines[i].Points;
            if (points.Length == 0) continue;
            Brush brush = i == 0 ? TryFindResource("MahApps.Brushes.Accent") as Brush ?? Brushes.SteelBlue : Palette[(i - 1) % Palette.Length];
            Point At(int k) => new(LabelWidth + (points.Length == 1 ? 0 : k * width / (points.Length - 1)),
                Pad + (max - points[k]) / (max - min) * height);

            var line = new StreamGeometry();
            using (StreamGeometryContext context = line.Open())
            {
                context.BeginFigure(At(0), false, false);
                context.PolyLineTo(Enumerable.Range(1, points.Length - 1).Select(At).ToList(), true, true);
            }

            dc.DrawGeometry(null, new Pen(brush, 2), line);
            if (lines[i].Series is LineSeries { PointGeometry: { } mark })
            {
                for (int k = 0; k < points.Length; k++)
                {
                    dc.PushTransform(new TranslateTransform(At(k).X, At(k).Y));
                    dc.DrawGeometry(brush, null, mark);
                    dc.Pop();
                }
            }

            DrawText(dc, lines[i].Series.Title, brush, new Point(LabelWidth + 5, Pad + 16 * i));
        }
    }

    private void DrawText(DrawingContext dc, string value, Brush brush, Point at)
        => dc.DrawText(new FormattedText(value, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            new Typeface("Segoe UI"), 12, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip), at);
}
