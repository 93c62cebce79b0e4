// Stand-in for the gauge controls of DevExpress WPF (DevExpress.Xpf.Gauges), which no registry
// serves here: plain WPF classes with only the members the Ralderel gauges use. They draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Gauges
{
    /// <summary>
    /// Only Absolute exists in this stub; the DevExpress enum also has Percent, which gives a range
    /// value as a share of the scale rather than as a scale value.
    /// </summary>
    public enum RangeValueType { Absolute }

    public struct RangeValue
    {
        public RangeValue(double value, RangeValueType type = RangeValueType.Absolute)
        {
            Value = value;
            RangeValueType = type;
        }

        public double Value { get; }
        public RangeValueType RangeValueType { get; }
    }

    /// <summary>
    /// A predefined element, such as a model, by its type.
    /// </summary>
    public class PredefinedElementKind
    {
        public PredefinedElementKind(Type type)
        {
            Type = type;
        }

        public Type Type { get; }

        /// <summary>
        /// The classes that derive directly from TModel.
        /// </summary>
        internal static List<PredefinedElementKind> Of<TModel>()
        {
            return typeof(TModel).Assembly.GetTypes().Where(type => type.BaseType == typeof(TModel)).Select(type => new PredefinedElementKind(type)).ToList();
        }
    }

    public abstract class CircularGaugeModel { }
    public abstract class LinearGaugeModel { }
    public abstract class DigitalGaugeModel { }
    public abstract class StateIndicatorModel { }

    public class ValueIndicator
    {
        public double Value { get; set; }
    }

    public class ArcScaleNeedle : ValueIndicator { }
    public class ArcScaleMarker : ValueIndicator { }
    public class ArcScaleRangeBar : ValueIndicator { }
    public class LinearScaleLevelBar : ValueIndicator { }
    public class LinearScaleMarker : ValueIndicator { }
    public class LinearScaleRangeBar : ValueIndicator { }

    public class ScaleRange
    {
        public RangeValue StartValue { get; set; }
        public RangeValue EndValue { get; set; }
    }

    public class ArcScaleRange : ScaleRange { }
    public class LinearScaleRange : ScaleRange { }

    public class ArcScaleLayer { }
    public class LinearScaleLayer { }
    public class DigitalGaugeLayer { }

    public class Scale : FrameworkElement
    {
        public double StartValue { get; set; }
        public double EndValue { get; set; }
        public int MajorIntervalCount { get; set; }
        public int MinorIntervalCount { get; set; }
    }

    public class ArcScale : Scale
    {
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public List<ArcScaleLayer> Layers { get; } = new List<ArcScaleLayer>();
        public List<ArcScaleNeedle> Needles { get; } = new List<ArcScaleNeedle>();
        public List<ArcScaleMarker> Markers { get; } = new List<ArcScaleMarker>();
        public List<ArcScaleRangeBar> RangeBars { get; } = new List<ArcScaleRangeBar>();
        public List<ArcScaleRange> Ranges { get; } = new List<ArcScaleRange>();
    }

    public class LinearScale : Scale
    {
        public List<LinearScaleLayer> Layers { get; } = new List<LinearScaleLayer>();
        public List<LinearScaleLevelBar> LevelBars { get; } = new List<LinearScaleLevelBar>();
        public List<LinearScaleMarker> Markers { get; } = new List<LinearScaleMarker>();
        public List<LinearScaleRangeBar> RangeBars { get; } = new List<LinearScaleRangeBar>();
        public List<LinearScaleRange> Ranges { get; } = new List<LinearScaleRange>();
    }

    public class SymbolViewBase { }
    public class SevenSegmentsView : SymbolViewBase { }
    public class FourteenSegmentsView : SymbolViewBase { }
    public class MatrixView5x8 : SymbolViewBase { }
    public class MatrixView8x14 : SymbolViewBase { }

    public class State { }

    public class GaugeControl : Control
    {
        public bool EnableAnimation { get; set; }
    }

    public class CircularGaugeControl : GaugeControl
    {
        public static List<PredefinedElementKind> PredefinedModels { get; } = PredefinedElementKind.Of<CircularGaugeModel>();
        public CircularGaugeModel Model { get; set; }
        public List<ArcScale> Scales { get; } = new List<ArcScale>();
    }

    public class LinearGaugeControl : GaugeControl
    {
        public static List<PredefinedElementKind> PredefinedModels { get; } = PredefinedElementKind.Of<LinearGaugeModel>();
        public LinearGaugeModel Model { get; set; }
        public List<LinearScale> Scales { get; } = new List<LinearScale>();
    }

    public class DigitalGaugeControl : GaugeControl
    {
        public static List<PredefinedElementKind> PredefinedModels { get; } = PredefinedElementKind.Of<DigitalGaugeModel>();
        public DigitalGaugeModel Model { get; set; }
        public SymbolViewBase SymbolView { get; set; }
        public List<DigitalGaugeLayer> Layers { get; } = new List<DigitalGaugeLayer>();
    }

    public class StateIndicatorControl : Control
    {
        public static List<PredefinedElementKind> PredefinedModels { get; } = PredefinedElementKind.Of<StateIndicatorModel>();
        public StateIndicatorModel Model { get; set; }
        public State DefaultState { get; set; }
    }
}
