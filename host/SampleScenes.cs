// The iTween sample scene: one object with MoveSample, one with RotateSample and one with SampleInfo.
using UnityEngine;

namespace Host
{
    static class SampleScenes
    {
        [Scene("iTweenSample")]
        static void ITweenSample()
        {
            new GameObject("MoveSample").AddComponent<MoveSample>();
            new GameObject("RotateSample").AddComponent<RotateSample>();
            new GameObject("SampleInfo").AddComponent<SampleInfo>();
        }
    }
}
