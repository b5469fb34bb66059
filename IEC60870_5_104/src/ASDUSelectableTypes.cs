namespace IEC60870_5_104
{
  /// <summary>
  /// asdu selectable types.
  /// </summary>
  public enum ASDUSelectableTypes:byte {
    /// <summary>
    /// single point type.
    /// </summary>
    SinglePoint = 1
    /// <summary>
    /// double point type.
    /// </summary>
    ,DoublePoint = 3
    /// <summary>
    /// step position type.
    /// </summary>
    ,StepPosition = 5
    /// <summary>
    /// bit string type.
    /// </summary>
    ,BitString = 7
    /// <summary>
    /// normalized measurand type.
    /// </summary>
    ,NormalizedMeasurand = 9
    /// <summary>
    /// scaled measurand type.
    /// </summary>
    ,ScaledMeasurand = 11
    /// <summary>
    /// floating point measurand type.
    /// </summary>
    ,FloatingPointMeasurand = 13
    /// <summary>
    /// integrated totals type.
    /// </summary>
    ,IntegratedTotals = 15
    /// <summary>
    /// parametcer normalized measurand type.
    /// </summary>
    ,ParamNormalizedMeasurand = 110
    /// <summary>
    /// parameter scaled measurand type.
    /// </summary>
    ,ParamScaledMeasurand = 111
    /// <summary>
    /// parameter floating point measurand type.
    /// </summary>
    ,ParamFloatingPointMeasurand = 112
    /// <summary>
    /// regulating step type.
    /// </summary>
    ,RegulatingStep = 47
    /// <summary>
    /// clock synchronization type.
    /// </summary>
    ,ClockSynchronization = 103
    /// <summary>
    /// general interrogation type.
    /// </summary>
    ,GeneralInterrogation = 100
  };
}
