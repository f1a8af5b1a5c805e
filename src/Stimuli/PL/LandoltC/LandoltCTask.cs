/*
 * Configures a Landolt C task as an editable property group. Each public property holds either a
 * plain setting or an interface-typed element, and AppendSelection lists the concrete classes a
 * user may pick for that element. The explicit ILandoltCTask members give the task runner plain
 * numbers by calling into the chosen elements: durations, size, contrast, color, orientation delta
 * and response. The algorithm is exposed through both interfaces. The static Choices methods
 * supply the option lists for the enum dropdowns declared in the class attributes.
 */
using System;
using System.Collections.Generic;
using BGC.Parameters;
using BGC.Parameters.Algorithms;
using BGC.Parameters.Algorithms.FixedPresentation;
using BGC.Parameters.Algorithms.SimpleStaircase;
using BGC.Parameters.Algorithms.StagedStaircase;
using BGC.Parameters.Algorithms.Progressive;
using BGC.Parameters.Algorithms.ConstantStimulus;
using BGC.Parameters.Algorithms.AdaptiveScan;
using BGC.Parameters.Algorithms.Scripted;
using BGC.Parameters.Algorithms.BlockwiseStaircase;
using UnityEngine;

namespace Stimuli.PL.LandoltC
{
    #region Task Element Component Group

    /// <summary>
    /// Each display attribute is tied by its first string to a DisplayInputField key on a property
    /// below. The last string of each EnumDropdownDisplay names one of the static Choices methods
    /// at the end of the class. Renaming either side breaks that link.
    /// </summary>
    [PropertyChoiceTitle("Landolt C Task", "LandoltCTask", ChoiceRenderingModifier.None)]
    [EnumDropdownDisplay("FixationType", "Fixation Type", 1, "FixationTypeChoices")]
    [EnumDropdownDisplay("ResponseType", "Response Type", 0, "ResponseTypeChoices")]
    [EnumDropdownDisplay("VisualFeedbackType", "Visual Feedback", 1, "VisualFeedbackTypeChoices")]    
    [EnumDropdownDisplay("AuditoryFeedbackType", "Auditory Feedback", 1, "AuditoryFeedbackTypeChoices")]
    [BoolDisplay("AlwaysShowResponseButtons", "Always Show Response Buttons", false)]
    public class LandoltCTask : StimulusPropertyGroup, IPLTaskConfiguration, ILandoltCTask
    {
        #region Property Value Interface
        
        [DisplayInputField("FixationType")]
        public FixationType FixationType { get; set; }
        [DisplayInputField("ResponseType")]
        public ResponseType ResponseType { get; set; }
        [DisplayInputField("VisualFeedbackType")]
        public VisualFeedbackType VisualFeedbackType { get; set; }
        [DisplayInputField("AuditoryFeedbackType")]
        public AuditoryFeedbackType AuditoryFeedbackType { get; set; }
        [DisplayInputField("AlwaysShowResponseButtons")]
        public bool AlwaysShowResponseButtons { get; set; }

        /// <summary>
        /// Fixation duration offers only fixed, roving and controlled forms. Unlike the blank
        /// periods, it has no disabled option.
        /// </summary>
        [AppendSelection(typeof(FixedFixationDuration), typeof(RovingFixationDuration), typeof(ControlledFixationDuration))]
        public IFixationDuration FixationDuration { get; set; }

        /// <summary>
        /// All three blank periods share the same four options, including a disabled form. Their
        /// PropertyGroupTitle is what tells them apart in the editor.
        /// </summary>
        [AppendSelection(typeof(FixedBlankDuration), typeof(DisabledBlankDuration), typeof(RovingBlankDuration), typeof(ControlledBlankDuration))]
        [PropertyGroupTitle("Post-Fixation Blank")]
        public IBlankDuration PostFixationBlankDuration { get; set; }

        [AppendSelection(typeof(FixedPresentationDuration), typeof(RovingPresentationDuration), typeof(ControlledPresentationDuration))]
        public IPresentationDuration PresentationDuration { get; set; }

        [AppendSelection(typeof(FixedBlankDuration), typeof(DisabledBlankDuration), typeof(RovingBlankDuration), typeof(ControlledBlankDuration))]
        [PropertyGroupTitle("Post-Presentation Blank")]
        public IBlankDuration PostPresentationBlankDuration { get; set; }

        [AppendSelection(typeof(FixedResponseWindowDuration), typeof(RovingResponseWindowDuration), typeof(ControlledResponseWindowDuration))]
        public IResponseWindowDuration ResponseWindowDuration { get; set; }

        [AppendSelection(typeof(FixedBlankDuration), typeof(DisabledBlankDuration), typeof(RovingBlankDuration), typeof(ControlledBlankDuration))]
        [PropertyGroupTitle("Post-Response Blank")]
        public IBlankDuration PostResponseBlankDuration { get; set; }

        [AppendSelection(typeof(FixedFeedbackDuration), typeof(DisabledFeedbackDuration), typeof(RovingFeedbackDuration))]
        public IFeedbackDuration FeedbackDuration { get; set; }

        [AppendSelection(typeof(FixedIntertrialInterval), typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; }

        [AppendSelection(typeof(FixedStimulusSize), typeof(RovingStimulusSize), typeof(ControlledStimulusSize))]
        public IStimulusSize StimulusSize { get; set; }

        [AppendSelection(typeof(FixedStimulusContrast), typeof(RovingStimulusContrast), typeof(ControlledStimulusContrast))]
        public IStimulusContrast StimulusContrast { get; set; }
        
        [AppendSelection(typeof(FixedStimulusColor), typeof(RandomizedStimulusColor))]
        public IStimulusColor StimulusColor { get; set; }

        /// <summary>
        /// Orientation change has two options: the no-delta element and a roving delta.
        /// </summary>
        [AppendSelection(typeof(NoOrientationDelta), typeof(RovingOrientationDelta))]
        public IOrientationDelta OrientationDelta { get; set; }

        [AppendSelection(typeof(RandomQuadResponseScheme), typeof(ControlledQuadResponseScheme))]
        public IQuadResponseScheme QuadResponseScheme { get; set; }

        /// <summary>
        /// The same algorithm object is returned both as IAlgorithm by IPLTaskConfiguration and as
        /// IBinaryOutcomeAlgorithm by ILandoltCTask. Any choice added here must implement
        /// IBinaryOutcomeAlgorithm.
        /// </summary>
        [AppendSelection(
            typeof(FixedPresentationAlgorithm), typeof(SimpleStaircaseAlgorithm), typeof(StagedStaircaseAlgorithm), 
            typeof(ProgressiveAlgorithm), typeof(ConstantStimulusAlgorithm), typeof(AdaptiveScanAlgorithm),
            typeof(ScriptedAlgorithm), typeof(BlockwiseStaircaseAlgorithm), typeof(MultiParamScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        #endregion


        #region Group Interfaces

        /// <summary>
        /// The IPLTaskConfiguration members identify this configuration as LandoltCTask and hand
        /// over the selected algorithm.
        /// </summary>
        PLTaskType IPLTaskConfiguration.GetTaskType() => PLTaskType.LandoltCTask;
        IAlgorithm IPLTaskConfiguration.GetAlgorithm() => Algorithm;

        FixationType ILandoltCTask.FixationType => FixationType;
        ResponseType ILandoltCTask.ResponseType => ResponseType;
        VisualFeedbackType ILandoltCTask.VisualFeedbackType => VisualFeedbackType;
        AuditoryFeedbackType ILandoltCTask.AuditoryFeedbackType => AuditoryFeedbackType;
        bool ILandoltCTask.AlwaysShowResponseButtons => AlwaysShowResponseButtons;


        /// <summary>
        /// These getters call GetDuration on the selected element on every access. Whatever that
        /// element does per call happens on each read, and a null element throws.
        /// </summary>
        double ILandoltCTask.FixationDuration => FixationDuration.GetDuration();
        double ILandoltCTask.PostFixationBlankDuration => PostFixationBlankDuration.GetDuration();
        double ILandoltCTask.PresentationDuration => PresentationDuration.GetDuration();
        double ILandoltCTask.PostPresentationBlankDuration => PostPresentationBlankDuration.GetDuration();
        double ILandoltCTask.ResponseWindowDuration => ResponseWindowDuration.GetDuration();
        double ILandoltCTask.PostResponseBlankDuration => PostResponseBlankDuration.GetDuration();
        double ILandoltCTask.FeedbackDuration => FeedbackDuration.GetDuration();
        double ILandoltCTask.InterTrialInterval => IntertrialInterval.GetDuration();

        /// <summary>
        /// Stimulus values are forwarded the same way, one call per read. Color is a double: the
        /// color elements in this namespace return -1 or 1.
        /// </summary>
        double ILandoltCTask.StimulusSize => StimulusSize.GetStimulusSize();
        double ILandoltCTask.StimulusContrast => StimulusContrast.GetContrast();
        double ILandoltCTask.StimulusColor => this.StimulusColor.GetColor();
        double ILandoltCTask.OrientationDelta => OrientationDelta.GetOrientationDelta();


        /// <summary>
        /// A property despite its name: each read asks the chosen response scheme for a new int.
        /// </summary>
        int ILandoltCTask.GetResponse => QuadResponseScheme.GetResponse();
        
        IBinaryOutcomeAlgorithm ILandoltCTask.GetAlgorithm() => Algorithm;

        #endregion
           
        #region Property Value Choices

        public static List<ValueNamePair> FixationTypeChoices()
            => new List<ValueNamePair>()
            {
                    new ValueNamePair((int)FixationType.None, FixationType.None.ToString()),
                    new ValueNamePair((int)FixationType.Cross, FixationType.Cross.ToString()),
                    new ValueNamePair((int)FixationType.Bullseye, FixationType.Bullseye.ToString()),
                    new ValueNamePair((int)FixationType.Point, FixationType.Point.ToString()),
                    new ValueNamePair((int)FixationType.Target, FixationType.Target.ToString())
            };

        /// <summary>
        /// LandoltC uses a spaced display label. The other response types use their enum names.
        /// </summary>
        public static List<ValueNamePair> ResponseTypeChoices()
            => new List<ValueNamePair>()
            {
                    new ValueNamePair((int)ResponseType.LandoltC, "Landolt C"),
                    new ValueNamePair((int)ResponseType.Line, ResponseType.Line.ToString()),
                    new ValueNamePair((int)ResponseType.Text, ResponseType.Text.ToString())
            };


        /// <summary>
        /// Each choice pairs the enum's int value with its name, and the dropdown stores the int.
        /// </summary>
        public static List<ValueNamePair> VisualFeedbackTypeChoices()
            => new List<ValueNamePair>()
            {
                new ValueNamePair((int)VisualFeedbackType.None, VisualFeedbackType.None.ToString()),
                new ValueNamePair((int)VisualFeedbackType.Stimulus, VisualFeedbackType.Stimulus.ToString()),
                new ValueNamePair((int)VisualFeedbackType.Color, VisualFeedbackType.Color.ToString()),
                new ValueNamePair((int)VisualFeedbackType.Emoticon, VisualFeedbackType.Emoticon.ToString()),
            };

        public static List<ValueNamePair> AuditoryFeedbackTypeChoices()
            => new List<ValueNamePair>()
            {
                new ValueNamePair((int)AuditoryFeedbackType.None, AuditoryFeedbackType.None.ToString()),
                new ValueNamePair((int)AuditoryFeedbackType.Counting, AuditoryFeedbackType.Counting.ToString()),
                new ValueNamePair((int)AuditoryFeedbackType.TwoTone, AuditoryFeedbackType.TwoTone.ToString())
            };

        #endregion

    }

    #endregion
}
