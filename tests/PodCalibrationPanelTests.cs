/*
 * Drives the pod calibration panel through its dialogs: connecting a sound level meter, sweeping
 * both ears, validating the result, rejecting bad input or unreachable devices, skipping levels
 * the meter cannot measure, and cancelling. ConnectSLM performs the port and meter login steps the
 * tests repeat, and Average reads one set's mean delta from a validation summary. Each assertion
 * reads the screen text returned by the last command of a Run.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using BGC.Audio.Audiometry;
using UnityEngine;
using Xunit;

public class PodCalibrationPanelTests : SceneTest
{
    /// <summary>
    /// Goes from the first screen through the port choice and meter login, waiting briefly after
    /// each Continue that connects, and returns the screen after the last wait.
    /// </summary>
    private string ConnectSLM(string ip, string user = "admin", string password = "secret") =>
        Run("click Continue", "choose Port 1", "click Continue", "wait 0.1", $"type IP {ip}", $"type User {user}", $"type Password {password}", "click Continue", "wait 0.1");

    /// <summary>
    /// Takes the text between "Average {set} Delta: " and the first following d, then parses it
    /// with the invariant culture so the decimal point reads the same in any locale; for example,
    /// "Average Puretone Delta: 0.42dB" gives 0.42.
    /// </summary>
    private static double Average(string summary, string set) =>
        double.Parse(Regex.Match(summary, $"Average {set} Delta: ([^d]+)dB").Groups[1].Value, CultureInfo.InvariantCulture);

    [Fact]
    public void ACalibrationSweepsBothEarsAndItsValidationAgreesWithTheMeter()
    {
        Start("calibration");
        Assert.Contains("Instructions \"Prepare Left (Black) headphone\"", ConnectSLM("127.0.0.1"));
        Assert.Contains("Instructions \"Measuring 250Hz, 110dB\"", Run("click Continue"));
        // Forty seconds of simulated time finishes the left sweep, after which the panel asks for
        // the right headphone.
        Assert.Contains("Instructions \"Prepare Right (Red) headphone\"", Run("wait 40"));
        Assert.Contains("Dialog \"Calibration Complete\"", Run("click Continue", "wait 40"));
        Assert.Contains("Cancel (button)\n      Label \"Validate\"", Run("answer ok").Replace("\r", ""));

        // Cancel leaves the completion screen, and the Continues reconnect without choosing a port
        // or typing credentials, so the earlier settings are reused; the summary only appears
        // after the final wait.
        Run("click Cancel", "click Continue", "wait 0.1", "click Continue", "wait 0.1", "click Continue", "wait 2", "click Continue");
        string summary = Run("wait 2");
        Assert.Contains("Dialog \"Validation Complete\"", summary);
        // Each set's average delta must fall between 0 and 1 dB.
        Assert.InRange(Average(summary, "Puretone"), 0, 1);
        Assert.InRange(Average(summary, "Narrowband"), 0, 1);
        Assert.InRange(Average(summary, "Broadband"), 0, 1);

        // After reopening, the port chosen earlier comes back preselected, as the asterisk shows.
        Assert.Contains("Port [choice COM3 | *COM4]", Run("answer ok", "reopen", "click Continue"));

        // A restart with the data folder moved, so that only the profile's file can carry it over.
        string moved = Application.persistentDataPath + "-moved";
        Directory.Move(Application.persistentDataPath, moved);
        Application.persistentDataPath = moved;
        // Builds the host directly, because Start would point the data folder at a fresh empty
        // one.
        host = new Host(Scene.Build("calibration", new string[0]));
        // Only the IP, user and password are typed again; the port is not chosen.
        Run("click Cancel", "click Continue", "wait 0.1", "type IP 127.0.0.1", "type User admin", "type Password secret",
            "click Continue", "wait 0.1", "click Continue", "wait 2", "click Continue");
        string restarted = Run("wait 2");
        // Agreement to six decimal places shows the restarted validation used the same calibration
        // as before the move.
        Assert.Equal(Average(summary, "Puretone"), Average(restarted, "Puretone"), 6);
        Assert.Equal(Average(summary, "Narrowband"), Average(restarted, "Narrowband"), 6);
    }

    [Fact]
    public void TheSLMNeedsAValidAddressCredentialsAndAMeterOnThisMachine()
    {
        Start("calibration");
        // Empty, an octet above 255, only three octets, and letters each fail address parsing;
        // answering ok and reopening resets the panel before the next try.
        foreach (string ip in new[] { "", "300.1.1.1", "10.1.1", "a.b.c.d" })
        {
            Assert.Contains("Dialog \"IP Parsing Error\"", ConnectSLM(ip));
            Run("answer ok", "reopen");
        }
        // A valid address with an empty password stops at the credentials check instead.
        Assert.Contains("Dialog \"Credentials Not Provided\"", ConnectSLM("127.0.0.1", password: ""));
        Run("answer ok", "reopen");

        // Choosing port 0 fails the pod connection before any meter step, and Continue then
        // returns to the start instruction.
        Assert.Contains("Calibration Error: Failed to connect to Pod", Run("click Continue", "choose Port 0", "click Continue"));
        Assert.Contains("Instructions \"Press a button to initiate calibration\"", Run("click Continue"));

        // An address where no meter answers fails at the meter step; the error screen offers
        // Finish, and Continue again returns to the start.
        Assert.Contains("Calibration Error: Failed to connect to SLM", ConnectSLM("192.0.2.1"));
        Assert.Contains("Label \"Finish\"", Run("show"));
        Assert.Contains("Instructions \"Press a button to initiate calibration\"", Run("click Continue"));
    }

    [Fact]
    public void LevelsOutsideTheMetersRangeAreSkipped()
    {
        // Calibration progress is written to standard error, so it is captured in a StringWriter,
        // and the old writer is restored in finally even if the run throws.
        TextWriter console = Console.Error;
        var log = new StringWriter();
        Console.SetError(log);
        try
        {
            Start("calibration");
            ConnectSLM("127.0.0.1");
            Run("click Continue", "wait 10");
        }
        finally
        {
            Console.SetError(console);
        }
        // At 1 kHz the meter's floor is 20 dB SPL and its ceiling about 97 dB SPL, 5 dB HL + 5 dB.
        for (int level = 5; level <= 110; level += 5)
        {
            bool inRange = level >= 25 && level <= 90;
            Assert.Contains($"{(inRange ? "Calibrating" : "Skipping")} LEFT Tone 1000Hz, {level}dB HL", log.ToString());
            Assert.Equal(inRange, log.ToString().Contains($"1000Hz, {level}dB HL -> RMS"));
        }
    }

    [Fact]
    public void CancellingAsksFirstAndThenDropsTheRun()
    {
        Start("calibration");
        // Records whether a profile existed beforehand, so the check after cancelling compares
        // against that instead of assuming there was none.
        bool hadProfile = AudiometricCalibration.HasCalibrationProfile();
        ConnectSLM("127.0.0.1");
        Run("click Continue", "wait 1");
        Assert.Contains("Dialog \"Cancel Calibration?\"", Run("click Cancel"));
        // Answering no dismisses the dialog, and the measurement carries on.
        Assert.Contains("Instructions \"Measuring", Run("answer no"));
        Run("click Cancel");
        Assert.Contains("Calibration Error: Calibration Canceled", Run("answer yes"));
        Assert.Equal(hadProfile, AudiometricCalibration.HasCalibrationProfile());

        // A validation run, which needs a finished calibration, can be cancelled as well.
        Run("click Continue");
        ConnectSLM("127.0.0.1");
        // A full left and right sweep gives a finished calibration, and ok closes its completion
        // dialog.
        Run("click Continue", "wait 40", "click Continue", "wait 40", "answer ok");
        // Cancel leaves the completion screen, the Continues reconnect and start validation, and a
        // Cancel half a second in interrupts it.
        Run("click Cancel", "click Continue", "wait 0.1", "click Continue", "wait 0.1", "click Continue", "wait 0.5", "click Cancel");
        Assert.Contains("Calibration Error: Calibration Canceled", Run("answer yes"));
    }
}
