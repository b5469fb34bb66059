namespace Beeper
{
    /// <summary>
    /// The alarm buzzer: it sounds while alarms that play are active (ChangePlayState) and are not
    /// silenced by the operator (ChangeShelveState). Only the state is kept here: this machine has
    /// no buzzer, so nothing is sounded.
    /// </summary>
    public static class BeepState
    {
        private static readonly object sync = new object();
        private static bool playing, shelved, shutDown;

        public static bool IsBeeping
        {
            get { lock (sync) return playing && !shelved && !shutDown; }
        }

        public static void ChangePlayState(bool play)
        {
            lock (sync) playing = play;
        }

        public static void ChangeShelveState(bool shelve)
        {
            lock (sync) shelved = shelve;
        }

        /// <summary>Silences the buzzer for good when the server stops.</summary>
        public static void ShutDown()
        {
            lock (sync) shutDown = true;
        }
    }
}
