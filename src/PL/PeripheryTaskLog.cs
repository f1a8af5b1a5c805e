/*
 * Logs periphery-task trials. It has the widest row of these loggers: target position and the
 * target and response orientations as integers, grating-style stimulus values, and five timing
 * phases before the response. The header carries the task type, the assessment serialized at
 * construction, the script context and the calibration values read when the headers are built.
 */
using System;
using BGC.IO.Logging;
using BGC.Users;
using LightJson;
using Stimuli.PL;
using Study;

namespace PL
{
    public class PeripheryTaskLog : Logger
    {
        private readonly JsonObject assessment;
        private readonly JsonObject scriptContext;

        public override string Name { get; }

        public PeripheryTaskLog(string name, Stimuli.PL.PLAssessmentInfo assessment, JsonObject scriptContext) : base(ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, BGCScience.Organization, BGCScience.Study, 
            SettingsMenu.BatteryNumber, new int[] { SettingsMenu.RunNumber }, BGCScience.PushLogs, "|")
        {
            Name = name;
            // The assessment is converted to JSON once, here. ConstructAdditionalHeaders only
            // reuses the stored object.
            this.assessment = assessment.Serialize();
            this.scriptContext = scriptContext;
        }

        protected override JsonObject ConstructColumnMapping()
        {
            JsonObject json = new JsonObject();
            
            // There are nineteen columns in push order. Orientation (a double stimulus value) is a
            // separate column from TargetOrientation and ResponseOrientation (the integer trial
            // values).
            json.Add("default",
                new JsonArray(
                    "Trial",
                    "TargetPosition",
                    "TargetOrientation",
                    "ResponseOrientation",
                    "Correct",
                    "SpatialFrequency",
                    "Contrast",
                    "Noise",
                    "Dither",
                    "Phase",
                    "Orientation",
                    "FixationTime",
                    "CueTime",
                    "CueHiddenTime",
                    "FixationHiddenTime",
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

            json.Add("TaskType", Stimuli.PL.PLTaskType.PeripheryTask.ToPresentationName());
            json.Add("Assessment", assessment);
            json.Add("ScriptContext", scriptContext);
            // Both calibration values come from GetActiveValues at header-build time, so the
            // header reflects whatever calibration is active then.
            json.Add("Distance", VisualCalibration.GetActiveValues().Item1);
            json.Add("DPI", VisualCalibration.GetActiveValues().Item2);

            return json;
        }

        public void LogPeripheryTrial(
            int trial, int targetPosition, int targetOrientation, int responseOrientation, bool responseCorrect, 
            double spatialFrequency, double contrast, double noise, double dither, double phase, double orientation,
            double fixationTime, double cueTime, double cueHiddenTime, double fixationHiddenTime, double presentationTime, 
            double responseTime, double feedbackTime, JsonObject parameters
            )
        {
            // Values follow the column list exactly, with the four cue and fixation timings
            // between FixationTime and PresentationTime. Parameters become compact JSON text. A
            // null parameters argument throws before the line is pushed.
            PushLine(trial, targetPosition, targetOrientation, responseOrientation, responseCorrect, spatialFrequency, 
                contrast, noise, dither, phase, orientation, fixationTime, cueTime, cueHiddenTime, fixationHiddenTime,
                presentationTime, responseTime, feedbackTime, parameters.ToString(false)
            );
        }
    }
}
