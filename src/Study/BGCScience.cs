namespace Study
{
    /// <summary>
    /// The organization and study that the logs belong to, and whether they are pushed to the log
    /// server.
    /// </summary>
    public static class BGCScience
    {
        public static string Organization { get; set; } = "Default";
        public static string Study { get; set; } = "Default";
        public static bool PushLogs { get; set; } = false;
    }
}
