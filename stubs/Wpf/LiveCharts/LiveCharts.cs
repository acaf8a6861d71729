// Stand-in for LiveCharts (0.9 API; not served by NuGet here), written for this project from its
// callers, only the members PlatinumTools calls.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace LiveCharts;

/// <summary>The values of one series; a chart redraws when they change.</summary>
public interface IChartValues : IList, INotifyCollectionChanged
{
}

public class ChartValues<T> : ObservableCollection<T>, IChartValues
{
}

public interface ISeriesView
{
    string Title { get; set; }

    IChartValues Values { get; set; }
}

public class SeriesCollection : ObservableCollection<ISeriesView>
{
}
