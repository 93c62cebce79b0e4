/*
 * Lists the named choices for gauge looks, digital symbol grids, 2D line series styles and state
 * indicator shapes.
 */
namespace Ralderel.OAF.Windows.Gauges
{
    /// <summary>
    /// CircularGauge.OnModelTypeChanged joins member names as Circular plus name plus Model, so a
    /// member with no predefined model of that name leaves the gauge's Model unchanged.
    /// </summary>
    public enum CircularGaugeModelType
    {
        Default,
        CleanWhite,
        Cosmic,
        Smart,
        RedClock,
        Progressive,
        Eco,
        Future,
        Classic,
        IStyle,
        YellowSubmarine,
        MagicLight,
        FlatLight,
        FlatDark
    };

    public enum DigitalGaugeModelType
    {
        Default,
        CleanWhite,
        Cosmic,
        Smart,
        RedClock,
        Progressive,
        Eco,
        Future,
        Classic,
        IStyle,
        YellowSubmarine,
        MagicLight,
        FlatLight,
        FlatDark
    };

    /// <summary>
    /// Unlike the circular and digital lists, this one has RedThermometer and no RedClock.
    /// </summary>
    public enum LinearGaugeModelType
    {
        Default,
        CleanWhite,
        Cosmic,
        Smart,
        Progressive,
        Eco,
        Future,
        Classic,
        IStyle,
        YellowSubmarine,
        MagicLight,
        RedThermometer,
        FlatLight,
        FlatDark
    };

    public enum DigitalGaugeSymbolType
    {
        Segments7,
        Segments14,
        Matrix5x8,
        Matrix8x14
    };

    public enum Series2DLineType
    {
        Point,
        Line,
        StackedLine,
        FullStackedLine,
        StepLine,
        ScatterLine,
        Spline
    };

    public enum StateIndicatorModelType
    {
        Lamp,
        Arrow,
        Smile,
        TrafficLights
    };
}
