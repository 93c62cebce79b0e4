// A window that holds the five gauge controls and feeds the line chart from a small data provider;
// see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Charts;
using Ralderel.OAF;
using Ralderel.OAF.Windows.Gauges;

namespace GaugesExample
{
    /// <summary>
    /// Gives a sine wave, one new "Branch,X,Y" value each time it is asked.
    /// </summary>
    internal class SineProvider : IDataProvider
    {
        private readonly List<DataValue> m_values = new List<DataValue>();

        public IEnumerable<DataValue> Take(DataValue latest, int count)
        {
            int x = m_values.Count;
            m_values.Add(new DataValue(FormattableString.Invariant($"Sine,{x},{Math.Sin(x / 10.0)}")));
            return m_values.Skip(m_values.IndexOf(latest) + 1).Take(count).ToList();
        }
    }

    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var panel = new StackPanel();
            panel.Children.Add(new CircularGauge { ModelType = CircularGaugeModelType.Cosmic, NeedleValue = 42.0, MarkerValue = 80.0 });
            panel.Children.Add(new LinearGauge { ModelType = LinearGaugeModelType.RedThermometer, LevelBarValue = 21.5 });
            panel.Children.Add(new DigitalGauge { ModelType = DigitalGaugeModelType.Smart, SymbolType = DigitalGaugeSymbolType.Matrix8x14 });
            panel.Children.Add(new StateIndicator { ModelType = StateIndicatorModelType.TrafficLights });
            panel.Children.Add(new Chart2DLine { Title = "Sine", AxisXScaleType = ScaleType.Numerical, Capacity = 200, DataEntry1 = new SineProvider() });
            new Application().Run(new Window { Title = "Ralderel gauges", Content = panel });
        }
    }
}
