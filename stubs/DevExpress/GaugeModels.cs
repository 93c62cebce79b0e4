// Stand-in for the predefined gauge models of DevExpress WPF (DevExpress.Xpf.Gauges): one empty
// class for each model the Ralderel gauges pick by name. They carry no look.
namespace DevExpress.Xpf.Gauges
{
    public class CircularDefaultModel : CircularGaugeModel { }
    public class CircularCleanWhiteModel : CircularGaugeModel { }
    public class CircularCosmicModel : CircularGaugeModel { }
    public class CircularSmartModel : CircularGaugeModel { }
    public class CircularRedClockModel : CircularGaugeModel { }
    public class CircularProgressiveModel : CircularGaugeModel { }
    public class CircularEcoModel : CircularGaugeModel { }
    public class CircularFutureModel : CircularGaugeModel { }
    public class CircularClassicModel : CircularGaugeModel { }
    public class CircularIStyleModel : CircularGaugeModel { }
    public class CircularYellowSubmarineModel : CircularGaugeModel { }
    public class CircularMagicLightModel : CircularGaugeModel { }
    public class CircularFlatLightModel : CircularGaugeModel { }
    public class CircularFlatDarkModel : CircularGaugeModel { }
    public class LinearDefaultModel : LinearGaugeModel { }
    public class LinearCleanWhiteModel : LinearGaugeModel { }
    public class LinearCosmicModel : LinearGaugeModel { }
    public class LinearSmartModel : LinearGaugeModel { }
    public class LinearProgressiveModel : LinearGaugeModel { }
    public class LinearEcoModel : LinearGaugeModel { }
    public class LinearFutureModel : LinearGaugeModel { }
    public class LinearClassicModel : LinearGaugeModel { }
    public class LinearIStyleModel : LinearGaugeModel { }
    public class LinearYellowSubmarineModel : LinearGaugeModel { }
    public class LinearMagicLightModel : LinearGaugeModel { }
    public class LinearRedThermometerModel : LinearGaugeModel { }
    public class LinearFlatLightModel : LinearGaugeModel { }
    public class LinearFlatDarkModel : LinearGaugeModel { }
    public class DigitalDefaultModel : DigitalGaugeModel { }
    public class DigitalCleanWhiteModel : DigitalGaugeModel { }
    public class DigitalCosmicModel : DigitalGaugeModel { }
    public class DigitalSmartModel : DigitalGaugeModel { }
    public class DigitalRedClockModel : DigitalGaugeModel { }
    public class DigitalProgressiveModel : DigitalGaugeModel { }
    public class DigitalEcoModel : DigitalGaugeModel { }
    public class DigitalFutureModel : DigitalGaugeModel { }
    public class DigitalClassicModel : DigitalGaugeModel { }
    public class DigitalIStyleModel : DigitalGaugeModel { }
    public class DigitalYellowSubmarineModel : DigitalGaugeModel { }
    public class DigitalMagicLightModel : DigitalGaugeModel { }
    public class DigitalFlatLightModel : DigitalGaugeModel { }
    public class DigitalFlatDarkModel : DigitalGaugeModel { }
    public class LampStateIndicatorModel : StateIndicatorModel { }
    public class ArrowStateIndicatorModel : StateIndicatorModel { }
    public class SmileStateIndicatorModel : StateIndicatorModel { }
    public class TrafficLightsStateIndicatorModel : StateIndicatorModel { }
}
