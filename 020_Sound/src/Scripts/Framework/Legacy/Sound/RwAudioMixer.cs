/*
 * Switches an AudioMixer between its snapshots by giving one snapshot full weight and the rest
 * zero, blending over transitionTime seconds. The snapshots array must be assigned before Awake,
 * which sizes the weights from it and starts on snapshot 0.
 */
using UnityEngine.Audio;

namespace Seltevel
{
    [DescriptionAttribute("0: Default, 1: Narration, 2: GameEnd")]
    public class RwAudioMixer : SingletonBehaviour<RwAudioMixer>
    {
        public AudioMixer audioMixer;
        public AudioMixerSnapshot[] snapshots;
        private float[] snapshotWeights;
        public float transitionTime = 0.4f;
        protected override void Awake()
        {
            base.Awake();
            snapshotWeights = new float[snapshots.Length];
            TransitionWeights(0);
        }

        public void TransitionDefault()
        {
            TransitionWeights(0);
        }
        public void TransitionNarration()
        {
            TransitionWeights(1);
        }
        public void TransitionSubBackground()
        {
            TransitionWeights(0);
        }

        /// <summary>
        /// Example: focus 1 with three snapshots gives weights {0,1,0}. A focus outside the array's
        /// range leaves every weight at 0.
        /// </summary>
        public void TransitionWeights(int focus = 0)
        {
            for (int i = 0; i < snapshotWeights.Length; i++)
            {
                snapshotWeights[i] = focus == i ? 1 : 0;
            }
            audioMixer.TransitionToSnapshots(snapshots, snapshotWeights, transitionTime);
        }
    }
}
