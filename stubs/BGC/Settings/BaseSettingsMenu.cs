// Toolkit replacement (BGC.Settings): the settings, kept with the player data in one JSON file in
// the data folder.
using BGC.Users;

namespace BGC.Settings
{
    public static class BaseSettingsMenu
    {
        public static bool GetSettingBool(string key) => PlayerData.GlobalData.GetBool(key, false);
    }
}
