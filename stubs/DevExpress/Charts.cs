// Stand-in for the chart control of DevExpress WPF (DevExpress.Xpf.Charts), which no registry
// serves here: plain WPF classes with only the members the Ralderel line chart uses. It draws
// nothing.
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Charts
{
    public enum ScaleType { Auto, Numerical, DateTime }
    public enum AnimationAutoStartMode { SetStartState }
    public enum CrosshairSnapMode { NearestArgument }

    public class Title : FrameworkElement
    {
        public object Content { get; set; }
    }

    public class AxisTitle
    {
        public object Content { get; set; }
    }

    public class Range
    {
        public bool AutoSideMargins { get; set; }
    }

    public class ContinuousDateTimeScaleOptions { }
    public class ContinuousNumericScaleOptions { }

    public class Axis2D
    {
        public Range WholeRange { get; set; }
        public AxisTitle Title { get; set; }
    }

    public class AxisX2D : Axis2D
    {
        public Range VisualRange { get; set; }
        public bool StickToEnd { get; set; }
        public ContinuousDateTimeScaleOptions DateTimeScaleOptions { get; set; }
        public ContinuousNumericScaleOptions NumericScaleOptions { get; set; }
    }

    public class AxisY2D : Axis2D { }

    public class Series
    {
        public string ArgumentDataMember { get; set; }
        public string ValueDataMember { get; set; }
        public AnimationAutoStartMode AnimationAutoStartMode { get; set; }
        public ScaleType ArgumentScaleType { get; set; }
    }

    public class PointSeries2D : Series
    {
        public int MarkerSize { get; set; }
    }

    public class LineSeries2D : Series
    {
        public int MarkerSize { get; set; }
        public bool MarkerVisible { get; set; }
    }

    public class LineStackedSeries2D : LineSeries2D { }
    public class LineFullStackedSeries2D : LineSeries2D { }
    public class LineStepSeries2D : LineSeries2D { }
    public class LineScatterSeries2D : LineSeries2D { }
    public class SplineSeries2D : LineSeries2D { }

    public class Diagram
    {
        public string SeriesDataMember { get; set; }
        public Series SeriesTemplate { get; set; }
    }

    public class XYDiagram2D : Diagram
    {
        public bool EnableAxisXNavigation { get; set; }
        public AxisX2D AxisX { get; set; }
        public AxisY2D AxisY { get; set; }
    }

    public class CrosshairOptions
    {
        public bool ShowCrosshairLabels { get; set; }
        public CrosshairSnapMode SnapMode { get; set; }
    }

    public class Legend { }
    public class ChartPrintOptions { }
    public class Palette { }
    public class IndicatorsPalette { }
    public class ChartToolTipController { }
    public class ToolTipOptions { }

    /// <summary>
    /// These are plain properties, so they cannot be bound or styled in XAML, unlike DevExpress,
    /// where they are dependency properties.
    /// </summary>
    public class ChartControl : Control
    {
        public bool AutoLayout { get; set; }
        public bool CrosshairEnabled { get; set; }
        /// <summary>
        /// In this stub Titles is a List&lt;Title&gt;, unlike DevExpress, which uses its own title
        /// collection.
        /// </summary>
        public List<Title> Titles { get; } = new List<Title>();
        public CrosshairOptions CrosshairOptions { get; set; }
        public Diagram Diagram { get; set; }
        /// <summary>
        /// The data set here is only stored, whereas DevExpress builds series from it through the
        /// diagram's SeriesDataMember and SeriesTemplate.
        /// </summary>
        public object DataSource { get; set; }
        public Legend Legend { get; set; }
        public ChartPrintOptions PrintOptions { get; set; }
        public Palette Palette { get; set; }
        public IndicatorsPalette IndicatorsPalette { get; set; }
        public object SelectedItem { get; set; }
        public IList SelectedItems { get; set; }
        public ChartToolTipController ToolTipController { get; set; }
        public ToolTipOptions ToolTipOptions { get; set; }
    }
}
