/*
 * Components that tie sound to an object's enabled state. SfxEnable and SfxEnableAndDisable ignore
 * the OnEnable that runs before Start; Start then sets inited and calls OnEnable itself, so the
 * first enable plays once. After that, every enable plays again. SFX types play at once, and other
 * types first wait in a coroutine. SfxEnableSolo plays through its own AudioSource instead of
 * SoundManager.
 */
using System.Collections;
using UnityEngine;

namespace Seltevel
{
    [Description("Enable될때마다 사운드 이펙트가 발생한다")]
    public class SfxEnable : SfxPlay {
        public int delayFrame = 1;
        bool inited;
        void Start()
        {
            inited = true;
            OnEnable();
        }
        void OnEnable()
        {
            if (inited)
            {
                if (type == SoundType.SFX)
                {
                    Play();
                }
                else
                {
                    // Non-SFX types, SFX_UI included, take this path. For BGM types SfxPlay.Play
                    // then adds its own deferred step.
                    StartCoroutine(DelayAction());
                }
            }
        }

        IEnumerator DelayAction()
        {
            // This always waits at least one frame. With delayFrame 0 or negative it still yields
            // once, and with delayFrame 3 it yields three times.
            for(int i=0; i< Mathf.Max(1, delayFrame); i++)
                yield return null;
            Play();
        }
    }

    [DescriptionAttribute("Enable되거나 Disable 될 때 사운드 이펙트가 발생한다. enable 사운드 이펙트가 발생하지않으면 disable 사운드 이펙트도 발생하지않는다.")]
    public class SfxEnableAndDisable : SfxPlay
    {
        bool inited;
        public SoundClipLink disableClip;

        private bool isEnableSfx;

        // Start is called before the first frame update
        void Start()
        {
            inited = true;
            OnEnable();
        }
        void OnEnable()
        {
            // Cleared on every enable, so a disable that comes before the delayed Play sets the
            // flag plays no disable sound.
            isEnableSfx = false;
            if (inited)
            {
                if (type == SoundType.SFX)
                {
                    isEnableSfx = true;
                    Play();
                }
                else
                {
                    StartCoroutine(DelayAction());
                }
            }
        }
        void OnDisable()
        {
            if (isEnableSfx)
            {
                // disableClip goes through the same type routing as the enable clip, using this
                // component's type and src.
                Play(disableClip);
            }
        }

        IEnumerator DelayAction()
        {
            yield return null;
            isEnableSfx = true;
            Play();
        }
    }

    [DescriptionAttribute("Enable되면 소리가 켜지고 꺼지면 꺼진다")]
    public class SfxEnableSolo : SMonoBehaviour
    {
        bool inited;

        [Range(0f, 1f)]
        public float volume = 1;

        public SoundClipLink clip;
        public AudioSource audioSource;

        // Start is called before the first frame update
        void Start()
        {
            inited = true;
            OnEnable();
        }
        void OnEnable()
        {
            // The AudioSource is added lazily on the first enable if none is assigned, so it
            // exists before Start calls Play.
            if (audioSource == null)
                audioSource = gameObject.AddComponent<AudioSource>();

            if (inited)
            {
                Play();
            }
        }
        void OnDisable()
        {

        }
        /// <summary>
        /// Needs SoundManager.main with sfxSource assigned. It copies that source's mixer group and
        /// pitch but uses this component's volume. AudioSource.Play replaces the clip the source is
        /// currently playing rather than layering it as PlayOneShot would.
        /// </summary>
        public void Play()
        {
            if (clip.IsValid)
            {
                var sfxAudioSource = SoundManager.main.sfxSource;
                var anotherAudioSource = audioSource;
                anotherAudioSource.outputAudioMixerGroup = sfxAudioSource.outputAudioMixerGroup;
                anotherAudioSource.volume = volume;
                anotherAudioSource.pitch = sfxAudioSource.pitch;
                anotherAudioSource.clip = clip.clip;
                anotherAudioSource.Play();
            }
        }
    }

}
