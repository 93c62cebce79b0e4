/*
 * Adds two dependency properties to the DevExpress digital gauge that choose its model and its
 * symbol view by enum value. Changing either property runs its handler, which replaces Model or
 * SymbolView on the base control. The constructor adds one DigitalGaugeLayer and then calls both
 * handlers itself, because WPF does not raise change callbacks for registered default values;
 * without those calls the defaults would never be applied.
 */
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Gauges;
using System;
using System.Windows;

namespace Ralderel.OAF.Windows.Gauges
{
    public class DigitalGauge : DigitalGaugeControl
    {
        public static readonly DependencyProperty ModelTypeProperty;
        public static readonly DependencyProperty SymbolTypeProperty;
        static DigitalGauge()
        {
            // Both properties are registered with AffectsRender, so a change also invalidates
            // rendering; their defaults are Default and Segments14.
            DependencyPropertyRegistrator<DigitalGauge>.New()
                .Register(x => x.ModelType, out ModelTypeProperty, DigitalGaugeModelType.Default,
                x => x.OnModelTypeChanged(),
            FrameworkPropertyMetadataOptions.AffectsRender)
                .Register(x => x.SymbolType, out SymbolTypeProperty, DigitalGaugeSymbolType.Segments14,
                x => x.OnSymbolTypeChanged(), FrameworkPropertyMetadataOptions.AffectsRender);
        }
        public DigitalGauge()
            : base()
        {
            Layers.Add(new DigitalGaugeLayer());
            OnModelTypeChanged();
            OnSymbolTypeChanged();
        }
        public DigitalGaugeModelType ModelType
        {
            get => (DigitalGaugeModelType)GetValue(ModelTypeProperty);
            set => SetValue(ModelTypeProperty, value);
        }
        public DigitalGaugeSymbolType SymbolType
        {
            get => (DigitalGaugeSymbolType)GetValue(SymbolTypeProperty);
            set => SetValue(SymbolTypeProperty, value);
        }
        /// <summary>
        /// Redeclared as private so the animation flag is hidden from code using this type; a
        /// reference typed as the base control still reaches it.
        /// </summary>
        private new bool EnableAnimation { get => base.EnableAnimation; set => base.EnableAnimation = value; }
        private void OnModelTypeChanged()
        {
            // The enum name is spliced into a type name, e.g. Default gives DigitalDefaultModel,
            // which must equal a predefined model's class name exactly.
            var modelTypeName = "Digital" + ModelType.ToString() + "Model";
            var modelType = PredefinedModels.Find(x => x.Type.Name == modelTypeName);
            // Only a direct subclass of DigitalGaugeModel is accepted; when no name matches or the
            // base type differs, Model keeps its previous value.
            if (modelType != null && modelType.Type.BaseType == typeof(DigitalGaugeModel))
                Model = Activator.CreateInstance(modelType.Type) as DigitalGaugeModel;
        }
        private void OnSymbolTypeChanged()
        {
            SymbolViewBase symbolView = new SevenSegmentsView();
            switch (SymbolType)
            {
                case DigitalGaugeSymbolType.Segments7:
                    symbolView = new SevenSegmentsView();
                    break;
                case DigitalGaugeSymbolType.Segments14:
                    symbolView = new FourteenSegmentsView();
                    break;
                case DigitalGaugeSymbolType.Matrix5x8:
                    symbolView = new MatrixView5x8();
                    break;
                case DigitalGaugeSymbolType.Matrix8x14:
                    symbolView = new MatrixView8x14();
                    break;
                // Any enum value not listed above falls back to the seven-segment view.
                default:
                    symbolView = new SevenSegmentsView();
                    break;
            }
            SymbolView = symbolView;
        }
    }
}
