/*
 * Wraps a DevExpress circular gauge so that one arc scale can be driven through plain dependency
 * properties. That scale carries a needle, a marker, a range bar and three ranges. The constructor
 * builds the scale and keeps references to its parts. Each registered property has a change
 * callback that copies the new value onto the matching part. ModelType instead replaces the whole
 * visual model by looking it up among the predefined models by name.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Gauges;

namespace Ralderel.OAF.Windows.Gauges
{
    public class CircularGauge : CircularGaugeControl
    {
        /// <summary>
        /// Created in the constructor and never reassigned; every change callback writes into this
        /// scale or one of the three parts below, so the callbacks rely on construction having
        /// finished.
        /// </summary>
        private ArcScale m_arcScale;
        /// <summary>
        /// Needle, marker and range bar each show one value on the scale; they are kept as fields
        /// so the callbacks can reach them without searching the scale's collections.
        /// </summary>
        private ArcScaleNeedle m_arcScaleNeedle;
        private ArcScaleMarker m_arcScaleMarker;
        private ArcScaleRangeBar m_arcScaleRangeBar;

        /// <summary>
        /// Selects the predefined look; OnModelTypeChanged describes how a member name maps to a
        /// model type.
        /// </summary>
        public static readonly DependencyProperty ModelTypeProperty;

        public static readonly DependencyProperty NeedleValueProperty;

        public static readonly DependencyProperty MarkerValueProperty;

        public static readonly DependencyProperty RangeBarValueProperty;

        public static readonly DependencyProperty StartAngleProperty;

        public static readonly DependencyProperty EndAngleProperty;

        public static readonly DependencyProperty StartValueProperty;

        public static readonly DependencyProperty EndValueProperty;

        public static readonly DependencyProperty MajorIntervalCountProperty;

        public static readonly DependencyProperty MinorIntervalCountProperty;

        /// <summary>
        /// Bounds of the three ranges added in the constructor: Range1 maps to Ranges[0], Range2 to
        /// Ranges[1], Range3 to Ranges[2].
        /// </summary>
        public static readonly DependencyProperty Range1StartValueProperty;

        public static readonly DependencyProperty Range1EndValueProperty;

        public static readonly DependencyProperty Range2StartValueProperty;

        public static readonly DependencyProperty Range2EndValueProperty;

        public static readonly DependencyProperty Range3StartValueProperty;

        public static readonly DependencyProperty Range3EndValueProperty;

        static CircularGauge()
        {
            // Each Register call ties together a wrapper property, its backing field, a default
            // and a change callback, and AffectsRender asks WPF to redraw when the value changes.
            // The defaults give a full 0 to 360 degree sweep for values 0 to 100, split into three
            // ranges at 33 and 67. With 10 major intervals over 0 to 100, each major interval
            // covers 10 units, and 5 minor intervals split that into steps of 2.
            DependencyPropertyRegistrator<CircularGauge>.New()
                .Register(x => x.ModelType, out ModelTypeProperty, CircularGaugeModelType.Default, (x) => x.OnModelTypeChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.NeedleValue, out NeedleValueProperty, 0.0, (x) => x.OnNeedleValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.MarkerValue, out MarkerValueProperty, 0.0, (x) => x.OnMarkerValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.RangeBarValue, out RangeBarValueProperty, 0.0, (x) => x.OnRangeBarValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.StartAngle, out StartAngleProperty, 0.0, (x) => x.OnStartAngleChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.EndAngle, out EndAngleProperty, 360.0, (x) => x.OnEndAngleChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.StartValue, out StartValueProperty, 0.0, (x) => x.OnStartValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.EndValue, out EndValueProperty, 100.0, (x) => x.OnEndValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.MajorIntervalCount, out MajorIntervalCountProperty, 10, (x) => x.OnMajorIntervalCountChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.MinorIntervalCount, out MinorIntervalCountProperty, 5, (x) => x.OnMinorIntervalCountChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.Range1StartValue, out Range1StartValueProperty, 0.0, (x) => x.OnRange1StartValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.Range2StartValue, out Range2StartValueProperty, 33.0, (x) => x.OnRange2StartValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.Range3StartValue, out Range3StartValueProperty, 67.0, (x) => x.OnRange3StartValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.Range1EndValue, out Range1EndValueProperty, 33.0, (x) => x.OnRange1EndValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.Range2EndValue, out Range2EndValueProperty, 67.0, (x) => x.OnRange2EndValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.Range3EndValue, out Range3EndValueProperty, 100.0, (x) => x.OnRange3EndValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                ;
        }

        public CircularGauge()
            : base()
        {
            m_arcScale = new ArcScale();
            m_arcScale.HorizontalAlignment = HorizontalAlignment.Center;
            m_arcScale.Layers.Add(new ArcScaleLayer());
            m_arcScaleNeedle = new ArcScaleNeedle();
            m_arcScale.Needles.Add(m_arcScaleNeedle);
            m_arcScaleMarker = new ArcScaleMarker();
            m_arcScale.Markers.Add(m_arcScaleMarker);
            m_arcScaleRangeBar = new ArcScaleRangeBar();
            m_arcScale.RangeBars.Add(m_arcScaleRangeBar);
            // Ranges are added in a fixed order because the range callbacks address them by index
            // 0, 1 and 2; adding, removing or reordering ranges here would make those callbacks
            // edit the wrong range or throw. Their bounds equal the registered defaults of the
            // Range properties, which is why no range callback is called below.
            m_arcScale.Ranges.Add(new ArcScaleRange() { StartValue = new RangeValue(0.0, RangeValueType.Absolute), EndValue = new RangeValue(33.0, RangeValueType.Absolute) });
            m_arcScale.Ranges.Add(new ArcScaleRange() { StartValue = new RangeValue(33.0, RangeValueType.Absolute), EndValue = new RangeValue(67.0, RangeValueType.Absolute) });
            m_arcScale.Ranges.Add(new ArcScaleRange() { StartValue = new RangeValue(67.0, RangeValueType.Absolute), EndValue = new RangeValue(100.0, RangeValueType.Absolute) });
            Scales.Add(m_arcScale);
            // Callbacks fire only on a change, so the registered defaults are applied here.
            OnModelTypeChanged();
            OnStartAngleChanged();
            OnEndAngleChanged();
            OnStartValueChanged();
            OnEndValueChanged();
            OnMajorIntervalCountChanged();
            OnMinorIntervalCountChanged();
        }

        public CircularGaugeModelType ModelType
        {
            get { return (CircularGaugeModelType)GetValue(ModelTypeProperty); }
            set { SetValue(ModelTypeProperty, value); }
        }

        public double NeedleValue
        {
            get { return (double)GetValue(NeedleValueProperty); }
            set { SetValue(NeedleValueProperty, value); }
        }

        public double MarkerValue
        {
            get { return (double)GetValue(MarkerValueProperty); }
            set { SetValue(MarkerValueProperty, value); }
        }

        public double RangeBarValue
        {
            get { return (double)GetValue(RangeBarValueProperty); }
            set { SetValue(RangeBarValueProperty, value); }
        }

        public double StartAngle
        {
            get { return (double)GetValue(StartAngleProperty); }
            set { SetValue(StartAngleProperty, value); }
        }

        public double EndAngle
        {
            get { return (double)GetValue(EndAngleProperty); }
            set { SetValue(EndAngleProperty, value); }
        }

        public double StartValue
        {
            get { return (double)GetValue(StartValueProperty); }
            set { SetValue(StartValueProperty, value); }
        }

        public double EndValue
        {
            get { return (double)GetValue(EndValueProperty); }
            set { SetValue(EndValueProperty, value); }
        }

        public int MajorIntervalCount
        {
            get { return (int)GetValue(MajorIntervalCountProperty); }
            set { SetValue(MajorIntervalCountProperty, value); }
        }

        public int MinorIntervalCount
        {
            get { return (int)GetValue(MinorIntervalCountProperty); }
            set { SetValue(MinorIntervalCountProperty, value); }
        }

        public double Range1StartValue
        {
            get { return (double)GetValue(Range1StartValueProperty); }
            set { SetValue(Range1StartValueProperty, value); }
        }

        public double Range1EndValue
        {
            get { return (double)GetValue(Range1EndValueProperty); }
            set { SetValue(Range1EndValueProperty, value); }
        }

        public double Range2StartValue
        {
            get { return (double)GetValue(Range2StartValueProperty); }
            set { SetValue(Range2StartValueProperty, value); }
        }

        public double Range2EndValue
        {
            get { return (double)GetValue(Range2EndValueProperty); }
            set { SetValue(Range2EndValueProperty, value); }
        }

        public double Range3StartValue
        {
            get { return (double)GetValue(Range3StartValueProperty); }
            set { SetValue(Range3StartValueProperty, value); }
        }

        public double Range3EndValue
        {
            get { return (double)GetValue(Range3EndValueProperty); }
            set { SetValue(Range3EndValueProperty, value); }
        }

        /// <summary>
        /// Redeclared as private with new, so code holding a CircularGauge reference cannot reach
        /// EnableAnimation, while a reference typed as the base control still reaches the base
        /// property; both accessors only forward to the base.
        /// </summary>
        private new bool EnableAnimation
        {
            get { return base.EnableAnimation; }
            set { base.EnableAnimation = value; }
        }

        private void OnModelTypeChanged()
        {
            // For example, Cosmic gives CircularCosmicModel and Default gives
            // CircularDefaultModel, so enum member names must match the predefined model class
            // names exactly.
            var modelTypeName = "Circular" + ModelType.ToString() + "Model";
            var predefinedElementKind = PredefinedModels.Find((x) => x.Type.Name == modelTypeName);
            // A missing match, or a type whose direct base class is not CircularGaugeModel, leaves
            // the current Model unchanged without an error; a class deriving through an
            // intermediate class fails this check.
            if (predefinedElementKind != null && predefinedElementKind.Type.BaseType == typeof(CircularGaugeModel))
            {
                // A fresh instance is made on every change through the type's parameterless
                // constructor; CreateInstance throws if the type has none.
                Model = System.Activator.CreateInstance(predefinedElementKind.Type) as CircularGaugeModel;
            }
        }

        /// <summary>
        /// Needle, marker and range bar values are passed on as they are, with no clamping to
        /// StartValue and EndValue here.
        /// </summary>
        private void OnNeedleValueChanged()
        {
            m_arcScaleNeedle.Value = NeedleValue;
        }

        private void OnMarkerValueChanged()
        {
            m_arcScaleMarker.Value = MarkerValue;
        }

        private void OnRangeBarValueChanged()
        {
            m_arcScaleRangeBar.Value = RangeBarValue;
        }

        /// <summary>
        /// Angles are in degrees; the defaults 0 and 360 close the arc into a full circle.
        /// </summary>
        private void OnStartAngleChanged()
        {
            m_arcScale.StartAngle = StartAngle;
        }

        private void OnEndAngleChanged()
        {
            m_arcScale.EndAngle = EndAngle;
        }

        /// <summary>
        /// Changing StartValue or EndValue does not move the three ranges, whose bounds stay at the
        /// absolute values last set, so a range can fall partly or wholly outside the new span.
        /// </summary>
        private void OnStartValueChanged()
        {
            m_arcScale.StartValue = StartValue;
        }

        private void OnEndValueChanged()
        {
            m_arcScale.EndValue = EndValue;
        }

        private void OnMajorIntervalCountChanged()
        {
            m_arcScale.MajorIntervalCount = MajorIntervalCount;
        }

        private void OnMinorIntervalCountChanged()
        {
            m_arcScale.MinorIntervalCount = MinorIntervalCount;
        }

        /// <summary>
        /// Each bound is rebuilt as a new absolute RangeValue, so it is read in scale units rather
        /// than as a share of the span; Range1EndValue 50 ends the first range at value 50 whether
        /// the span is 0 to 100 or 0 to 1000.
        /// </summary>
        private void OnRange1StartValueChanged()
        {
            m_arcScale.Ranges[0].StartValue = new RangeValue(Range1StartValue, RangeValueType.Absolute);
        }

        private void OnRange1EndValueChanged()
        {
            m_arcScale.Ranges[0].EndValue = new RangeValue(Range1EndValue, RangeValueType.Absolute);
        }

        private void OnRange2StartValueChanged()
        {
            m_arcScale.Ranges[1].StartValue = new RangeValue(Range2StartValue, RangeValueType.Absolute);
        }

        /// <summary>
        /// Neighbouring bounds are separate properties: Range1EndValue and Range2StartValue both
        /// default to 33 but are not linked, so moving one leaves a gap or overlap unless the other
        /// is moved too.
        /// </summary>
        private void OnRange2EndValueChanged()
        {
            m_arcScale.Ranges[1].EndValue = new RangeValue(Range2EndValue, RangeValueType.Absolute);
        }

        private void OnRange3StartValueChanged()
        {
            m_arcScale.Ranges[2].StartValue = new RangeValue(Range3StartValue, RangeValueType.Absolute);
        }

        private void OnRange3EndValueChanged()
        {
            m_arcScale.Ranges[2].EndValue = new RangeValue(Range3EndValue, RangeValueType.Absolute);
        }
    }
}
