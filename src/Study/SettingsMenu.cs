namespace Study
{
    /// <summary>
    /// The battery and run numbers that the logs record.
    /// </summary>
    public static class SettingsMenu
    {
        public static int BatteryNumber { get; set; } = 1;
        public static int RunNumber { get; set; } = 1;
    }
}
