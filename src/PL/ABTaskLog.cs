/*
 * Writes one log row per ABTask trial. The constructor hands the base Logger its identity and
 * study settings and keeps the serialized assessment and the script context. The Construct
 * overrides define the row columns and the header block. LogABTrial turns one trial's values into
 * a row.
 */
using System;
using BGC.IO.Logging;
using BGC.Users;
using LightJson;
using Stimuli.PL;
using Study;

namespace PL
{
    public class ABTaskLog : Logger
    {
        private readonly JsonObject assessment;
        private readonly JsonObject scriptContext;

        public override string Name { get; }

        /// <summary>
        /// The settings passed to the base are read once, here. A log created before they change
        /// keeps the values it was built with.
        /// </summary>
        public ABTaskLog(string name, Stimuli.PL.PLAssessmentInfo assessment, JsonObject scriptContext) : base(ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, BGCScience.Organization, BGCScience.Study, 
            SettingsMenu.BatteryNumber, new int[] { SettingsMenu.RunNumber }, BGCScience.PushLogs, "|")
        {
            Name = name;
            // The assessment is serialized once, at construction, and the header writes this
            // stored JsonObject rather than serializing again.
            this.assessment = assessment.Serialize();
            this.scriptContext = scriptContext;
        }

        protected override JsonObject ConstructColumnMapping()
        {
            JsonObject json = new JsonObject();
            
            // This list sets the column order of every row. LogABTrial passes its values in the
            // same order, so a column added or moved here must be matched there.
            json.Add("default",
                new JsonArray(
                    "Trial",
                    "Target",
                    "Response",
                    "Correct",
                    "SpatialFrequency",
                    "Contrast",
                    "Noise",
                    "Dither",
                    "Phase",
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

            json.Add("TaskType", Stimuli.PL.PLTaskType.ABTask.ToPresentationName());
            json.Add("Assessment", assessment);
            json.Add("ScriptContext", scriptContext);
            // Calibration is read when the headers are built, not in the constructor. Distance
            // takes Item1 and DPI takes Item2 of the returned pair.
            json.Add("Distance", VisualCalibration.GetActiveValues().Item1);
            json.Add("DPI", VisualCalibration.GetActiveValues().Item2);

            return json;
        }

        public void LogABTrial(
            int trial, int target, int responsePosition, bool responseCorrect, 
            double spatialFrequency, double contrast, double noise, double dither, double phase,
            double fixationTime, double presentationTime, double responseTime, double feedbackTime, JsonObject parameters
            )
        {
            // The parameters are written as compact JSON text, so the whole object fills the last
            // field. Passing null parameters throws here, before anything is pushed.
            PushLine(trial, target, responsePosition, responseCorrect, spatialFrequency, 
                contrast, noise, dither, phase,
                fixationTime, presentationTime, responseTime, feedbackTime, parameters.ToString(false)
            );
        }
    }
}
