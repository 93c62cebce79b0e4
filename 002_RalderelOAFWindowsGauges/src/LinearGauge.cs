/*
 * Wraps a DevExpress linear gauge so that its scale, level bar, marker, range bar and three
 * colored ranges can be driven through plain dependency properties. The constructor builds one
 * scale and attaches every element to it. The static constructor registers one dependency property
 * per setting, each with a change callback. Each callback copies the new value onto the matching
 * scale element, so bindings flow property → callback → scale. The range callbacks rely on the
 * constructor having added exactly three ranges in a fixed order.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Gauges;

namespace Ralderel.OAF.Windows.Gauges
{
    /// <summary>
    /// Composes its single scale in code rather than a template, so the scale elements exist as
    /// soon as the constructor returns and the callbacks can write to them at any time.
    /// </summary>
    public class LinearGauge : LinearGaugeControl
    {
        #region Fields ----------------------------------------------------------

        /// <summary>
        /// Created once in the constructor and never replaced; every change callback writes through
        /// these references, so they must stay attached to the scale that is added to Scales.
        /// </summary>
        private readonly LinearScale m_scale;
        private readonly LinearScaleLevelBar m_scaleLevelBar;
        private readonly LinearScaleMarker m_scaleMarker;
        private readonly LinearScaleRangeBar m_scaleRangeBar;

        #region Dependency Properties -------------------------------------------

        /// <summary>
        /// Each field is assigned through the registrator's out parameter in the static
        /// constructor; the public wrapper properties below read and write through them.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ModelTypeProperty;
        public static readonly System.Windows.DependencyProperty LevelBarValueProperty;
        public static readonly System.Windows.DependencyProperty MarkerValueProperty;
        public static readonly System.Windows.DependencyProperty RangeBarValueProperty;
        public static readonly System.Windows.DependencyProperty StartValueProperty;
        public static readonly System.Windows.DependencyProperty EndValueProperty;
        public static readonly System.Windows.DependencyProperty MajorIntervalCountProperty;
        public static readonly System.Windows.DependencyProperty MinorIntervalCountProperty;        
        public static readonly System.Windows.DependencyProperty Range1StartValueProperty;
        public static readonly System.Windows.DependencyProperty Range1EndValueProperty;
        public static readonly System.Windows.DependencyProperty Range2StartValueProperty;
        public static readonly System.Windows.DependencyProperty Range2EndValueProperty;
        public static readonly System.Windows.DependencyProperty Range3StartValueProperty;
        public static readonly System.Windows.DependencyProperty Range3EndValueProperty;

        #endregion

        #endregion

        static LinearGauge()
        {
            // Each registration supplies the property, its field, a default and a change callback.
            // The default's runtime type must match the wrapper's cast: 0.0 and 100.0 are doubles
            // for the double properties, and 10 and 5 are ints for the interval counts. Range
            // defaults 0/33, 33/67 and 67/100 equal the bounds the constructor gives the three
            // ranges, so the properties and ranges agree before anything is set.
            DependencyPropertyRegistrator<LinearGauge>
                .New()
                .Register(x => x.ModelType, out ModelTypeProperty, LinearGaugeModelType.Default, x => x.OnModelTypeChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.LevelBarValue, out LevelBarValueProperty, 0.0, x => x.OnLevelBarValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.MarkerValue, out MarkerValueProperty, 0.0, x => x.OnMarkerValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.RangeBarValue, out RangeBarValueProperty, 0.0, x => x.OnRangeBarValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.StartValue, out StartValueProperty, 0.0, x => x.OnStartValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.EndValue, out EndValueProperty, 100.0, x => x.OnEndValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.MajorIntervalCount, out MajorIntervalCountProperty, 10, x => x.OnMajorIntervalCountChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.MinorIntervalCount, out MinorIntervalCountProperty, 5, x => x.OnMinorIntervalCountChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.Range1StartValue, out Range1StartValueProperty, 0.0, x => x.OnRange1StartValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.Range2StartValue, out Range2StartValueProperty, 33.0, x => x.OnRange2StartValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.Range3StartValue, out Range3StartValueProperty, 67.0, x => x.OnRange3StartValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.Range1EndValue, out Range1EndValueProperty, 33.0, x => x.OnRange1EndValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.Range2EndValue, out Range2EndValueProperty, 67.0, x => x.OnRange2EndValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.Range3EndValue, out Range3EndValueProperty, 100.0, x => x.OnRange3EndValueChanged(), FrameworkPropertyMetadataOptions.AffectsRender);
        }

        #region Constructors ----------------------------------------------------

        public LinearGauge()
        {
            // Centered horizontally inside the gauge control.
            m_scale = new LinearScale
            {
                HorizontalAlignment = HorizontalAlignment.Center,
            };

            // One layer is added.
            m_scale.Layers.Add(new LinearScaleLayer());

            // The level bar, marker and range bar are each single instances; their Value is set
            // only by the matching callbacks.
            m_scaleLevelBar = new LinearScaleLevelBar();
            m_scale.LevelBars.Add(m_scaleLevelBar);

            m_scaleMarker = new LinearScaleMarker();
            m_scale.Markers.Add(m_scaleMarker);

            m_scaleRangeBar = new LinearScaleRangeBar();
            m_scale.RangeBars.Add(m_scaleRangeBar);

            // The first of three ranges, at index 0. Range1StartValue/Range1EndValue write to
            // Ranges[0], Range2 to index 1 and Range3 to index 2. Adding, removing or reordering
            // ranges here shifts that mapping, or makes the indexers go out of range.
            m_scale.Ranges.Add(new LinearScaleRange
            {
                StartValue = new RangeValue(0.0),
                EndValue = new RangeValue(33.0),
            });
            m_scale.Ranges.Add(new LinearScaleRange
            {
                StartValue = new RangeValue(33.0),
                EndValue = new RangeValue(67.0),
            });
            m_scale.Ranges.Add(new LinearScaleRange
            {
                StartValue = new RangeValue(67.0),
                EndValue = new RangeValue(100.0),
            });

            // Adding the fully built scale last means it enters the control with all its elements
            // already in place.
            Scales.Add(m_scale);
        }

        #endregion

        #region Properties ------------------------------------------------------

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public LinearGaugeModelType ModelType
        {
            // Setting the value through SetValue is what invokes OnModelTypeChanged; assigning the
            // CLR property does nothing beyond that.
            get { return (LinearGaugeModelType)GetValue(ModelTypeProperty); }
            set { SetValue(ModelTypeProperty, value); }
        }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public double LevelBarValue
        {
            get { return (double)GetValue(LevelBarValueProperty); }
            set { SetValue(LevelBarValueProperty, value); }
        }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public double MarkerValue
        {
            get { return (double)GetValue(MarkerValueProperty); }
            set { SetValue(MarkerValueProperty, value); }
        }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public double RangeBarValue
        {
            get { return (double)GetValue(RangeBarValueProperty); }
            set { SetValue(RangeBarValueProperty, value); }
        }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public double StartValue
        {
            get { return (double)GetValue(StartValueProperty); }
            set { SetValue(StartValueProperty, value); }
        }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public double EndValue
        {
            get { return (double)GetValue(EndValueProperty); }
            set { SetValue(EndValueProperty, value); }
        }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public int MajorIntervalCount
        {
            get { return (int)GetValue(MajorIntervalCountProperty); }
            set { SetValue(MajorIntervalCountProperty, value); }
        }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public int MinorIntervalCount
        {
            get { return (int)GetValue(MinorIntervalCountProperty); }
            set { SetValue(MinorIntervalCountProperty, value); }
        }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public double Range1StartValue
        {
            get { return (double)GetValue(Range1StartValueProperty); }
            set { SetValue(Range1StartValueProperty, value); }
        }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public double Range1EndValue
        {
            get { return (double)GetValue(Range1EndValueProperty); }
            set { SetValue(Range1EndValueProperty, value); }
        }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public double Range2StartValue
        {
            get { return (double)GetValue(Range2StartValueProperty); }
            set { SetValue(Range2StartValueProperty, value); }
        }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public double Range2EndValue
        {
            get { return (double)GetValue(Range2EndValueProperty); }
            set { SetValue(Range2EndValueProperty, value); }
        }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public double Range3StartValue
        {
            get { return (double)GetValue(Range3StartValueProperty); }
            set { SetValue(Range3StartValueProperty, value); }
        }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        public double Range3EndValue
        {
            get { return (double)GetValue(Range3EndValueProperty); }
            set { SetValue(Range3EndValueProperty, value); }
        }

        /// <summary>
        /// Both accessors forward straight to the base class property.
        /// </summary>
        private new bool EnableAnimation
        {
            get { return base.EnableAnimation; }
            set { base.EnableAnimation = value; }
        }

        #endregion

        #region Callbacks -------------------------------------------------------

        /// <summary>
        /// Turns the enum value into a predefined model instance by name. For an enum member named
        /// X the search key is "LinearXModel". If no predefined kind has that type name, or the
        /// match does not qualify, Model is left as it was.
        /// </summary>
        private void OnModelTypeChanged()
        {
            string modelTypeName = "Linear" + ModelType + "Model";
            // Compares only the simple type name, not the namespace, so the first kind in
            // PredefinedModels with that short name wins.
            PredefinedElementKind elementKind = PredefinedModels.Find(x => x.Type.Name == modelTypeName);

            // Requires LinearGaugeModel as the direct base type. A model class that derives from
            // it through an intermediate class is rejected even though it is still a
            // LinearGaugeModel.
            if ((elementKind != null) && (elementKind.Type.BaseType == typeof(LinearGaugeModel)))
            {
                // Activator.CreateInstance needs a public parameterless constructor on the found
                // type. Each change creates a fresh model instance rather than reusing one.
                Model = Activator.CreateInstance(elementKind.Type) as LinearGaugeModel;
            }
        }

        /// <summary>
        /// Passes the value through unchanged; any clamping to StartValue..EndValue is left to the
        /// scale.
        /// </summary>
        private void OnLevelBarValueChanged()
        {
            m_scaleLevelBar.Value = LevelBarValue;
        }

        private void OnMarkerValueChanged()
        {
            m_scaleMarker.Value = MarkerValue;
        }

        private void OnRangeBarValueChanged()
        {
            m_scaleRangeBar.Value = RangeBarValue;
        }

        /// <summary>
        /// StartValue and EndValue are pushed separately, so during a pair of updates the scale
        /// briefly holds the new start with the old end. For example, moving 0..100 to 200..300
        /// passes through 200..100.
        /// </summary>
        private void OnStartValueChanged()
        {
            m_scale.StartValue = StartValue;
        }

        private void OnEndValueChanged()
        {
            m_scale.EndValue = EndValue;
        }

        /// <summary>
        /// The interval counts go to the scale as given; with the defaults 10 and 5 the default
        /// 0..100 scale has major ticks every 10 units and five minor intervals between them.
        /// </summary>
        private void OnMajorIntervalCountChanged()
        {
            m_scale.MajorIntervalCount = MajorIntervalCount;
        }

        private void OnMinorIntervalCountChanged()
        {
            m_scale.MinorIntervalCount = MinorIntervalCount;
        }

        /// <summary>
        /// A new RangeValue is built on each change from the plain double.
        /// </summary>
        private void OnRange1StartValueChanged()
        {
            m_scale.Ranges[0].StartValue = new RangeValue(Range1StartValue);
        }

        private void OnRange1EndValueChanged()
        {
            m_scale.Ranges[0].EndValue = new RangeValue(Range1EndValue);
        }

        private void OnRange2StartValueChanged()
        {
            m_scale.Ranges[1].StartValue = new RangeValue(Range2StartValue);
        }

        private void OnRange2EndValueChanged()
        {
            m_scale.Ranges[1].EndValue = new RangeValue(Range2EndValue);
        }

        private void OnRange3StartValueChanged()
        {
            m_scale.Ranges[2].StartValue = new RangeValue(Range3StartValue);
        }

        /// <summary>
        /// The last range, at index 2. Its default end of 100.0 matches the EndValue default, so
        /// the three ranges cover the default 0..100 scale as 0–33, 33–67 and 67–100.
        /// </summary>
        private void OnRange3EndValueChanged()
        {
            m_scale.Ranges[2].EndValue = new RangeValue(Range3EndValue);
        }

        #endregion
    }
}
