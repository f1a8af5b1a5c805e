/*
 * Logs TLTask trials as one row each. Besides the usual response and timing columns, each row has
 * a Stimuli column holding a JSON array alongside the Parameters object. The header block and the
 * constructor follow the same pattern as the other task logs.
 */
using System;
using BGC.IO.Logging;
using BGC.Users;
using LightJson;
using Stimuli.PL;
using Study;

namespace PL
{
    public class TLTaskLog : Logger
    {
        private readonly JsonObject assessment;
        private readonly JsonObject scriptContext;

        public override string Name { get; }

        public TLTaskLog(string name, Stimuli.PL.PLAssessmentInfo assessment, JsonObject scriptContext) : base(ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, BGCScience.Organization, BGCScience.Study, 
            SettingsMenu.BatteryNumber, new int[] { SettingsMenu.RunNumber }, BGCScience.PushLogs, "|")
        {
            Name = name;
            // The assessment is serialized once here, and that stored JSON is what every header
            // write uses.
            this.assessment = assessment.Serialize();
            this.scriptContext = scriptContext;
        }

        protected override JsonObject ConstructColumnMapping()
        {
            JsonObject json = new JsonObject();
            
            // Fourteen columns in push order. The timings run from FixationTime through the hidden
            // and mask phases before ResponseTime. Stimuli and Parameters come last, and both hold
            // JSON text.
            json.Add("default",
                new JsonArray(
                    "Trial",
                    "TargetPosition",
                    "TargetResponse",
                    "Response",
                    "Correct",
                    "FixationTime",
                    "PresentationTime",
                    "HiddenTime",
                    "MaskTime",
                    "MaskHiddenTime",
                    "ResponseTime",
                    "FeedbackTime",
                    "Stimuli",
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

            json.Add("TaskType", Stimuli.PL.PLTaskType.TLTask.ToPresentationName());
            json.Add("Assessment", assessment);
            json.Add("ScriptContext", scriptContext);
            json.Add("Distance", VisualCalibration.GetActiveValues().Item1);
            // DPI comes from the second item of the calibration pair. A separate call fetches it,
            // independent of the one used for Distance.
            json.Add("DPI", VisualCalibration.GetActiveValues().Item2);

            return json;
        }

        public void LogTLTrial(
            int trial, int targetPosition, int targetResponse, int response, bool responseCorrect, 
            double fixationTime, double presentationTime, double hiddenTime, double maskTime, double maskHiddenTime,
            double responseTime, double feedbackTime, JsonArray stimuli, JsonObject parameters
            )
        {
            // Stimuli goes through the base class helper JsonValueToString, while parameters is
            // serialized directly in compact form. The two JSON columns are therefore produced by
            // different routes.
            PushLine(trial, targetPosition, targetResponse, response, responseCorrect, fixationTime, presentationTime,
                hiddenTime, maskTime, maskHiddenTime, responseTime, feedbackTime, JsonValueToString(stimuli), parameters.ToString(false)
            );
        }
    }
}
