/*
 * Maps a stimulus set and an image slot to the readable name written into trial logs. The outer
 * switch picks the set, and an inner switch picks one of the eight image slots or Blank. Blank
 * yields "Blank" in every set, so blank trials log the same name whatever the set. An unmatched
 * set or image logs an error and returns an empty string instead of throwing, so the caller's log
 * row is still written, with an empty image column.
 */
using Stimuli;
using UnityEngine;

public static class NearTransferStimManager
{
    /// <summary>
    /// Extension method, called as set.GetStimulusName(image) by the logger. Example: Vehicles with
    /// Image3 traces to the third inner case of the Vehicles switch and returns "FireTruck".
    /// </summary>
    public static string GetStimulusName(this NearTransferSet set, StimulusImage image)
    {
        switch (set)
        {
            // Only this name, not the slot, reaches the log, so each name here must match the
            // picture actually assigned to that slot.
            case NearTransferSet.Animals:
                switch (image)
                {
                    case StimulusImage.Image1:
                        return "Bear";
                    case StimulusImage.Image2:
                        return "Sheep";
                    case StimulusImage.Image3:
                        return "Duck";
                    case StimulusImage.Image4:
                        return "Elephant";
                    case StimulusImage.Image5:
                        return "Turtle";
                    case StimulusImage.Image6:
                        return "Owl";
                    case StimulusImage.Image7:
                        return "Goat";
                    case StimulusImage.Image8:
                        return "Seal";
                    case StimulusImage.Blank:
                        return "Blank";
                    // Reached for any StimulusImage value other than Image1 to Image8 and Blank;
                    // the error names the image, and the trial is logged with an empty name.
                    default:
                        Debug.LogError($"Image not implemented: {image}");
                        return "";
                }
            case NearTransferSet.FruitsAndVeggies:
                switch (image)
                {
                    case StimulusImage.Image1:
                        return "Apple";
                    case StimulusImage.Image2:
                        return "Banana";
                    case StimulusImage.Image3:
                        return "Carrot";
                    case StimulusImage.Image4:
                        return "Orange";
                    case StimulusImage.Image5:
                        return "Pea";
                    case StimulusImage.Image6:
                        return "Pepper";
                    case StimulusImage.Image7:
                        return "Pumpkin";
                    case StimulusImage.Image8:
                        return "Watermelon";
                    case StimulusImage.Blank:
                        return "Blank";
                    default:
                        Debug.LogError($"Image not implemented: {image}");
                        return "";
                }
            case NearTransferSet.Vehicles:
                switch (image)
                {
                    case StimulusImage.Image1:
                        return "RV";
                    case StimulusImage.Image2:
                        return "Truck";
                    case StimulusImage.Image3:
                        return "FireTruck";
                    case StimulusImage.Image4:
                        return "Ambulance";
                    case StimulusImage.Image5:
                        return "Cab";
                    case StimulusImage.Image6:
                        return "Schoolbus";
                    case StimulusImage.Image7:
                        return "Limo";
                    case StimulusImage.Image8:
                        return "Police";
                    case StimulusImage.Blank:
                        return "Blank";
                    default:
                        Debug.LogError($"Image not implemented: {image}");
                        return "";
                }
            // Audio stimuli have no picture names and use numbered labels, so Image5 logs "Sound
            // 5".
            case NearTransferSet.Audio:
                switch (image)
                {
                    case StimulusImage.Image1:
                        return "Sound 1";
                    case StimulusImage.Image2:
                        return "Sound 2";
                    case StimulusImage.Image3:
                        return "Sound 3";
                    case StimulusImage.Image4:
                        return "Sound 4";
                    case StimulusImage.Image5:
                        return "Sound 5";
                    case StimulusImage.Image6:
                        return "Sound 6";
                    case StimulusImage.Image7:
                        return "Sound 7";
                    case StimulusImage.Image8:
                        return "Sound 8";
                    case StimulusImage.Blank:
                        return "Blank";
                    default:
                        Debug.LogError($"Image not implemented: {image}");
                        return "";
                }
            // Reached for an unknown set before any inner switch runs, so the error names the set
            // rather than the image.
            default:
                Debug.LogError($"NearTransferSet not implemented: {set}");
                return "";
        }
        
    }
}
