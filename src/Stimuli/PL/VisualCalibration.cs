namespace Stimuli.PL
{
    /// <summary>
    /// The stored visual calibration: the viewing distance in centimetres and the screen's DPI.
    /// </summary>
    public static class VisualCalibration
    {
        public static double Distance { get; set; } = 57.0;
        public static double DPI { get; set; } = 96.0;

        public static (double, double) GetActiveValues() => (Distance, DPI);
    }
}
