namespace Study
{
    /// <summary>
    /// The application's name and version, as the logs record them.
    /// </summary>
    public static class ApplicationData
    {
        public static string Name { get; set; } = "CognitiveTasks";
        public static string Version { get; set; } = "1.0.0";
    }
}
