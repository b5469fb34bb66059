namespace LogicCore
{
    /// <summary>
    /// Defines 3 types of gates.
    /// </summary>
    public enum GateTypes{ Input, Output, Generic }
}
