namespace DorsaNex
{
    /// <summary>The alarm beeper: the user its own entries carry, logged with no user name (JalvoVo).</summary>
    public static class GenericAlarmBeeper
    {
        public const string FBeeperUserName = "Beeper";
    }
}
