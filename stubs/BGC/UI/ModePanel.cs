// Toolkit replacement (BGC.UI.Panels): a panel of the app's modes, told when it gains and loses
// focus.
using UnityEngine;

namespace BGC.UI.Panels
{
    public abstract class ModePanel : MonoBehaviour
    {
        public abstract void FocusAcquired();
        public abstract void FocusLost();
    }
}
