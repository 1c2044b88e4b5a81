using UnityEngine;

namespace PriroVio
{
    /// <summary>
    /// The vibration part of the push plugin; PSPluginController adds it next to the push and
    /// inbox controllers. The native plugin vibrates for a push with
    /// PushMessage.FLAGS_WITH_VIBRATION itself, so nothing on this side calls it yet.
    /// </summary>
    public class VibrationController : MonoBehaviour
    {
    }
}
