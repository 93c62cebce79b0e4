/*
 * A DevExpress chart control that plots line-type series fed by up to four IDataProvider sources.
 * A DispatcherTimer polls each provider every 100 ms, parses each returned string value of the
 * form "branch,x,y" into a DataPoint, and appends it to one observable collection. That collection
 * becomes the chart's DataSource once any provider is assigned. The diagram splits the collection
 * into one series per Branch, each built from a series template that dependency-property callbacks
 * rebuild or edit when series type, markers or X scale type change. After each poll the oldest
 * points are trimmed against Capacity, and Dispose stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Xpf.Charts;
using DevExpress.Mvvm.UI.Native;

namespace Ralderel.OAF.Windows.Gauges
{
  public class Chart2DLine : ChartControl, IDisposable
  {
    #region Inner types

    /// <summary>
    /// One parsed sample: Branch selects the series it is drawn in, X holds a double, a DateTime or
    /// null depending on the X scale type at parse time, and Y is the plotted value.
    /// </summary>
    public class DataPoint
    {
      public string Branch { get; set; }
      public object X { get; set; }
      public double Y { get; set; }
    }

    /// <summary>
    /// Collection bound as the chart's DataSource. It offers bulk add and remove that raise a
    /// single change notification instead of one per item.
    /// </summary>
    public class DataPointCollection : ObservableCollection<DataPoint>
    {
      /// <summary>
      /// Items are added to the inner list directly, so no per-item events fire; one Add event then
      /// reports the whole batch. Its starting index is the old count: adding 3 items to 10 gives
      /// index 13 - 3 = 10.
      /// </summary>
      public void AddRange(IList<DataPoint> items)
      {
        foreach (var item in items) Items.Add(item);
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (System.Collections.IList)items, Items.Count - items.Count));
      }

      /// <summary>
      /// Removes the first count items one at a time from index 0 and reports them in one Remove
      /// event at index 0. Because Items[0] is read on each pass, count must not exceed the number
      /// of items.
      /// </summary>
      public void RemoveFromBegin(int count)
      {
        var items = new List<DataPoint>(count);
        for (int i = 0; i < count; i++)
        {
          items.Add(Items[0]);
          Items.RemoveAt(0);
        }
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, items, 0));
      }
    }

    #endregion /* Inner types */

    #region Constants

    /// <summary>
    /// Separates the branch, X and Y fields in each incoming string value.
    /// </summary>
    private const char DATAPOINT_SEPERATOR = ',';
    /// <summary>
    /// Default for Capacity, the number of points beyond which RestrictCapacity trims the
    /// collection.
    /// </summary>
    private const int DEFAULT_CAPACITY = 5000;

    #endregion /* Constants */

    #region Fields

    /// <summary>
    /// Shared store of all points from all providers; it is created once in Initialize and only
    /// ever appended to or trimmed from the front.
    /// </summary>
    private DataPointCollection m_data;
    /// <summary>
    /// Last DataValue taken from each provider, passed back on the next poll; null until that
    /// provider has returned something.
    /// </summary>
    private DataValue m_latestPointEntry1;
    private DataValue m_latestPointEntry2;
    private DataValue m_latestPointEntry3;
    private DataValue m_latestPointEntry4;
    /// <summary>
    /// Lock taken around each timer tick's polling and trimming.
    /// </summary>
    private object m_syncObject;
    private bool m_disposed;
    /// <summary>
    /// Drives polling; set to null by Dispose.
    /// </summary>
    private DispatcherTimer m_timer = new DispatcherTimer();

    #endregion /* Fields */

    #region Dependency properties

    public static readonly DependencyProperty DataEntry1Property;
    public static readonly DependencyProperty DataEntry2Property;
    public static readonly DependencyProperty DataEntry3Property;
    public static readonly DependencyProperty DataEntry4Property;
    public static readonly DependencyProperty SeriesTypeProperty;
    public static readonly DependencyProperty TitleProperty;
    public static readonly DependencyProperty AxisXTitleProperty;
    public static readonly DependencyProperty AxisYTitleProperty;
    public static readonly DependencyProperty AxisXScaleTypeProperty;
    public static readonly DependencyProperty MarkerVisibleProperty;
    public static readonly DependencyProperty MarkerSizeProperty;
    public static readonly DependencyProperty LegendVisibleProperty;
    public static readonly DependencyProperty CapacityProperty;

    static Chart2DLine()
    {
      // Registers every dependency property with its default value and change callback. Capacity
      // defaults to DEFAULT_CAPACITY, MarkerSize to 5, SeriesType to Line and the axis titles to
      // "X" and "Y".
      DependencyPropertyRegistrator<Chart2DLine>.New().
        Register(x => x.DataEntry1, out DataEntry1Property, null, x => x.OnDataEntry1Changed(), FrameworkPropertyMetadataOptions.None).
        Register(x => x.DataEntry2, out DataEntry2Property, null, x => x.OnDataEntry2Changed(), FrameworkPropertyMetadataOptions.None).
        Register(x => x.DataEntry3, out DataEntry3Property, null, x => x.OnDataEntry3Changed(), FrameworkPropertyMetadataOptions.None).
        Register(x => x.DataEntry4, out DataEntry4Property, null, x => x.OnDataEntry4Changed(), FrameworkPropertyMetadataOptions.None).
        Register(x => x.SeriesType, out SeriesTypeProperty, Series2DLineType.Line, x => x.OnSeriesTypeChanged(), FrameworkPropertyMetadataOptions.AffectsRender).
        Register(x => x.Title, out TitleProperty, "", x => x.OnTitleChanged(), FrameworkPropertyMetadataOptions.AffectsRender).
        Register(x => x.AxisXTitle, out AxisXTitleProperty, "X", x => x.OnAxisXTitleChanged(), FrameworkPropertyMetadataOptions.AffectsRender).
        Register(x => x.AxisYTitle, out AxisYTitleProperty, "Y", x => x.OnAxisYTitleChanged(), FrameworkPropertyMetadataOptions.AffectsRender).
        Register(x => x.MarkerVisible, out MarkerVisibleProperty, true, x => x.OnMarkerVisibleChanged(), FrameworkPropertyMetadataOptions.AffectsRender).
        Register(x => x.MarkerSize, out MarkerSizeProperty, 5, x => x.OnMarkerSizeChanged(), FrameworkPropertyMetadataOptions.AffectsRender).
        Register(x => x.LegendVisible, out LegendVisibleProperty, true, x => x.OnLegendVisibleChanged(), FrameworkPropertyMetadataOptions.AffectsRender).
        Register(x => x.AxisXScaleType, out AxisXScaleTypeProperty, ScaleType.Auto, x => x.OnAxisXScaleTypeChanged(), FrameworkPropertyMetadataOptions.AffectsRender).
        Register(x => x.Capacity, out CapacityProperty, DEFAULT_CAPACITY, x => x.OnCapacityChanged(), FrameworkPropertyMetadataOptions.None);
    }

    #endregion /* Dependency properties */

    public Chart2DLine()
    {
      // Must run first so m_data exists before any DataEntry callback can assign it as DataSource.
      Initialize();

      AutoLayout = false;
      CrosshairEnabled = true;

      // The single title read by OnTitleChanged through Titles[0]; its empty content matches
      // Title's default.
      Titles.Add(new Title() { Content = "", HorizontalAlignment = HorizontalAlignment.Center });
      CrosshairOptions = new CrosshairOptions { ShowCrosshairLabels = true, SnapMode = CrosshairSnapMode.NearestArgument };
      // Setting the diagram has to come before the callbacks below, which cast Diagram to
      // XYDiagram2D and dereference it. SeriesDataMember "Branch" makes the chart generate one
      // series per distinct Branch value.
      Diagram = new XYDiagram2D()
      {
        EnableAxisXNavigation = true,
        // Provide properties for the diagram series.
        SeriesDataMember = "Branch",
        // Initialize a diagram axis X
        AxisX = new AxisX2D()
        {
          WholeRange = new Range() { AutoSideMargins = true },
          StickToEnd = true,
          VisualRange = new Range() { AutoSideMargins = true },
          DateTimeScaleOptions = new ContinuousDateTimeScaleOptions(),
          NumericScaleOptions = new ContinuousNumericScaleOptions()
        },
        // Initialize a diagram axis Y
        AxisY = new AxisY2D()
        {
          WholeRange = new Range(),
        },
      };

      // The callbacks are invoked by hand so the defaults take effect; dependency-property
      // callbacks do not fire for default values.
      OnSeriesTypeChanged();
      OnLegendVisibleChanged();
      OnAxisXTitleChanged();
      OnAxisYTitleChanged();

      // The timer starts here, so polling runs from construction until Dispose, even while no
      // provider is set.
      m_timer.Interval = TimeSpan.FromMilliseconds(100);
      m_timer.Tick += Timer_Tick;
      m_timer.Start();
    }

    #region Properties

    /// <summary>
    /// First of four data sources; assigning any of them binds m_data as the chart's DataSource.
    /// </summary>
    public IDataProvider DataEntry1
    {
      get { return (IDataProvider)GetValue(DataEntry1Property); }
      set { SetValue(DataEntry1Property, value); }
    }

    public IDataProvider DataEntry2
    {
      get { return (IDataProvider)GetValue(DataEntry2Property); }
      set { SetValue(DataEntry2Property, value); }
    }

    public IDataProvider DataEntry3
    {
      get { return (IDataProvider)GetValue(DataEntry3Property); }
      set { SetValue(DataEntry3Property, value); }
    }

    public IDataProvider DataEntry4
    {
      get { return (IDataProvider)GetValue(DataEntry4Property); }
      set { SetValue(DataEntry4Property, value); }
    }

    public Series2DLineType SeriesType
    {
      get { return (Series2DLineType)GetValue(SeriesTypeProperty); }
      set { SetValue(SeriesTypeProperty, value); }
    }

    public string Title
    {
      get { return (string)GetValue(TitleProperty); }
      set { SetValue(TitleProperty, value); }
    }

    public string AxisXTitle
    {
      get { return (string)GetValue(AxisXTitleProperty); }
      set { SetValue(AxisXTitleProperty, value); }
    }

    public string AxisYTitle
    {
      get { return (string)GetValue(AxisYTitleProperty); }
      set { SetValue(AxisYTitleProperty, value); }
    }

    public bool MarkerVisible
    {
      get { return (bool)GetValue(MarkerVisibleProperty); }
      set { SetValue(MarkerVisibleProperty, value); }
    }

    public int MarkerSize
    {
      get { return (int)GetValue(MarkerSizeProperty); }
      set { SetValue(MarkerSizeProperty, value); }
    }

    public bool LegendVisible
    {
      get { return (bool)GetValue(LegendVisibleProperty); }
      set { SetValue(LegendVisibleProperty, value); }
    }

    public ScaleType AxisXScaleType
    {
      get { return (ScaleType)GetValue(AxisXScaleTypeProperty); }
      set { SetValue(AxisXScaleTypeProperty, value); }
    }

    /// <summary>
    /// The limit is checked only after each timer tick, so the collection can briefly exceed it by
    /// up to one tick's worth of points.
    /// </summary>
    public int Capacity
    {
      get { return (int)GetValue(CapacityProperty); }
      set { SetValue(CapacityProperty, value); }
    }

    #endregion /* Properties */

    #region Overriders chart properties

    /// <summary>
    /// Each of these forwards to the matching base-class member; the class's own code reaches the
    /// chart through these names.
    /// </summary>
    private new object DataSource { get { return base.DataSource; } set { base.DataSource = value; } }
    private new Diagram Diagram { get { return base.Diagram; } set { base.Diagram = value; } }
    private new Legend Legend { get { return base.Legend; } set { base.Legend = value; } }
    private new CrosshairOptions CrosshairOptions { get { return base.CrosshairOptions; } set { base.CrosshairOptions = value; } }
    private new ChartPrintOptions PrintOptions { get { return base.PrintOptions; } set { base.PrintOptions = value; } }
    private new Palette Palette { get { return base.Palette; } set { base.Palette = value; } }
    private new IndicatorsPalette IndicatorsPalette { get { return base.IndicatorsPalette; } set { base.IndicatorsPalette = value; } }
    private new object SelectedItem { get { return base.SelectedItem; } set { base.SelectedItem = value; } }
    private new System.Collections.IList SelectedItems { get { return base.SelectedItems; } set { base.SelectedItems = value; } }
    private new ChartToolTipController ToolTipController { get { return base.ToolTipController; } set { base.ToolTipController = value; } }
    private new ToolTipOptions ToolTipOptions { get { return base.ToolTipOptions; } set { base.ToolTipOptions = value; } }

    #endregion /* Overriders chart properties */

    #region IDisposable implementation

    /// <summary>
    /// m_disposed makes repeated calls do nothing. Only the disposing path touches the timer: it
    /// stops it, detaches the handler and drops the reference.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!m_disposed)
      {
        if (disposing)
        {
          m_timer.Stop();
          m_timer.Tick -= Timer_Tick;
          m_timer = null;
        }

        m_disposed = true;
      }
    }

    public void Dispose()
    {
      Dispose(true);
    }

    #endregion /* IDisposable implementation */

    #region Implementation

    /// <summary>
    /// Resets the point store, the four last-seen entries and the lock object.
    /// </summary>
    private void Initialize()
    {
      m_data = new DataPointCollection();
      m_latestPointEntry1 = null;
      m_latestPointEntry2 = null;
      m_latestPointEntry3 = null;
      m_latestPointEntry4 = null;
      m_syncObject = new object();
    }

    /// <summary>
    /// Binds m_data as DataSource the first time a non-null provider arrives; later changes,
    /// including setting it back to null, leave the binding in place. The other three entries
    /// behave the same.
    /// </summary>
    private void OnDataEntry1Changed()
    {
      if (DataEntry1 != null && DataSource == null)
      {
        DataSource = m_data;
      }
    }

    private void OnDataEntry2Changed()
    {
      if (DataEntry2 != null && DataSource == null)
      {
        DataSource = m_data;
      }
    }

    private void OnDataEntry3Changed()
    {
      if (DataEntry3 != null && DataSource == null)
      {
        DataSource = m_data;
      }
    }

    private void OnDataEntry4Changed()
    {
      if (DataEntry4 != null && DataSource == null)
      {
        DataSource = m_data;
      }
    }

    /// <summary>
    /// Builds a new series template each time, copying the current marker settings and X scale
    /// type. The point series takes only MarkerSize.
    /// </summary>
    private void OnSeriesTypeChanged()
    {
      Series diagramSeries = null;
      // Any unlisted SeriesType value falls back to a plain line series, the same as Line.
      switch (SeriesType)
      {
        case Series2DLineType.Point:
          diagramSeries = new PointSeries2D()
          {
            MarkerSize = MarkerSize
          };
          break;
        case Series2DLineType.Line:
          diagramSeries = new LineSeries2D()
          {
            MarkerSize = MarkerSize,
            MarkerVisible = MarkerVisible
          };
          break;
        case Series2DLineType.StackedLine:
          diagramSeries = new LineStackedSeries2D()
          {
            MarkerSize = MarkerSize,
            MarkerVisible = MarkerVisible
          };
          break;
        case Series2DLineType.FullStackedLine:
          diagramSeries = new LineFullStackedSeries2D()
          {
            MarkerSize = MarkerSize,
            MarkerVisible = MarkerVisible
          };
          break;
        case Series2DLineType.StepLine:
          diagramSeries = new LineStepSeries2D()
          {
            MarkerSize = MarkerSize,
            MarkerVisible = MarkerVisible
          };
          break;
        case Series2DLineType.ScatterLine:
          diagramSeries = new LineScatterSeries2D()
          {
            MarkerSize = MarkerSize,
            MarkerVisible = MarkerVisible
          };
          break;
        case Series2DLineType.Spline:
          diagramSeries = new SplineSeries2D()
          {
            MarkerSize = MarkerSize,
            MarkerVisible = MarkerVisible
          };
          break;
        default:
          diagramSeries = new LineSeries2D()
          {
            MarkerSize = MarkerSize,
            MarkerVisible = MarkerVisible
          };
          break;
      }
      // ArgumentDataMember and ValueDataMember name the DataPoint properties X and Y, so the chart
      // reads arguments and values from each point by these names.
      diagramSeries.ArgumentScaleType = AxisXScaleType;
      diagramSeries.ArgumentDataMember = "X";
      diagramSeries.ValueDataMember = "Y";
      diagramSeries.AnimationAutoStartMode = AnimationAutoStartMode.SetStartState;
      // Assigning a new template replaces the one the marker and scale callbacks edit in place, so
      // those settings are copied into it above.
      Diagram.SeriesTemplate = diagramSeries;
    }

    /// <summary>
    /// Relies on the title added in the constructor being at index 0.
    /// </summary>
    private void OnTitleChanged()
    {
      Titles[0].Content = Title;
    }

    private void OnAxisXTitleChanged()
    {
      (Diagram as XYDiagram2D).AxisX.Title = new AxisTitle() { Content = AxisXTitle };
    }

    private void OnAxisYTitleChanged()
    {
      (Diagram as XYDiagram2D).AxisY.Title = new AxisTitle() { Content = AxisYTitle };
    }

    /// <summary>
    /// The as cast matches LineSeries2D and any type derived from it; a point template is left
    /// unchanged here.
    /// </summary>
    private void OnMarkerVisibleChanged()
    {
      var lineSeries = (Diagram as XYDiagram2D).SeriesTemplate as LineSeries2D;
      if (lineSeries != null) lineSeries.MarkerVisible = MarkerVisible;
    }

    /// <summary>
    /// Point series take only the size, so both template kinds are checked separately.
    /// </summary>
    private void OnMarkerSizeChanged()
    {
      var lineSeries = (Diagram as XYDiagram2D).SeriesTemplate as LineSeries2D;
      if (lineSeries != null) lineSeries.MarkerSize = MarkerSize;
      var pointSeries = (Diagram as XYDiagram2D).SeriesTemplate as PointSeries2D;
      if (pointSeries != null) pointSeries.MarkerSize = MarkerSize;
    }

    /// <summary>
    /// Turning the legend on creates a fresh Legend each time; off removes it by setting null.
    /// </summary>
    private void OnLegendVisibleChanged()
    {
      Legend = LegendVisible ? new Legend() : null;
    }

    /// <summary>
    /// Only the template changes. Points already stored keep the X parsed under the old scale type,
    /// while SetDataPoint uses the new type for later points.
    /// </summary>
    private void OnAxisXScaleTypeChanged()
    {
      var series = (Diagram as XYDiagram2D).SeriesTemplate;
      if (series != null) series.ArgumentScaleType = AxisXScaleType;
    }

    /// <summary>
    /// Nothing happens on change; a new Capacity is applied by RestrictCapacity on the next timer
    /// tick.
    /// </summary>
    private void OnCapacityChanged()
    {
    }

    /// <summary>
    /// Runs on the dispatcher thread. Within one tick, all four providers are read in order before
    /// trimming, so points from every provider count toward the capacity check.
    /// </summary>
    private void Timer_Tick(object sender, EventArgs e)
    {
      lock (m_syncObject)
      {
        QueryDataFromProvider(DataEntry1, ref m_latestPointEntry1);
        QueryDataFromProvider(DataEntry2, ref m_latestPointEntry2);
        QueryDataFromProvider(DataEntry3, ref m_latestPointEntry3);
        QueryDataFromProvider(DataEntry4, ref m_latestPointEntry4);
        RestrictCapacity();
      }
    }

    /// <summary>
    /// Asks the provider for values using the last entry it returned and the count 100. On a
    /// non-empty result, every value is parsed and the ref field is moved to the last one, so the
    /// caller's stored entry advances.
    /// </summary>
    private void QueryDataFromProvider(IDataProvider provider, ref DataValue latestPointEntry)
    {
      if (provider != null)
      {
        var values = provider.Take(latestPointEntry, 100);
        if (values.Count() > 0)
        {
          foreach (DataValue item in values)
          {
            // The as cast turns any non-string value into null, which SetDataPoint ignores.
            SetDataPoint(item.Value as string);
          }

          // Left unchanged when nothing was returned, so the next poll repeats the same request.
          latestPointEntry = values.Last();
        }
      }
    }

    /// <summary>
    /// Parses one "branch,x,y" string and appends it to m_data. Example: "A,2.5,10" with a
    /// Numerical X scale adds Branch "A", X 2.5, Y 10.
    /// </summary>
    private void SetDataPoint(string dataPoint)
    {
      if (string.IsNullOrEmpty(dataPoint)) return;

      // Empty fields are dropped, so ",2,3" yields only two parts and the point is discarded by
      // the length check. Fields past the third are ignored.
      var splittedDataPoint = dataPoint.Split(new char[] { DATAPOINT_SEPERATOR }, StringSplitOptions.RemoveEmptyEntries);
      if (splittedDataPoint.Length < 3) return;

      // A point whose Y is not a number is ignored. Numbers are read with the invariant culture,
      // as the fields are separated by commas.
      double y;
      if (!double.TryParse(splittedDataPoint[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out y)) return;

      // X stays null for the Auto scale type, any other unlisted scale type, or a failed parse;
      // the point is still added with that null X.
      object x = null;
      switch (AxisXScaleType)
      {
        case ScaleType.Numerical:
          double number;
          if (double.TryParse(splittedDataPoint[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number)) x = number;
          break;
        case ScaleType.DateTime:
          DateTime dateTime;
          // Unlike the numeric fields, dates are parsed with the current culture.
          if (DateTime.TryParse(splittedDataPoint[1], out dateTime)) x = dateTime;
          break;
      }

      m_data.Add(new DataPoint()
      {
        Branch = splittedDataPoint[0],
        X = x,
        Y = y
      });
    }

    /// <summary>
    /// Finds the earliest point, after the first, that shares the first point's branch and leaves
    /// fewer than Capacity points from it to the end, then removes everything before it. Example:
    /// Capacity 5 with seven points in branch A removes 3 and keeps 4.
    /// </summary>
    private void RestrictCapacity()
    {
      if (m_data.Count > Capacity)
      {
        // Cutting at a point of the same branch is what the loop below relies on to choose where
        // the kept data starts.
        var lastBranch = m_data[0].Branch;
        var pointCountToRemove = 0;

        for (int i = 1; i < m_data.Count; i++)
        {
          // Example with Capacity 5 and branches A,B,A,B,A,B,A: i=2 leaves 5 (not fewer than 5),
          // so the loop goes on until i=4, which leaves 3 and sets the cut there.
          if (m_data[i].Branch == lastBranch && (m_data.Count - i) < Capacity)
          {
            pointCountToRemove = i;
            break;
          }
        }

        // If no index qualified, zero points are removed and the collection stays over Capacity
        // until a later tick.
        m_data.RemoveFromBegin(pointCountToRemove);
      }
    }

    #endregion /* Implementation  */
  }
}
