namespace SeldeRex;

/// <summary>
/// Defines when a SCADA calculation is evaluated.
/// </summary>
public enum EvaluationMode
{
    /// <summary>
    /// The calculation runs each time inputs are received.
    /// </summary>
    OnValueChange,

    /// <summary>
    /// The calculation runs on a timer, every <see cref="SCADACalcBase.ScheduleInterval"/> milliseconds.
    /// </summary>
    Scheduled
}
