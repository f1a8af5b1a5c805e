/*
 * Connects an audio Pod over a serial port and a networked sound level meter (SLM), then
 * calibrates or validates left and right headphone output by playing tones and noise bands and
 * reading the SPL back. Button handlers and async helpers never change the phase themselves; they
 * write newPhase, and Update applies it through HandleNewPhase before polling the committed phase.
 * Long-running async steps report to the frame loop through the shared completed flag and the
 * stageTimer deadline. Update reads these two values to start the next step or to raise a timeout
 * error. Results are pushed into AudiometricCalibration and are finalized when a run completes or
 * dropped when it fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BGC.Audio;
using BGC.Audio.Audiometry;
using BGC.UI.Dialogs;
using BGC.Users;

using Stimuli;
using Stimuli.Pod;
using Stimuli.CustomCalibration;
using Stimuli.Transforms;
using Integrations.SLM;

public class PodCalibrationPanel : SubFrame {
    /// <summary>
    /// Declaration order matters: finishing the broadband stage advances with phase + 1.
    /// CalibrateLeft must therefore be followed by CalibrationSetupRight and CalibrateRight by
    /// CalibrationComplete, and the validation entries follow the same pattern. MAX serves as the
    /// "no pending change" marker for newPhase.
    /// </summary>
    private enum Phase {
        Ready,
        ConnectPod,
        ConnectingPod,
        ConnectSLM,
        ConnectingSLM,
        CalibrationSetupLeft,
        CalibrateLeft,
        CalibrationSetupRight,
        CalibrateRight,
        CalibrationComplete,
        ValidationSetupLeft,
        ValidateLeft,
        ValidationSetupRight,
        ValidateRight,
        ValidationComplete,
        DisplayError,
        MAX,
    }

    /// <summary>
    /// Phase that Update polls; it is committed only in HandleNewPhase, apart from the direct reset
    /// in FocusAcquired.
    /// </summary>
    private Phase phase;
    /// <summary>
    /// Pending transition; MAX means none. HandleNewPhase consumes it once per frame, so if several
    /// writes land before the next frame, only the last one takes effect.
    /// </summary>
    private Phase newPhase = Phase.MAX;
    /// <summary>
    /// True for a calibration run, false for a validation-only run. It picks the left setup phase
    /// that follows the SLM connection, and which result set DisplayError drops.
    /// </summary>
    private bool fullCalibration = true;
    /// <summary>
    /// Stimulus family the sweep is on. It stays MAX until a Calibrate or Validate phase entry
    /// resets it to PURETONE; MAX reaching a Prepare method lands in that method's error branch.
    /// </summary>
    private AudiometricCalibration.CalibrationSet calibrationSet = AudiometricCalibration.CalibrationSet.MAX;
    /// <summary>
    /// Current HL level of the calibration sweep; each Calibrate phase entry sets it to 115, so the
    /// first decrement yields 110.
    /// </summary>
    private double stimulusLevel = 91;
    /// <summary>
    /// SLM reading with nothing playing, taken once per frequency; NaN means not yet measured. A
    /// target must exceed it by more than MEASURE_SLM_TIME dB to be calibrated.
    /// </summary>
    private double noiseFloorSPL = Double.NaN;
    /// <summary>
    /// SLM reading while the reference RMS plays; targets above it are skipped. It is reset to NaN
    /// together with the noise floor whenever the frequency or the set changes.
    /// </summary>
    private double presentationCeilingSPL = Double.NaN;
    /// <summary>
    /// Message shown on entering DisplayError; every path that requests DisplayError writes it
    /// first.
    /// </summary>
    private string errorText = "";
    /// <summary>
    /// Ear under test, set on entry to each Calibrate or Validate phase and passed to the Pod and
    /// every stimulus.
    /// </summary>
    private AudioChannel currentCalibrationChannel;
    /// <summary>
    /// Snapshot of port names taken on focus. Dropdown indices map one-to-one into this array, so
    /// it must be rebuilt together with the dropdown.
    /// </summary>
    private string[] comPorts;

    [Header("Engine References")]
    [SerializeField] private PodAwareClipPlayer clipPlayer;

    [Header("Calibration Panel UI")]
    [SerializeField] private Text calibrationChannelText;
    [SerializeField] private Text instructionsText;
    [SerializeField] private Button continueButton;
    [SerializeField] private Text continueButtonText;
    [SerializeField] private Button cancelButton;
    [SerializeField] private Text cancelButtonText;
    [SerializeField] private Dropdown comPortDropdown;
    [SerializeField] private Dropdown slmChannelDropdown;
    [SerializeField] private InputField ipInputField;
    [SerializeField] private InputField userNameInputField;
    [SerializeField] private InputField passwordInputField;

    /// <summary>
    /// Each stimulus object is paired with a sound constructed from it once in Awake. The
    /// measurement steps set frequency, band edges, RMS and channel on the stimulus, then build a
    /// fresh stream from the paired sound.
    /// </summary>
    private PodCalibrationTone calibrationToneStim;
    private SoundBase calibrationToneSound;
    private PodCalibrationBand calibrationBandStim;
    private SoundBase calibrationBandSound;
    private SoundLevelMeter soundLevelMeter;
    /// <summary>
    /// Created when a run starts; cancelled, disposed and nulled when it ends. Readers treat null
    /// as cancelled through "?? true", so a step that resumes after the run has ended stops instead
    /// of continuing.
    /// </summary>
    private System.Threading.CancellationTokenSource calibrationCancellationSource = null;
    /// <summary>
    /// Handshake between the async steps and Update. A step clears it synchronously before its
    /// first await, so the next frame does not start another step; the step sets it true when its
    /// result is ready.
    /// </summary>
    private bool completed = false;

    /// <summary>
    /// Both stimuli get empty transform lists before their sounds are constructed. The SLM channel
    /// list has two fixed options whose display text is passed to SoundLevelMeter.Connect, so
    /// renaming an option changes what is sent.
    /// </summary>
    private void Awake() {
        calibrationToneStim = new PodCalibrationTone();
        calibrationToneStim.ApplyToTargetInterval = true;
        calibrationToneStim.TransformCollection = new TransformCollection();
        calibrationToneStim.TransformCollection.Transforms = new List<TransformBase>();
        calibrationToneSound = calibrationToneStim.ConstructSound();

        calibrationBandStim = new PodCalibrationBand();
        calibrationBandStim.ApplyToTargetInterval = true;
        calibrationBandStim.TransformCollection = new TransformCollection();
        calibrationBandStim.TransformCollection.Transforms = new List<TransformBase>();
        calibrationBandSound = calibrationBandStim.ConstructSound();

        cancelButton.onClick.AddListener(CancelButtonPressed);
        continueButton.onClick.AddListener(ContinueButtonPressed);

        slmChannelDropdown.ClearOptions();
        slmChannelDropdown.options.Add(new Dropdown.OptionData("Channel1"));
        slmChannelDropdown.options.Add(new Dropdown.OptionData("Channel2"));
        slmChannelDropdown.value = 0;
        slmChannelDropdown.RefreshShownValue();
    }

    /// <summary>
    /// Both phase and newPhase are set to Ready. Setting phase stops Update polling an earlier
    /// stage. Setting newPhase makes the next HandleNewPhase reapply Ready, which replaces the
    /// unconditional enabling of the Validate button below with the HasCalibrationProfile check.
    /// </summary>
    public override void FocusAcquired() {
        continueButtonText.text = "Calibrate";
        continueButton.interactable = true;
        cancelButtonText.text = "Validate";
        cancelButton.interactable = true;

        phase = Phase.Ready;
        newPhase = Phase.Ready;
        errorText = "";
        comPorts = PodManager.GetPorts();
        comPortDropdown.options.Clear();
        // Preselects the saved port, or index 0 when none is saved or it is no longer listed.
        // Example: ports {COM3, COM5} with COM5 saved selects index 1.
        int valueIndex = 0;
        string comPort = null;
        if (PlayerData.GlobalData.HasKey("PodPort")) {
            comPort = PlayerData.GlobalData.GetString("PodPort", "");
        }
        for (int i = 0; i < comPorts.Length; i++) {
            string cp = comPorts[i];
            comPortDropdown.options.Add(new Dropdown.OptionData(cp));
            if (comPort != null && cp == comPort) {
                valueIndex = i;
            }
        }
        comPortDropdown.value = valueIndex;
        comPortDropdown.RefreshShownValue();

        // Each input group is hidden by deactivating its parent object, which holds the control
        // and its label; later phases reactivate the same parents.
        comPortDropdown.transform.parent.gameObject.SetActive(false);
        slmChannelDropdown.transform.parent.gameObject.SetActive(false);
        ipInputField.transform.parent.gameObject.SetActive(false);
        userNameInputField.transform.parent.gameObject.SetActive(false);
        passwordInputField.transform.parent.gameObject.SetActive(false);
        calibrationChannelText.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Leaving the panel mid-run stops playback, cancels any pending SLM wait and drops
    /// Pod-plus-SLM calibration results. The phase is left as it is because FocusAcquired resets
    /// it.
    /// </summary>
    public override void FocusLost() {
        StopTone();
        clipPlayer.Clear();
        calibrationCancellationSource?.Cancel();
        calibrationCancellationSource?.Dispose();
        calibrationCancellationSource = null;
        AudiometricCalibration.DropCalibrationResults(AudiometricCalibration.Source.POD_PLUS_SLM);
    }

    #region Calibrate
    /// <summary>
    /// Only stops playback; FocusLost also clears the player.
    /// </summary>
    private void StopTone() {
        clipPlayer.Stop();
    }
    #endregion

    #region System
    /// <summary>
    /// Any pending transition is applied first, so the switch below sees the phase just committed.
    /// Only the four waiting phases poll, and each checks completed before the deadline, so a
    /// result that arrives on the frame of the timeout still counts.
    /// </summary>
    private void Update() {
        HandleNewPhase();

        switch(phase) {
            case Phase.ConnectingPod:
                // ConnectPod stores the connect result in completed. On failure it also requests
                // DisplayError, which HandleNewPhase applies before this check runs again.
                if(completed) {
                    newPhase = Phase.ConnectSLM;
                } else if(Time.time > stageTimer) {
                    errorText = string.Format("Failed to connect to Pod within {0} seconds", CONNECT_POD_TIMEOUT);
                    newPhase = Phase.DisplayError;
                }
                break;
            case Phase.ConnectingSLM:
                // Once the SLM connects, fullCalibration chooses between the calibration and
                // validation left setups.
                if(completed) {
                    newPhase = fullCalibration ? Phase.CalibrationSetupLeft : Phase.ValidationSetupLeft;
                } else if(Time.time > stageTimer) {
                    errorText = string.Format("Failed to connect to SLM within {0} seconds", CONNECT_SLM_TIMEOUT);
                    newPhase = Phase.DisplayError;
                }
                break;
            case Phase.CalibrateLeft:
            case Phase.CalibrateRight:
                // completed true means the previous level finished or was skipped, so the next one
                // is started. The started step clears completed before its first await, so the
                // next frame waits; the broadband end starts no step and requests the next phase
                // instead.
                if(completed) {
                    PrepareNextMeasurement();
                } else if(Time.time > stageTimer) {
                    errorText = "Failed to receive SLM response within timeout";
                    newPhase = Phase.DisplayError;
                    StopTone();
                }
                break;
            case Phase.ValidateLeft:
            case Phase.ValidateRight:
                if(completed) {
                    PrepareNextValidation();
                } else if(Time.time > stageTimer) {
                    errorText = "Failed to receive SLM response within timeout";
                    newPhase = Phase.DisplayError;
                    StopTone();
                }
                break;
            // These phases wait on a button press or a modal and need no polling.
            case Phase.Ready:
            case Phase.ConnectPod:
            case Phase.ConnectSLM:
            case Phase.CalibrationSetupLeft:
            case Phase.CalibrationSetupRight:
            case Phase.CalibrationComplete:
            case Phase.ValidationSetupLeft:
            case Phase.ValidationSetupRight:
            case Phase.ValidationComplete:
            case Phase.DisplayError:
                break;
            // MAX is only a marker for newPhase and is never committed as phase.
            case Phase.MAX:
            default:
                Debug.LogError(string.Format("Unexpected Calibration Phase: {0}", phase));
                break;
        }
    }

    /// <summary>
    /// The button is disabled at once so repeated clicks cannot start a step twice. Each target
    /// phase re-enables it in HandleNewPhase, and the failed-input branches re-enable it directly
    /// because no transition happens.
    /// </summary>
    private void ContinueButtonPressed() {
        continueButton.interactable = false;
        switch(phase) {
            case Phase.Ready:
                newPhase = Phase.ConnectPod;
                // A fresh source per run; its token goes to every SLM call until the run ends.
                calibrationCancellationSource = new System.Threading.CancellationTokenSource();
                fullCalibration = true;
                break;
            case Phase.ConnectPod:
                newPhase = Phase.ConnectingPod;
                // The deadline is set before ConnectPod starts, so Update can time out even if the
                // connect call never returns.
                stageTimer = Time.time + CONNECT_POD_TIMEOUT;
                ConnectPod();
                break;
            case Phase.ConnectSLM:
                // The IP address and username are trimmed, but the password is used exactly as
                // typed, so surrounding spaces in it are kept.
                var ip = ipInputField.text.Trim();
                var uName = userNameInputField.text.Trim();
                var pwd = passwordInputField.text;
                // A failed check shows a modal and stays in ConnectSLM with the button re-enabled,
                // so the fields can be corrected and submitted again.
                if (!VerifyIPAddress(ip)) {
                    ModalDialog.ShowSimpleModal(BGC.UI.Dialogs.ModalDialog.Mode.SERROR, "IP Parsing Error", "IP Address Not Valid.\nEnter SLM IP Address.");
                    continueButton.interactable = true;
                } else if (string.IsNullOrEmpty(uName) || string.IsNullOrEmpty(pwd)) {
                    ModalDialog.ShowSimpleModal(BGC.UI.Dialogs.ModalDialog.Mode.SERROR, "Credentials Not Provided", "Sound Level Meter requires the web UserName and Password be provided.\nThese are set in the device preferences.");
                    continueButton.interactable = true;
                }else {
                    // Whether the meter logs is taken from the SLMLogging setting.
                    soundLevelMeter = new SoundLevelMeter(ip, uName, pwd, BGC.Settings.BaseSettingsMenu.GetSettingBool("SLMLogging"));
                    newPhase = Phase.ConnectingSLM;
                    stageTimer = Time.time + CONNECT_SLM_TIMEOUT;
                    ConnectSLM();
                }
                break;
            case Phase.CalibrationSetupLeft:
                // Calibration is initiated once, at the left setup, with the RETSPL table named
                // DD450. The right setup only advances, so no second initiation happens between
                // ears.
                AudiometricCalibration.InitiateCalibration(RETSPLManager.GetRETSPL("DD450"));
                newPhase = Phase.CalibrateLeft;
                break;
            case Phase.CalibrationSetupRight:
                newPhase = Phase.CalibrateRight;
                break;
            // This phase is normally left through the completion modal's callback, which sets
            // Ready. Reaching this case is logged but still recovers to Ready.
            case Phase.CalibrationComplete:
                Debug.LogError(string.Format("Unexpected Calibration Phase: {0}", phase));
                newPhase = Phase.Ready;
                break;
            case Phase.ValidationSetupLeft:
                AudiometricCalibration.InitiateValidation(RETSPLManager.GetRETSPL("DD450"));
                newPhase = Phase.ValidateLeft;
                break;
            case Phase.ValidationSetupRight:
                newPhase = Phase.ValidateRight;
                break;
            case Phase.ValidationComplete:
                Debug.LogError(string.Format("Unexpected Calibration Phase: {0}", phase));
                newPhase = Phase.Ready;
                break;
            // Continue reads "Finish" here and returns to Ready; the results were already dropped
            // on entering DisplayError.
            case Phase.DisplayError:
                newPhase = Phase.Ready;
                break;
            default:
                Debug.LogError(string.Format("Unexpected Calibration Phase: {0}", phase));
                break;
        }
    }

    /// <summary>
    /// In Ready this button acts as "Validate" and starts the same connection flow with
    /// fullCalibration false. In the connection, calibration and validation phases it asks for
    /// confirmation, then routes to DisplayError, which drops partial results.
    /// </summary>
    private void CancelButtonPressed() {
        // In Ready this path creates the token source too, because validation runs use the same
        // connection and SLM calls as calibration.
        switch(phase) {
            case Phase.Ready:
                newPhase = Phase.ConnectPod;
                calibrationCancellationSource = new System.Threading.CancellationTokenSource();
                fullCalibration = false;
                break;
            case Phase.ConnectPod:
            case Phase.ConnectingPod:
            case Phase.ConnectSLM:
            case Phase.ConnectingSLM:
            case Phase.CalibrationSetupLeft:
            case Phase.CalibrateLeft:
            case Phase.CalibrationSetupRight:
            case Phase.CalibrateRight:
            case Phase.ValidationSetupLeft:
            case Phase.ValidateLeft:
            case Phase.ValidationSetupRight:
            case Phase.ValidateRight:
                // The answer arrives later through the callback, which only writes errorText and
                // newPhase. DisplayError then cancels and nulls the source, so the running step
                // stops at its next cancellation check.
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.WARN, "Cancel Calibration?", "Are you sure you want to cancel the current calibration procedure?", response => {
                    switch(response) {
                        case ModalDialog.Response.YES:
                            errorText = "Calibration Canceled";
                            newPhase = Phase.DisplayError;
                            break;
                        case ModalDialog.Response.NO:
                            break;
                        default:
                            Debug.LogError(string.Format("Unexpected Modal Response: {0}", response));
                            break;
                    }
                });
                break;
            // The completion and error phases are not listed, so a press there is only logged.
            default:
                Debug.LogError(string.Format("Unexpected Calibration Phase: {0}", phase));
                break;
        }
    }
    #endregion

    #region Connect
    /// <summary>
    /// Update has already set the deadline when this runs. completed carries the connect result
    /// back to Update, and on success the port name is saved to global player data so that
    /// FocusAcquired preselects it next time.
    /// </summary>
    private async void ConnectPod() {
        completed = false;
        // With no ports, the dropdown is empty and its value 0 equals comPorts.Length 0, so this
        // branch reports the error instead of indexing past the array.
        if(comPortDropdown.value >= comPorts.Length) {
            errorText = "No ComPort selected for Pod";
            newPhase = Phase.DisplayError;
            return;
        }

        var comPort = comPorts[comPortDropdown.value];
        // Opens the selected port at a fixed 19200 baud.
        completed = await PodManager.Initialize(comPort, 19200);
        // A cancel during the await counts as failure, even if the connection itself succeeded;
        // so does a source that a timeout or a cancel has already cleared.
        if(!completed || (calibrationCancellationSource?.IsCancellationRequested ?? true)) {
            errorText = "Failed to connect to Pod";
            newPhase = Phase.DisplayError;
        }
        else {
            PlayerData.GlobalData.SetString("PodPort", comPort);
            PlayerData.Save();
        }
    }

    /// <summary>
    /// Uses the same handshake as ConnectPod, passing the selected channel's display text and the
    /// run token to the meter.
    /// </summary>
    private async void ConnectSLM() {
        completed = false;
        completed = await soundLevelMeter.Connect(slmChannelDropdown.options[slmChannelDropdown.value].text, calibrationCancellationSource.Token);
        if(!completed || (calibrationCancellationSource?.IsCancellationRequested ?? true)) {
            errorText = "Failed to connect to SLM";
            newPhase = Phase.DisplayError;
        }
    }

    private static bool VerifyIPAddress(string ipAddress) {
        if(string.IsNullOrWhiteSpace(ipAddress))
            return false;

        string[] parts = ipAddress.Split('.');
        if(parts.Length != 4)
            return false;

        foreach (string part in parts) {
            int ipp = 0;
            if(!Int32.TryParse(part, out ipp))
                return false;

            if(ipp < 0 || ipp > 255)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Pure-tone order in Hz, 15 entries. Calibration visits each frequency at every sweep level;
    /// validation visits each once at VALIDATION_TEST_LEVEL.
    /// </summary>
    private static readonly double[] toneFrequencies = {
        250.0,
        500.0,
        1000.0,
        1500.0,
        2000.0,
        3000.0,
        4000.0,
        6000.0,
        8000.0,
        9000.0,
        10000.0,
        11200.0,
        12500.0,
        14000.0,
        16000.0,
    };
    /// <summary>
    /// Narrowband centre frequencies, 14 entries. The 11200 Hz tone entry is absent, so positions
    /// in the two arrays differ above 10000 Hz.
    /// </summary>
    private static readonly double[] bandFrequencies = {
        250.0,
        500.0,
        1000.0,
        1500.0,
        2000.0,
        3000.0,
        4000.0,
        6000.0,
        8000.0,
        9000.0,
        10000.0,
        12500.0,
        14000.0,
        16000.0,
    };
    /// <summary>
    /// Sweep bounds in dB HL. A level below LEVEL_LOWER_BOUND after a decrement by LEVEL_STRIDE
    /// ends the frequency, so the levels visited are 110, 105, ..., 5: 22 per frequency.
    /// </summary>
    private const double LEVEL_LOWER_BOUND = 1.0;
    private const double LEVEL_UPPER_BOUND = 110.0;
    private const double LEVEL_STRIDE = 5.0;
    /// <summary>
    /// Position in the current frequency array; the validation broadband case reuses it as a done
    /// counter.
    /// </summary>
    private int frequencyIndex = 0;
    /// <summary>
    /// Deadline in Time.time seconds that Update checks for the current waiting phase.
    /// </summary>
    private double stageTimer = 0.0;
    private const double CONNECT_POD_TIMEOUT = 30.0;
    private const double CONNECT_SLM_TIMEOUT = 60.0;
    private const double MEASURE_SLM_TIMEOUT = 240.0;
    /// <summary>
    /// Passed to every SLM read as its measuring time. The same value is reused as the dB margin
    /// above the noise floor and in the reference RMS sqrt(5) * 0.5 ≈ 1.118.
    /// </summary>
    private const double MEASURE_SLM_TIME = 5.0;
    /// <summary>
    /// Every validation point is presented at 80 dB HL.
    /// </summary>
    private const double VALIDATION_TEST_LEVEL = 80.0;

    /// <summary>
    /// Advances the calibration sweep by one step and starts that step's measurement. Trace: 250 Hz
    /// at 5, then the next decrement gives 0 &lt; 1, so 500 Hz starts at 110 with a fresh floor and
    /// ceiling. Past the last tone frequency the set becomes NARROWBAND at 115, and the goto reuses
    /// that case's decrement, so narrowband also starts at 110.
    /// </summary>
    private void PrepareNextMeasurement() {
        switch(calibrationSet) {
            case AudiometricCalibration.CalibrationSet.PURETONE:
                stimulusLevel -= LEVEL_STRIDE;
                if(stimulusLevel < LEVEL_LOWER_BOUND) {
                    stimulusLevel = LEVEL_UPPER_BOUND;
                    frequencyIndex++;
                    noiseFloorSPL = Double.NaN;
                    presentationCeilingSPL = Double.NaN;
                    if(frequencyIndex >= toneFrequencies.Length) {
                        stimulusLevel = 115.0;
                        frequencyIndex = 0;
                        calibrationSet = AudiometricCalibration.CalibrationSet.NARROWBAND;
                        goto case AudiometricCalibration.CalibrationSet.NARROWBAND;
                    }
                }
                MeasureToneLevel(toneFrequencies[frequencyIndex], stimulusLevel);
                break;
            case AudiometricCalibration.CalibrationSet.NARROWBAND:
                stimulusLevel -= LEVEL_STRIDE;
                if(stimulusLevel < LEVEL_LOWER_BOUND) {
                    stimulusLevel = LEVEL_UPPER_BOUND;
                    frequencyIndex++;
                    noiseFloorSPL = Double.NaN;
                    presentationCeilingSPL = Double.NaN;
                    if(frequencyIndex >= bandFrequencies.Length) {
                        stimulusLevel = 115.0;
                        frequencyIndex = 0;
                        calibrationSet = AudiometricCalibration.CalibrationSet.BROADBAND;
                        goto case AudiometricCalibration.CalibrationSet.BROADBAND;
                    }
                }
                MeasureNarrowbandLevel(bandFrequencies[frequencyIndex], stimulusLevel);
                break;
            // Broadband has one band, so running off the bottom ends the stage. phase + 1 moves to
            // the right setup or to CalibrationComplete; no step starts, but HandleNewPhase runs
            // first on the next frame.
            case AudiometricCalibration.CalibrationSet.BROADBAND:
                stimulusLevel -= LEVEL_STRIDE;
                if(stimulusLevel < LEVEL_LOWER_BOUND) {
                    stimulusLevel = LEVEL_UPPER_BOUND;
                    newPhase = phase + 1;
                } else {
                    MeasureBroadbandLevel(stimulusLevel);
                }
                break;
            // Reached for example when calibrationSet is still MAX; the run is routed to
            // DisplayError.
            default:
                Debug.LogError(string.Format("Unexpected Stimulus Phase: {0}", phase));
                errorText = string.Format("Unexpected Stimulus Phase: {0}", phase);
                newPhase = Phase.DisplayError;
                break;
        }
    }

    /// <summary>
    /// Validation takes one reading per frequency, so the index is incremented right after the
    /// async step starts; that step has already cleared completed. Per ear this gives 15 tones, 14
    /// bands and one broadband point, then phase + 1 moves to ValidationSetupRight or
    /// ValidationComplete.
    /// </summary>
    private void PrepareNextValidation() {
        switch(calibrationSet) {
            case AudiometricCalibration.CalibrationSet.PURETONE:
                if(frequencyIndex >= toneFrequencies.Length) {
                    frequencyIndex = 0;
                    calibrationSet = AudiometricCalibration.CalibrationSet.NARROWBAND;
                    goto case AudiometricCalibration.CalibrationSet.NARROWBAND;
                }
                ValidateToneLevel(toneFrequencies[frequencyIndex], VALIDATION_TEST_LEVEL);
                frequencyIndex++;
                break;
            case AudiometricCalibration.CalibrationSet.NARROWBAND:
                if(frequencyIndex >= bandFrequencies.Length) {
                    frequencyIndex = 0;
                    calibrationSet = AudiometricCalibration.CalibrationSet.BROADBAND;
                    goto case AudiometricCalibration.CalibrationSet.BROADBAND;
                }
                ValidateNarrowbandLevel(bandFrequencies[frequencyIndex], VALIDATION_TEST_LEVEL);
                frequencyIndex++;
                break;
            case AudiometricCalibration.CalibrationSet.BROADBAND:
                // frequencyIndex counts broadband readings here: 0 starts the single reading and 1
                // ends the stage.
                if(frequencyIndex >= 1) {
                    newPhase = phase + 1;
                } else {
                    ValidateBroadbandLevel(VALIDATION_TEST_LEVEL);
                    frequencyIndex++;
                }
                break;
            default:
                Debug.LogError(string.Format("Unexpected Stimulus Phase: {0}", phase));
                errorText = string.Format("Unexpected Stimulus Phase: {0}", phase);
                newPhase = Phase.DisplayError;
                break;
        }
    }

    /// <summary>
    /// Searches for the output RMS that makes the SLM read the target SPL at one frequency and HL
    /// level, then pushes that RMS as a calibration value. At the first level of a frequency it
    /// also measures the noise floor and the reference ceiling; later levels reuse both. Each exit
    /// sets completed true, except cancellation, which requests DisplayError instead.
    /// </summary>
    private async void MeasureToneLevel(double frequency, double levelHL) {
        instructionsText.text = string.Format("Measuring {0}Hz, {1}dB", frequency, levelHL);
        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;
        // The Pod is prepared for this channel and frequency before the first SLM reading of the
        // step.
        await PodManager.PrepareToneFilter(currentCalibrationChannel, frequency);
        if(Double.IsNaN(noiseFloorSPL)) {
            noiseFloorSPL = await soundLevelMeter.GetToneLevelSPL(frequency, MEASURE_SLM_TIME, calibrationCancellationSource.Token);
        }
        if(Double.IsNaN(presentationCeilingSPL)) {
            calibrationToneStim.Frequency = frequency;
            // Reference level for the ceiling: sqrt(5) * 0.5 ≈ 1.118 RMS, below the 3.0 output cap
            // used later.
            calibrationToneStim.TargetRMS = Math.Sqrt(MEASURE_SLM_TIME) * 0.5;
            calibrationToneStim.PresentationChannel = currentCalibrationChannel;
            await clipPlayer.PlayStreamAsync(calibrationToneSound.BuildStream(true, 0));
            presentationCeilingSPL = await soundLevelMeter.GetToneLevelSPL(frequency, MEASURE_SLM_TIME, calibrationCancellationSource.Token);
            StopTone();
            // A nulled source also reads as cancelled here, so a step resuming after its run ended
            // stops.
            if(calibrationCancellationSource?.IsCancellationRequested ?? true) {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }
        }
        double targetLevelSPL = AudiometricCalibration.GetLevelSPL(AudiometricCalibration.Source.POD_PLUS_SLM, frequency, levelHL);
        // The level is skipped when the target is not more than 5 dB above the floor, or is above
        // the ceiling. Example with floor 32 and ceiling 98: target 36 gives 31 <= 32, skipped; 40
        // is measured; 99 is skipped. A skip counts as done, so the sweep moves on.
        if(targetLevelSPL - MEASURE_SLM_TIME <= noiseFloorSPL || targetLevelSPL > presentationCeilingSPL) {
            Debug.Log(string.Format("Skipping {0} Tone {1}Hz, {2}dB HL: Out Of Range ({3}, {4})", currentCalibrationChannel, frequency, levelHL, noiseFloorSPL, presentationCeilingSPL));
            completed = true;
            return;
        } else {
            Debug.Log(string.Format("Calibrating {0} Tone {1}Hz, {2}dB HL. ({3}dB SPL)", currentCalibrationChannel, frequency, levelHL, targetLevelSPL));
        }

        // Output cap for any RMS tried; once the estimate passes it, the level is given up and no
        // value is stored.
        const double MAX_OUTPUT_RMS = 3.0;
        double estimateRMS = AudiometricCalibration.EstimateRMS(AudiometricCalibration.Source.POD_PLUS_SLM, AudiometricCalibration.CalibrationSet.PURETONE, currentCalibrationChannel, frequency, levelHL);
        // The acceptance window is a ratio of dB values and is wider from 8000 Hz up. For a 60 dB
        // SPL target it spans 59.41 to 60.6 below 8000 Hz, and 58.82 to 61.2 at or above 8000 Hz.
        var range = frequency < 8000.0 ? 1.01 : 1.02;
        // The loop repeats until the reading falls in the window, the estimate passes the cap, or
        // the run is cancelled. Each pass refreshes stageTimer, so Update times out only a single
        // stuck read.
        while(true) {
            if(estimateRMS > MAX_OUTPUT_RMS) {
                completed = true;
                Debug.LogWarning(string.Format("Skipping calibration of {0}Hz, {1}dB HL because it exceeds output", frequency, levelHL));
                return;
            }

            stageTimer = Time.time + MEASURE_SLM_TIMEOUT;
            calibrationToneStim.Frequency = frequency;
            calibrationToneStim.TargetRMS = estimateRMS;
            calibrationToneStim.PresentationChannel = currentCalibrationChannel;
            await clipPlayer.PlayStreamAsync(calibrationToneSound.BuildStream(true, 0));
            double calibrationResultSPL = await soundLevelMeter.GetToneLevelSPL(frequency, MEASURE_SLM_TIME, calibrationCancellationSource.Token);
            StopTone();
            if(calibrationCancellationSource?.IsCancellationRequested ?? true) {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }

            if(calibrationResultSPL >= targetLevelSPL / range && calibrationResultSPL <= targetLevelSPL * range)
                break;
            // Scales the RMS by the dB error converted to amplitude, then retries. Example with a
            // target of 60: a reading of 57 gives 10^(3/20) ≈ 1.413, and a reading of 63 gives ≈
            // 0.708.
            estimateRMS *= Math.Pow(10, (targetLevelSPL - calibrationResultSPL) / 20);
        }

        // Only a numeric RMS is pushed, keyed by level, set, frequency and channel.
        if(!Double.IsNaN(estimateRMS)) {
            Debug.Log(string.Format("{0}Hz, {1}dB HL -> RMS = {2}", frequency, levelHL, estimateRMS));
            AudiometricCalibration.PushCalibrationValue(levelHL, AudiometricCalibration.CalibrationSet.PURETONE, frequency, currentCalibrationChannel, estimateRMS);
        }

        completed = true;
    }

    /// <summary>
    /// Runs the same search as MeasureToneLevel for a noise band around the centre frequency,
    /// reading band-limited SLM levels over the same edges the stimulus uses.
    /// </summary>
    private async void MeasureNarrowbandLevel(double frequency, double levelHL) {
        instructionsText.text = string.Format("Measuring Narrowband {0}Hz, {1}dB", frequency, levelHL);
        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;
        // The band edges are symmetric on a log scale: one third of an octave wide below 8000 Hz,
        // one sixth at or above. Example: 1000 Hz gives 890.9 to 1122.5 Hz, and 8000 Hz gives 7551
        // to 8476 Hz.
        double bandRatio = frequency < 8000.0 ? Math.Pow(2.0, 1.0 / 6.0) : Math.Pow(2.0, 1.0 / 12.0);
        double lowerFrequency = frequency / bandRatio;
        double upperFrequency = frequency * bandRatio;
        await PodManager.PrepareNarrowbandFilter(currentCalibrationChannel, frequency);
        if(Double.IsNaN(noiseFloorSPL)) {
            noiseFloorSPL = await soundLevelMeter.GetNarrowBandLevelSPL(lowerFrequency, upperFrequency, MEASURE_SLM_TIME, calibrationCancellationSource.Token);
        }
        if(Double.IsNaN(presentationCeilingSPL)) {
            calibrationBandStim.LowerFrequency = lowerFrequency;
            calibrationBandStim.UpperFrequency = upperFrequency;
            calibrationBandStim.TargetRMS = Math.Sqrt(MEASURE_SLM_TIME) * 0.5;
            calibrationBandStim.PresentationChannel = currentCalibrationChannel;
            await clipPlayer.PlayStreamAsync(calibrationBandSound.BuildStream(true, 0));
            presentationCeilingSPL = await soundLevelMeter.GetNarrowBandLevelSPL(lowerFrequency, upperFrequency, MEASURE_SLM_TIME, calibrationCancellationSource.Token);
            StopTone();
            if(calibrationCancellationSource?.IsCancellationRequested ?? true) {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }
        }
        double targetLevelSPL = AudiometricCalibration.GetLevelSPL(AudiometricCalibration.Source.POD_PLUS_SLM, frequency, levelHL);
        if(targetLevelSPL - MEASURE_SLM_TIME <= noiseFloorSPL || targetLevelSPL > presentationCeilingSPL) {
            Debug.Log(string.Format("Skipping {0} Narrowband {1}Hz, {2}dB HL: Out Of Range ({3}, {4})", currentCalibrationChannel, frequency, levelHL, noiseFloorSPL, presentationCeilingSPL));
            completed = true;
            return;
        } else {
            Debug.Log(string.Format("Calibrating {0}Hz, {1}dB HL. ({2}dB SPL)", frequency, levelHL, targetLevelSPL));
        }

        const double MAX_OUTPUT_RMS = 3.0;
        // The first guess comes from AudiometricCalibration for the narrowband set; the loop
        // refines it as in the tone search.
        double estimateRMS = AudiometricCalibration.EstimateRMS(AudiometricCalibration.Source.POD_PLUS_SLM, AudiometricCalibration.CalibrationSet.NARROWBAND, currentCalibrationChannel, frequency, levelHL);
        var range = frequency < 8000.0 ? 1.01 : 1.02;
        while(true) {
            if(estimateRMS > MAX_OUTPUT_RMS) {
                completed = true;
                Debug.LogWarning(string.Format("Skipping calibration of {0}Hz, {1}dB HL because it exceeds output", frequency, levelHL));
                return;
            }

            stageTimer = Time.time + MEASURE_SLM_TIMEOUT;
            calibrationBandStim.LowerFrequency = lowerFrequency;
            calibrationBandStim.UpperFrequency = upperFrequency;
            calibrationBandStim.TargetRMS = estimateRMS;
            calibrationBandStim.PresentationChannel = currentCalibrationChannel;
            await clipPlayer.PlayStreamAsync(calibrationBandSound.BuildStream(true, 0));
            double calibrationResultSPL = await soundLevelMeter.GetNarrowBandLevelSPL(lowerFrequency, upperFrequency, MEASURE_SLM_TIME, calibrationCancellationSource.Token);
            StopTone();
            if(calibrationCancellationSource?.IsCancellationRequested ?? true) {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }

            if(calibrationResultSPL >= targetLevelSPL / range && calibrationResultSPL <= targetLevelSPL * range) {
                break;
            }
            estimateRMS *= Math.Pow(10, (targetLevelSPL - calibrationResultSPL) / 20);
        }

        if(!Double.IsNaN(estimateRMS)) {
            AudiometricCalibration.PushCalibrationValue(levelHL, AudiometricCalibration.CalibrationSet.NARROWBAND, frequency, currentCalibrationChannel, estimateRMS);
        }

        completed = true;
    }

    /// <summary>
    /// Runs the same search for one band fixed at 2000 to 14000 Hz, read as a broadband SLM level.
    /// The HL-to-SPL conversion, the RMS estimate and the stored value all use 2000 Hz as the
    /// reference frequency, and the window is 1.01 at every level.
    /// </summary>
    private async void MeasureBroadbandLevel(double levelHL) {
        instructionsText.text = string.Format("Measuring Broadband {0}dB", levelHL);
        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;
        await PodManager.PrepareBroadbandFilter(currentCalibrationChannel);
        if(Double.IsNaN(noiseFloorSPL)) {
            noiseFloorSPL = await soundLevelMeter.GetBroadBandLevelSPL(MEASURE_SLM_TIME, calibrationCancellationSource.Token);
        }
        if(Double.IsNaN(presentationCeilingSPL)) {
            calibrationBandStim.LowerFrequency = 2000.0;
            calibrationBandStim.UpperFrequency = 14000.0;
            calibrationBandStim.TargetRMS = Math.Sqrt(MEASURE_SLM_TIME) * 0.5;
            calibrationBandStim.PresentationChannel = currentCalibrationChannel;
            await clipPlayer.PlayStreamAsync(calibrationBandSound.BuildStream(true, 0));
            presentationCeilingSPL = await soundLevelMeter.GetBroadBandLevelSPL(MEASURE_SLM_TIME, calibrationCancellationSource.Token);
            StopTone();
            if(calibrationCancellationSource?.IsCancellationRequested ?? true) {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }
        }
        double targetLevelSPL = AudiometricCalibration.GetLevelSPL(AudiometricCalibration.Source.POD_PLUS_SLM, 2000.0, levelHL);
        if(targetLevelSPL - MEASURE_SLM_TIME <= noiseFloorSPL || targetLevelSPL > presentationCeilingSPL) {
            Debug.Log(string.Format("Skipping {0} Broadband, {1}dB HL: Out Of Range ({2}, {3})", currentCalibrationChannel, levelHL, noiseFloorSPL, presentationCeilingSPL));
            completed = true;
            return;
        }

        const double MAX_OUTPUT_RMS = 3.0;
        double estimateRMS = AudiometricCalibration.EstimateRMS(AudiometricCalibration.Source.POD_PLUS_SLM, AudiometricCalibration.CalibrationSet.BROADBAND, currentCalibrationChannel, 2000.0, levelHL);
        double range = 1.01;
        while(true) {
            if(estimateRMS > MAX_OUTPUT_RMS) {
                completed = true;
                Debug.LogWarning(string.Format("Skipping calibration of broadband, {0}dB HL because it exceeds output", levelHL));
                return;
            }

            stageTimer = Time.time + MEASURE_SLM_TIMEOUT;
            calibrationBandStim.LowerFrequency = 2000.0;
            calibrationBandStim.UpperFrequency = 14000.0;
            calibrationBandStim.TargetRMS = estimateRMS;
            calibrationBandStim.PresentationChannel = currentCalibrationChannel;
            await clipPlayer.PlayStreamAsync(calibrationBandSound.BuildStream(true, 0));
            double calibrationResultSPL = await soundLevelMeter.GetBroadBandLevelSPL(MEASURE_SLM_TIME, calibrationCancellationSource.Token);
            StopTone();
            if(calibrationCancellationSource?.IsCancellationRequested ?? true) {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }

            if(calibrationResultSPL >= targetLevelSPL / range && calibrationResultSPL <= targetLevelSPL * range) {
                break;
            }
            estimateRMS *= Math.Pow(10, (targetLevelSPL - calibrationResultSPL) / 20);
        }

        if(!Double.IsNaN(estimateRMS)) {
            AudiometricCalibration.PushCalibrationValue(levelHL, AudiometricCalibration.CalibrationSet.BROADBAND, 2000.0, currentCalibrationChannel, estimateRMS);
        }

        completed = true;
    }

    /// <summary>
    /// Plays the estimated RMS once at the test level with no adjustment, reads the SLM, converts
    /// the reading back to HL, and pushes the attempted level, RMS and measured HL as a validation
    /// point. A NaN reading is not pushed but still counts as done.
    /// </summary>
    private async void ValidateToneLevel(double frequency, double levelHL) {
        instructionsText.text = string.Format("Validating {0}Hz, {1}dB", frequency, levelHL);
        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;
        await PodManager.PrepareToneFilter(currentCalibrationChannel, frequency);
        double targetLevelSPL = AudiometricCalibration.GetLevelSPL(AudiometricCalibration.Source.SLM, frequency, levelHL);
        // During validation, the floor and ceiling keep the NaN set on phase entry, and no
        // validation step measures them. Any comparison with NaN is false, so in that state this
        // check does not skip a point.
        if(targetLevelSPL - MEASURE_SLM_TIME <= noiseFloorSPL || targetLevelSPL > presentationCeilingSPL) {
            Debug.Log(string.Format("Skipping {0} Tone {1}Hz, {2}dB HL: Out Of Range ({3}, {4})", currentCalibrationChannel, frequency, levelHL, noiseFloorSPL, presentationCeilingSPL));
            completed = true;
            return;
        } else {
            Debug.Log(string.Format("Validating {0} Tone {1}Hz, {2}dB HL. ({3}dB SPL)", currentCalibrationChannel, frequency, levelHL, targetLevelSPL));
        }

        const double MAX_OUTPUT_RMS = 3.0;
        double expectedRMS = AudiometricCalibration.EstimateRMS(AudiometricCalibration.Source.SLM, AudiometricCalibration.CalibrationSet.PURETONE, currentCalibrationChannel, frequency, levelHL);
        if(expectedRMS > MAX_OUTPUT_RMS) {
            completed = true;
            Debug.LogWarning(string.Format("Skipping validation of {0}Hz, {1}dB HL because it exceeds output", frequency, levelHL));
            return;
        }

        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;
        calibrationToneStim.Frequency = frequency;
        calibrationToneStim.TargetRMS = expectedRMS;
        calibrationToneStim.PresentationChannel = currentCalibrationChannel;
        await clipPlayer.PlayStreamAsync(calibrationToneSound.BuildStream(true, 0));
        double validationResultSPL = await soundLevelMeter.GetToneLevelSPL(frequency, MEASURE_SLM_TIME, calibrationCancellationSource.Token);
        StopTone();
        if(calibrationCancellationSource?.IsCancellationRequested ?? true) {
            errorText = "Failed to receive measurement from SLM";
            newPhase = Phase.DisplayError;
            return;
        } else if(!Double.IsNaN(validationResultSPL)) {
            // Example: 80 dB HL is played and the reading converts to 78.6 dB HL; the summary
            // later reports a 1.4 dB delta for this point.
            double validationResultHL = AudiometricCalibration.GetLevelHL(AudiometricCalibration.Source.SLM, frequency, validationResultSPL);
            Debug.Log(string.Format("{0}Hz, {1}dB HL, Expected RMS = {2} -> {3}dB HL", frequency, levelHL, expectedRMS, validationResultHL));
            AudiometricCalibration.PushValidationValue(levelHL, AudiometricCalibration.CalibrationSet.PURETONE, frequency, currentCalibrationChannel, expectedRMS, validationResultHL);
        }

        completed = true;
    }
    /// <summary>
    /// Narrowband counterpart of ValidateToneLevel, using the same band edges as
    /// MeasureNarrowbandLevel so each point is read over the band it was calibrated on.
    /// </summary>
    private async void ValidateNarrowbandLevel(double frequency, double levelHL) {
        instructionsText.text = string.Format("Validating Narrowband {0}Hz, {1}dB", frequency, levelHL);
        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;
        double bandRatio = frequency < 8000.0 ? Math.Pow(2.0, 1.0 / 6.0) : Math.Pow(2.0, 1.0 / 12.0);
        double lowerFrequency = frequency / bandRatio;
        double upperFrequency = frequency * bandRatio;
        await PodManager.PrepareNarrowbandFilter(currentCalibrationChannel, frequency);
        double targetLevelSPL = AudiometricCalibration.GetLevelSPL(AudiometricCalibration.Source.SLM, frequency, levelHL);
        if(targetLevelSPL - MEASURE_SLM_TIME <= noiseFloorSPL || targetLevelSPL > presentationCeilingSPL) {
            Debug.Log(string.Format("Skipping {0} Narrowband {1}Hz, {2}dB HL: Out Of Range ({3}, {4})", currentCalibrationChannel, frequency, levelHL, noiseFloorSPL, presentationCeilingSPL));
            completed = true;
            return;
        } else {
            Debug.Log(string.Format("Validating {0}Hz, {1}dB HL. ({2}dB SPL)", frequency, levelHL, targetLevelSPL));
        }

        const double MAX_OUTPUT_RMS = 3.0;
        double expectedRMS = AudiometricCalibration.EstimateRMS(AudiometricCalibration.Source.POD_PLUS_SLM, AudiometricCalibration.CalibrationSet.NARROWBAND, currentCalibrationChannel, frequency, levelHL);
        if(expectedRMS > MAX_OUTPUT_RMS) {
            completed = true;
            Debug.LogWarning(string.Format("Skipping validation of {0}Hz, {1}dB HL because it exceeds output", frequency, levelHL));
            return;
        }

        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;
        calibrationBandStim.LowerFrequency = lowerFrequency;
        calibrationBandStim.UpperFrequency = upperFrequency;
        calibrationBandStim.TargetRMS = expectedRMS;
        calibrationBandStim.PresentationChannel = currentCalibrationChannel;
        await clipPlayer.PlayStreamAsync(calibrationBandSound.BuildStream(true, 0));
        double validationResultSPL = await soundLevelMeter.GetNarrowBandLevelSPL(lowerFrequency, upperFrequency, MEASURE_SLM_TIME, calibrationCancellationSource.Token);
        StopTone();
        if(calibrationCancellationSource?.IsCancellationRequested ?? true) {
            errorText = "Failed to receive measurement from SLM";
            newPhase = Phase.DisplayError;
            return;
        } else if(!Double.IsNaN(validationResultSPL)) {
            double validationResultHL = AudiometricCalibration.GetLevelHL(AudiometricCalibration.Source.SLM, frequency, validationResultSPL);
            AudiometricCalibration.PushValidationValue(levelHL, AudiometricCalibration.CalibrationSet.NARROWBAND, frequency, currentCalibrationChannel, expectedRMS, validationResultHL);
        }

        completed = true;
    }

    /// <summary>
    /// Broadband counterpart, using the fixed 2000 to 14000 Hz band with 2000 Hz as the reference
    /// frequency for both HL conversions.
    /// </summary>
    private async void ValidateBroadbandLevel(double levelHL) {
        instructionsText.text = string.Format("Validating Broadband {0}dB", levelHL);
        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;
        await PodManager.PrepareBroadbandFilter(currentCalibrationChannel);
        double targetLevelSPL = AudiometricCalibration.GetLevelSPL(AudiometricCalibration.Source.SLM, 2000.0, levelHL);
        if(targetLevelSPL - MEASURE_SLM_TIME <= noiseFloorSPL || targetLevelSPL > presentationCeilingSPL) {
            Debug.Log(string.Format("Skipping {0} Broadband, {1}dB HL: Out Of Range ({2}, {3})", currentCalibrationChannel, levelHL, noiseFloorSPL, presentationCeilingSPL));
            completed = true;
            return;
        }

        const double MAX_OUTPUT_RMS = 3.0;
        double expectedRMS = AudiometricCalibration.EstimateRMS(AudiometricCalibration.Source.POD_PLUS_SLM, AudiometricCalibration.CalibrationSet.BROADBAND, currentCalibrationChannel, 2000.0, levelHL);
        if(expectedRMS > MAX_OUTPUT_RMS) {
            completed = true;
            Debug.LogWarning(string.Format("Skipping validation of broadband, {0}dB HL because it exceeds output", levelHL));
            return;
        }

        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;
        calibrationBandStim.LowerFrequency = 2000.0;
        calibrationBandStim.UpperFrequency = 14000.0;
        calibrationBandStim.TargetRMS = expectedRMS;
        calibrationBandStim.PresentationChannel = currentCalibrationChannel;
        await clipPlayer.PlayStreamAsync(calibrationBandSound.BuildStream(true, 0));
        double validationResultSPL = await soundLevelMeter.GetBroadBandLevelSPL(MEASURE_SLM_TIME, calibrationCancellationSource.Token);
        StopTone();
        if(calibrationCancellationSource?.IsCancellationRequested ?? true) {
            errorText = "Failed to receive measurement from SLM";
            newPhase = Phase.DisplayError;
            return;
        } else if(!Double.IsNaN(validationResultSPL)) {
            double validationResultHL = AudiometricCalibration.GetLevelHL(AudiometricCalibration.Source.SLM, 2000.0, validationResultSPL);
            AudiometricCalibration.PushValidationValue(levelHL, AudiometricCalibration.CalibrationSet.BROADBAND, 2000.0, currentCalibrationChannel, expectedRMS, validationResultHL);
        }

        completed = true;
    }
    #endregion

    #region Support
    /// <summary>
    /// Runs the entry work for newPhase, then commits it as phase and resets newPhase to MAX. Entry
    /// work runs once per transition, so anything a phase needs on entry (resetting the sweep,
    /// finalizing or dropping results, ending the token source) belongs here, not in Update.
    /// </summary>
    private void HandleNewPhase() {
        if(newPhase == Phase.MAX)
            return;

        switch(newPhase) {
            case Phase.Ready:
                instructionsText.text = "Press a button to initiate calibration";
                continueButton.interactable = true;
                continueButtonText.text = "Calibrate";
                // Validate is offered only when a calibration profile already exists.
                cancelButton.interactable = AudiometricCalibration.HasCalibrationProfile();
                cancelButtonText.text = "Validate";
                fullCalibration = true;
                break;
            case Phase.ConnectPod:
                instructionsText.text = "Connect Pod";
                continueButton.interactable = true;
                continueButtonText.text = "Continue";
                cancelButton.interactable = true;
                cancelButtonText.text = "Cancel";
                // Shows the port chooser; entering ConnectingPod hides it again.
                comPortDropdown.transform.parent.gameObject.SetActive(true);
                break;
            case Phase.ConnectSLM:
                slmChannelDropdown.transform.parent.gameObject.SetActive(true);
                ipInputField.transform.parent.gameObject.SetActive(true);
                userNameInputField.transform.parent.gameObject.SetActive(true);
                passwordInputField.transform.parent.gameObject.SetActive(true);
                instructionsText.text = "Connect SLM and enter IP Address";
                continueButton.interactable =  true;
                continueButtonText.text = "Continue";
                break;
            case Phase.ConnectingPod:
                instructionsText.text = "Connecting to Pod";
                comPortDropdown.transform.parent.gameObject.SetActive(false);
                break;
            case Phase.ConnectingSLM:
                instructionsText.text = "Connecting to SLM";
                slmChannelDropdown.transform.parent.gameObject.SetActive(false);
                ipInputField.transform.parent.gameObject.SetActive(false);
                userNameInputField.transform.parent.gameObject.SetActive(false);
                passwordInputField.transform.parent.gameObject.SetActive(false);
                break;
            case Phase.CalibrationSetupLeft:
            case Phase.ValidationSetupLeft:
                instructionsText.text = "Prepare Left (Black) headphone";
                continueButton.interactable = true;
                continueButtonText.text = "Continue";
                calibrationChannelText.transform.parent.gameObject.SetActive(true);
                calibrationChannelText.text = "Left";
                break;
            case Phase.CalibrationSetupRight:
            case Phase.ValidationSetupRight:
                instructionsText.text = "Prepare Right (Red) headphone";
                continueButton.interactable = true;
                continueButtonText.text = "Continue";
                calibrationChannelText.transform.parent.gameObject.SetActive(true);
                calibrationChannelText.text = "Right";
                break;
            case Phase.CalibrationComplete:
                AudiometricCalibration.FinalizeCalibrationResults();
                instructionsText.text = "Complete";
                calibrationChannelText.transform.parent.gameObject.SetActive(false);
                continueButton.interactable = true;
                continueButtonText.text = "Continue";
                // The run is over, so the source is cancelled and released; the OK callback
                // returns the panel to Ready.
                calibrationCancellationSource?.Cancel();
                calibrationCancellationSource?.Dispose();
                calibrationCancellationSource = null;
                ModalDialog.ShowCustomSimpleModal("Calibration Complete", "Calibration completed successfully.", "OK", "", "", _ => { newPhase = Phase.Ready; });
                break;
            case Phase.CalibrateLeft:
            case Phase.CalibrateRight:
                // Resets the sweep to the first tone frequency with a fresh floor and ceiling and
                // level 115, so the first decrement gives 110. Setting completed true lets the
                // next Update call PrepareNextMeasurement at once.
                currentCalibrationChannel = (newPhase == Phase.CalibrateLeft) ? AudioChannel.LEFT : AudioChannel.RIGHT;
                noiseFloorSPL = Double.NaN;
                presentationCeilingSPL = Double.NaN;
                calibrationSet = AudiometricCalibration.CalibrationSet.PURETONE;
                frequencyIndex = 0;
                stimulusLevel = 115.0;
                completed = true;
                break;
            // Same reset for validation, but without a level, because validation always presents
            // VALIDATION_TEST_LEVEL.
            case Phase.ValidateLeft:
            case Phase.ValidateRight:
                currentCalibrationChannel = (newPhase == Phase.ValidateLeft) ? AudioChannel.LEFT : AudioChannel.RIGHT;
                noiseFloorSPL = Double.NaN;
                presentationCeilingSPL = Double.NaN;
                calibrationSet = AudiometricCalibration.CalibrationSet.PURETONE;
                frequencyIndex = 0;
                completed = true;
                break;
            case Phase.ValidationComplete:
                instructionsText.text = "Complete";
                calibrationChannelText.transform.parent.gameObject.SetActive(false);
                continueButton.interactable = true;
                continueButtonText.text = "Continue";
                calibrationCancellationSource?.Cancel();
                calibrationCancellationSource?.Dispose();
                calibrationCancellationSource = null;
                // The finalized points are summarized in a modal whose OK leads back to Ready.
                HandleValidationResults(AudiometricCalibration.FinalizeValidationResults());
                break;
            case Phase.DisplayError:
                Debug.LogError("Unexpected Calibration Error: " + errorText);
                instructionsText.text = "Calibration Error: " + errorText;
                continueButton.interactable = true;
                continueButtonText.text = "Finish";
                cancelButton.interactable = false;
                cancelButtonText.text = "Cancel";
                // Cancelling ends SLM waits that observe the token; steps that resume later find
                // the source null and stop at their cancellation check.
                calibrationCancellationSource?.Cancel();
                calibrationCancellationSource?.Dispose();
                calibrationCancellationSource = null;
                // The aborted run's results are discarded: calibration values for a calibrate run,
                // validation values for a validate run.
                if (fullCalibration) {
                    AudiometricCalibration.DropCalibrationResults(AudiometricCalibration.Source.POD_PLUS_SLM);
                } else {
                    AudiometricCalibration.DropValidationResults();
                }
                break;
            // Nothing is committed here, so phase is unchanged.
            case Phase.MAX:
            default:
                Debug.LogError(string.Format("Unexpected New Calibration Phase: {0}", phase));
                return;
        }
        phase = newPhase;
        newPhase = Phase.MAX;
    }

    /// <summary>
    /// For each of the three sets, averages the absolute difference between attempted and measured
    /// HL over every non-NaN ear reading. For pure tones and narrowband it also keeps the worst
    /// point. Example: attempted 80, left 78.5, right 81 gives deltas 1.5 and 1.0, an average of
    /// 1.25, and a worst point of "Left ... 1.5dB Delta".
    /// </summary>
    private void HandleValidationResults(ValidationResults validationResults) {
        string avgPureToneString = "";
        string avgNarrowbandString = "";
        string avgBroadbandString = "";
        string puretonePoint = "";
        string narrowbandPoint = "";
        double maxPureToneDelta = 0;
        double avgDelta = 0;
        int validationCount = 0;
        foreach(var point in validationResults.PureTone.Points) {
            foreach(var levelPoint in point.Levels.Points) {
                if(!Double.IsNaN(levelPoint.LeftLevelHL)) {
                    double delta = Math.Abs(levelPoint.AttemptedLevelHL - levelPoint.LeftLevelHL);
                    // The comparison is strict and starts from 0, so ties keep the first point
                    // found, and if every delta is 0 the worst-point text stays empty.
                    if(delta > maxPureToneDelta) {
                        maxPureToneDelta = delta;
                        puretonePoint = string.Format("Left {0} Hz {1}dB HL. {2}dB Delta", point.Frequency, levelPoint.AttemptedLevelHL, maxPureToneDelta);
                    }
                    avgDelta += delta;
                    ++validationCount;
                }
                if(!Double.IsNaN(levelPoint.RightLevelHL)) {
                    double delta = Math.Abs(levelPoint.AttemptedLevelHL - levelPoint.RightLevelHL);
                    if(delta > maxPureToneDelta) {
                        maxPureToneDelta = delta;
                        puretonePoint = string.Format("Right {0} Hz {1}dB HL. {2}dB Delta", point.Frequency, levelPoint.AttemptedLevelHL, maxPureToneDelta);
                    }
                    avgDelta += delta;
                    ++validationCount;
                }
            }
        }
        // The average is a double division, so a set with no readings gives 0/0 and shows NaN dB.
        avgPureToneString = string.Format("{0}dB", avgDelta / validationCount);

        avgDelta = 0;
        validationCount = 0;
        double maxNbDelta = 0;
        foreach(var point in validationResults.Narrowband.Points) {
            foreach(var levelPoint in point.Levels.Points) {
                if(!Double.IsNaN(levelPoint.LeftLevelHL)) {
                    double delta = Math.Abs(levelPoint.AttemptedLevelHL - levelPoint.LeftLevelHL);
                    if(delta > maxNbDelta) {
                        maxNbDelta = delta;
                        narrowbandPoint = string.Format("Left {0} Hz {1}dB HL. {2}dB Delta", point.Frequency, levelPoint.AttemptedLevelHL, maxNbDelta);
                    }
                    avgDelta += delta;
                    ++validationCount;
                }
                if(!Double.IsNaN(levelPoint.RightLevelHL)) {
                    double delta = Math.Abs(levelPoint.AttemptedLevelHL - levelPoint.RightLevelHL);
                    if(delta > maxNbDelta) {
                        maxNbDelta = delta;
                        narrowbandPoint = string.Format("Right {0} Hz {1}dB HL. {2}dB Delta", point.Frequency, levelPoint.AttemptedLevelHL, maxNbDelta);
                    }
                    avgDelta += delta;
                    ++validationCount;
                }
            }
        }
        avgNarrowbandString = string.Format("{0}dB", avgDelta / validationCount);

        avgDelta = 0;
        validationCount = 0;
        // Broadband points carry no per-frequency level list, so they are read directly and no
        // worst point is tracked.
        foreach(var levelPoint in validationResults.Broadband.Points) {
            if(!Double.IsNaN(levelPoint.LeftLevelHL)) {
                avgDelta += Math.Abs(levelPoint.AttemptedLevelHL - levelPoint.LeftLevelHL);
                ++validationCount;
            }
            if(!Double.IsNaN(levelPoint.RightLevelHL)) {
                avgDelta += Math.Abs(levelPoint.AttemptedLevelHL - levelPoint.RightLevelHL);
                ++validationCount;
            }
        }
        avgBroadbandString = string.Format("{0}dB", avgDelta / validationCount);

        // The OK callback sets Ready, which is the normal way out of ValidationComplete.
        ModalDialog.ShowCustomSimpleModal("Validation Complete", "Average Puretone Delta: " + avgPureToneString + "\nAverage Narrowband Delta: " + avgNarrowbandString + "\nAverage Broadband Delta: " + avgBroadbandString
            + "\nWorst Puretone: " + puretonePoint + "\nWorst Narrowband: " + narrowbandPoint, "OK", "", "", _ => { newPhase = Phase.Ready; });
    }
    #endregion
}
