/*
 * Logs Landolt C trials, one row each. It keeps the same header layout as the other task logs and
 * differs only in its task type and its stimulus columns: size, contrast, color and orientation.
 * The assessment is serialized at construction. Calibration is read whenever the headers are
 * built.
 */
using System;
using BGC.IO.Logging;
using BGC.Users;
using LightJson;
using Stimuli.PL;
using Study;

namespace PL
{
    public class LandoltCTaskLog : Logger
    {
        private readonly JsonObject assessment;
        private readonly JsonObject scriptContext;

        public override string Name { get; }

        public LandoltCTaskLog(string name, Stimuli.PL.PLAssessmentInfo assessment, JsonObject scriptContext) : base(ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, BGCScience.Organization, BGCScience.Study, 
            SettingsMenu.BatteryNumber, new int[] { SettingsMenu.RunNumber }, BGCScience.PushLogs, "|")
        {
            Name = name;
            // Serialize is called a single time, so later changes to the assessment object are not
            // seen by the stored header value.
            this.assessment = assessment.Serialize();
            this.scriptContext = scriptContext;
        }

        protected override JsonObject ConstructColumnMapping()
        {
            JsonObject json = new JsonObject();
            
            // These thirteen names must line up one-to-one with the thirteen values
            // LogLandoltCTrial pushes. A mismatch would shift values under the wrong headings.
            json.Add("default",
                new JsonArray(
                    "Trial",
                    "Target",
                    "Response",
                    "Correct",
                    "Size",
                    "Contrast",
                    "Color",
                    "Orientation",
                    "FixationTime",
                    "PresentationTime",
                    "ResponseTime",
                    "FeedbackTime",
                    "Parameters"
                     ));

            return json;
        }

        protected override JsonObject ConstructValueMapping()
        {
            // This does not apply here
            JsonObject json = new JsonObject();
            return json;
        }

        protected override JsonObject ConstructAdditionalHeaders()
        {
            JsonObject json = new JsonObject();

            json.Add("TaskType", Stimuli.PL.PLTaskType.LandoltCTask.ToPresentationName());
            json.Add("Assessment", assessment);
            json.Add("ScriptContext", scriptContext);
            // Each line calls GetActiveValues again. Distance and DPI therefore come from separate
            // calls made while building the same header.
            json.Add("Distance", VisualCalibration.GetActiveValues().Item1);
            json.Add("DPI", VisualCalibration.GetActiveValues().Item2);

            return json;
        }

        public void LogLandoltCTrial(int trial, int target, int responsePosition, bool responseCorrect, 
            double size, double contrast, double color, double orientation,
            double fixationTime, double presentationTime, double responseTime, double feedbackTime, JsonObject parameters)
        {
            // Color arrives as a double. The Landolt C color elements return -1 for dark and 1 for
            // light, so that is the range this column holds.
            PushLine(trial, target, responsePosition, responseCorrect, 
                size, contrast, color, orientation,
                fixationTime, presentationTime, responseTime, feedbackTime, parameters.ToString(false)
            );
        }
    }
}
