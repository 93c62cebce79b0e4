/*
 * Adds a ModelType dependency property to the DevExpress state indicator and builds the matching
 * model whenever it changes, while hiding the base Model and DefaultState from code that uses this
 * type.
 */
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Gauges;
using System;
using System.Windows;

namespace Ralderel.OAF.Windows.Gauges
{
    public class StateIndicator : StateIndicatorControl
    {
        public static readonly System.Windows.DependencyProperty ModelTypeProperty;
        static StateIndicator()
        {
            DependencyPropertyRegistrator<StateIndicator>.New()
                .Register(x => x.ModelType, out ModelTypeProperty, StateIndicatorModelType.Arrow,
                x => x.OnModelTypeChanged(),
            FrameworkPropertyMetadataOptions.AffectsRender);
        }
        public StateIndicator()
            : base()
        {
            // Lamp differs from the registered default Arrow, so this assignment raises the change
            // callback and gives each new instance a model; assigning Arrow here would not.
            ModelType = StateIndicatorModelType.Lamp;
        }
        public StateIndicatorModelType ModelType
        {
            get => (StateIndicatorModelType)GetValue(ModelTypeProperty);
            set => SetValue(ModelTypeProperty, value);
        }
        #region Hide Base Properties
        private new StateIndicatorModel Model { get => base.Model; set => base.Model = value; }
        private new State DefaultState { get => base.DefaultState; set => base.DefaultState = value; }
        #endregion
        private void OnModelTypeChanged()
        {
            // For example Lamp becomes LampStateIndicatorModel; a name without a matching direct
            // StateIndicatorModel subclass leaves Model unchanged.
            var modelTypeName = ModelType.ToString() + "StateIndicatorModel";
            var modelType = PredefinedModels.Find(x => x.Type.Name == modelTypeName);
            if (modelType != null && modelType.Type.BaseType == typeof(StateIndicatorModel))
                Model = Activator.CreateInstance(modelType.Type) as StateIndicatorModel;
        }
    }
}
