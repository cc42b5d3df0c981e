// Stand-in for the haptic feedback plug-in: a device without a motor; SetVibrationOn gates Vibrate, which only counts.
using UnityEngine;

public enum UIFeedbackType { ImpactLight, ImpactHeavy }

public static class HapticFeedback
{
    internal static bool vibrationOn = true;
    internal static int vibrations;

    static HapticFeedback()
    {
        Engine.resets.Add(() => { vibrationOn = true; vibrations = 0; });
    }

    public static void SetVibrationOn(bool on) { vibrationOn = on; }

    public static void Vibrate(UIFeedbackType type)
    {
        if (vibrationOn) vibrations++;
    }
}
