/*
 * Names the four perceptual-learning tasks and gives each a display name.
 */
namespace Stimuli.PL
{
    public enum PLTaskType
    {
        ABTask,
        LandoltCTask,
        PeripheryTask,
        TLTask
    }

    public static class PLTaskTypeExtensions
    {
        /// <summary>
        /// Returns a spaced display name for each named task.
        /// </summary>
        public static string ToPresentationName(this PLTaskType taskType)
        {
            switch (taskType)
            {
                case PLTaskType.ABTask:
                    return "AB Task";
                case PLTaskType.LandoltCTask:
                    return "Landolt C Task";
                case PLTaskType.PeripheryTask:
                    return "Periphery Task";
                case PLTaskType.TLTask:
                    return "TL Task";
                default:
                    // Reached only by values outside the four members; for example, (PLTaskType)7
                    // yields "7".
                    return taskType.ToString();
            }
        }
    }
}
