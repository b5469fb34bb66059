namespace CommandManager
{
    #region Enumerations

    /// <summary>
    /// Modalità di esecuzione estesa.
    /// </summary>
    public enum eExecutionModeEx
    {
        /// <summary>
        /// Normal is 0, so a field of this type left unassigned reads as Normal.
        /// </summary>
        Normal,
        ModalPopup,
        FramePopup,
        ContextPopup,
        Shared,
        Stop
    }

    /// <summary>
    /// Tipologie di comandi di valore
    /// </summary>
    public enum ValueCommandType
    {
        /// <summary>
        /// Members take their position from 0 as their value, so Set is 0 and SwapSign is 13;
        /// inserting or reordering members changes every later number.
        /// </summary>
        Set,             // --> set
        Increase,        // --> increase
        Decrease,        // --> decrease
        Toggle,          // --> toggle
        Impulsive,       // --> impulsive
        ImpulsiveLatch,  // --> impulsive latch
        TransferValue,   // --> transfer value
        NumericPad,      // --> open numeric pad
        AlphaNumericPad, // --> open alpha numeric pad
        ResetStatistics, // --> reset statistics
        AppendValue,     // --> Aggiunta di un valore numerico al back di una variabile
        AppendDecimalONOFF, //-->On/Off particolare per l'input di numeri decimali
        RemoveValue,
        SwapSign
    }

    /// <summary>
    /// Tipologie di comandi di sistema
    /// </summary>
    public enum SystemCommandType
    {
        /// <summary>
        /// Quit is 0, the default value, so an unassigned field of this type reads as Quit.
        /// </summary>
        Quit,      // --> quit 
        Logoff,    // --> logoff
        Lock,      // --> lock
        Shutdown,  // --> shutdown
        Restart,   // --> restart
        RunApp     // --> run application
    }

    /// <summary>
    /// Tipologie di comandi di allarme
    /// </summary>
    public enum AlarmCommandType
    {
        AckAll,
        ConfirmAll,
        ToggleSound,
        ShowStatisticReport,
        PrintStatisticReport,
        SaveStatisticReport,
        SendStatisticReport
    }

    /// <summary>
    /// Tipologie di comandi sulla gestione utenti.
    /// </summary>
    public enum UserCommandType
    {
        Login,
        Logout,
        UnlockUser,
        UnlockAllUsers,
        Edit,
        ChangePassword
    }

    /// <summary>
    /// Flag per la tipologia di pad da aprire.
    /// </summary>
    public enum OpenPadCommandType
    {
        /// <summary>
        /// NumericPad is 0 here but 7 in ValueCommandType, and AlphaNumericPad is 1 here but 8
        /// there, so casting between the two enums by number does not select the same pad.
        /// </summary>
        NumericPad,
        AlphaNumericPad
    }

    #endregion
}
