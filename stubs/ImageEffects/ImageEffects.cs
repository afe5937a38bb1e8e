// Stand-in for Unity's standard-assets image effects (UnityStandardAssets.ImageEffects). Not that package's
// code; written from what src calls. Nothing is drawn: the effect is a camera component switched on and off.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class ImageEffectBase : MonoBehaviour { }

    /// <summary>Grey-scale screen effect (HeatVisionAbility adds it to the main camera).</summary>
    public class Grayscale : ImageEffectBase { }
}
