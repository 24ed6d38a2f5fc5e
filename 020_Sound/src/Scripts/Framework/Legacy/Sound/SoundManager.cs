/*
 * Central sound registry and player. Clips are indexed by name into a dictionary of lists, so one
 * name can hold several clips, and a lookup picks one of them through ToRandom. Play overloads
 * resolve a name to a SoundClip and then to an AudioClip, and route it by SoundType. SFX and
 * SFX_UI use one-shot sources and afterwards return the mixer to its default snapshot. BGM types
 * alternate between two sources so the previous track can fade out. OnDestroyInAwake hands the
 * clips of a duplicate instance to main through Append.
 */
using UnityEngine.Audio;

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Seltevel
{
    public class SoundManager : SingletonGameObjectBehaviour<SoundManager>, ISingletonFindOpt
    {
        const string TAG = "SoundMng";
        /// <summary>
        /// Runs once per type and registers two-way converters with AlvoVel.ValueConvert: a string
        /// becomes a SoundClipLink, and a SoundClipLink becomes its name.
        /// </summary>
        static SoundManager()
        {
            AlvoVel.ValueConvert.AddConverter(
                (string clipName) => new SoundClipLink(clipName),
                (SoundClipLink clip) => clip.name
                );
        }
        public bool Initialized { get; private set; }

        /// <summary>
        /// Names may repeat here; every entry is kept under its name's list.
        /// </summary>
        public List<SoundClip> clips;
        public AudioSource sfxSource;
        public AudioSource sfxUISource;
        public AudioSource bgmSource;

        public AudioSource GetbgmSwitch1()
        {
            return bgmSwitch1;
        }

        public AudioSource GetbgmSwitch2()
        {
            return bgmSwitch2;
        }

        /// <summary>
        /// Taken from this GameObject in Initialize. SetMixerDefault calls it after every SFX and
        /// SFX_UI play.
        /// </summary>
        private RwAudioMixer mixer;
        /// <summary>
        /// bgmSwitch1 is always the source for the current track. bgmSwitch2 is the spare or fading
        /// one, cloned from bgmSource in OnAwake.
        /// </summary>
        private AudioSource bgmSwitch1;
        private AudioSource bgmSwitch2;
        private STweenCK bgmSwitcher;
        Dictionary<string, List<SoundClip>> dict;
        Coroutine restartDefault;

        protected override void OnAwake()
        {
            Initialize();
            bgmSwitch1 = bgmSource;
            // The clone copies bgmSource's GameObject and settings under the same parent, so both
            // sources share one mixer output.
            bgmSwitch2 = GameObject.Instantiate(bgmSwitch1.gameObject, bgmSwitch1.transform.parent).GetComponent<AudioSource>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Safe to repeat, because Initialize returns early once dict exists.
            Initialize();
        }

        protected override void OnDestroyInAwake()
        {
            main.Append(this);
        }

        void Append(SoundManager sm)
        {
            // Makes sure main's dictionary exists first. The duplicate's clips are then appended
            // to any lists that already exist under the same names.
            Initialize();
            for (int i = 0; i < sm.clips.Count; i++)
            {
                SoundClip clip = sm.clips[i];
                AddSoundClip(clip);
            }
        }

        void Initialize()
        {
            // This guard makes the setup run once, so Initialized and mixer are set only on the
            // first call.
            if (dict != null)
                return;
            dict = new Dictionary<string, List<SoundClip>>();
            foreach (SoundClip clip in clips)
            {
                AddSoundClip(clip);
            }
            Initialized = true;

            mixer = GetComponent<RwAudioMixer>();
        }

        /// <summary>
        /// Example: two clips both named "hit" give one key whose list has two entries.
        /// </summary>
        void AddSoundClip(SoundClip clip)
        {
            List<SoundClip> array;
            if (!dict.TryGetValue(clip.name, out array))
            {
                dict.Add(clip.name, array = new List<SoundClip>());
            }
            array.Add(clip);
        }
        public List<SoundClip> GetSoundClipList(string name)
        {
            return dict.Get(name);
        }
        public SoundClip GetSoundClip(string name)
        {
            // Returns one entry of the name's list, chosen through ToRandom.
            return GetSoundClipList(name).ToRandom();
        }
        public AudioClip GetAudioClip(string name)
        {
            var clip = GetSoundClip(name);
            return clip != null ? clip.clip : null;
        }
        /// <summary>
        /// Plays on the caller's source with PlayOneShot, which bypasses SoundType routing and the
        /// mixer reset. A missing name is logged, not thrown.
        /// </summary>
        public void Play(AudioSource source, string name, float volume = 1)
        {
            var clip = GetAudioClip(name);
            if(clip != null)
                source.PlayOneShot(clip, volume);
            else
                SLog.Error(TAG, "Not found audio clip : " + name);
        }
        public void Play(string name, float volume = 1, SoundType type = SoundType.SFX)
        {
            var clip = GetAudioClip(name);
            if (clip != null)
                Play(clip, volume, type);
            else
                SLog.Error(TAG, "Not found audio clip : " + name);
        }
        public void Play(SoundClip clip, float volume = 1, SoundType type = SoundType.SFX)
        {
            if (clip != null)
                Play(clip.clip, volume, type);
            else
                SLog.Error(TAG, "Null reference sound clip");
        }
        /// <summary>
        /// Stops only the current BGM source. A previous track that is still fading keeps running
        /// until its tween stops it.
        /// </summary>
        public void StopBGM()
        {
            bgmSwitch1.Stop();
        }
        public void Play(AudioClip clip, float volume = 1, SoundType type = SoundType.SFX)
        {
            if (clip != null)
            {
                switch (type)
                {
                    case SoundType.SFX:
                        // Stopping first means a new SFX cuts off earlier one-shots on sfxSource.
                        // SFX_UI below does not stop its source, so UI sounds overlap.
                        sfxSource.Stop();
                        sfxSource.PlayOneShot(clip, volume);
                        
                        // SetMixerDefault waits clip.length seconds and then calls
                        // mixer.TransitionDefault. Both SFX cases share the restartDefault handle
                        // given to RestartCoroutine.
                        RestartCoroutine(ref restartDefault, SetMixerDefault(clip.length));
                        break;
                    case SoundType.SFX_UI:
                        sfxUISource.PlayOneShot(clip, volume);
                        
                        RestartCoroutine(ref restartDefault, SetMixerDefault(clip.length));
                        break;
                    case SoundType.BGM_LOOP:
                    case SoundType.BGM_ONCE:

                        // Pitch is reset to 1 on every BGM request.
                        bgmSwitch1.pitch = 1;
                        // Asking for the clip that is already playing only updates the volume and
                        // does not restart it.
                        if (!bgmSwitch1.isPlaying || bgmSwitch1.clip != clip)
                        {
                            // The sources swap only if the old track has played for more than one
                            // second. Example: at time 0.5 the current source is simply given the
                            // new clip; at time 3 the old source moves to bgmSwitch2, fades with
                            // twnVolume(0, 0.5f) and stops on completion. Any earlier switcher
                            // tween is stopped before the new one is stored.
                            if (bgmSwitch1.isPlaying && bgmSwitch1.time > 1.0f)
                            {
                                var temp = bgmSwitch1;
                                bgmSwitch1 = bgmSwitch2;
                                bgmSwitch2 = temp;

                                bgmSwitcher.Stop(true);
                                bgmSwitcher = bgmSwitch2.twnVolume(0, 0.5f).SetOnComplete(() =>
                                {
                                    bgmSwitch2.Stop();
                                });
                            }

                            // BGM_LOOP loops the track; BGM_ONCE plays it once.
                            bgmSwitch1.loop = type == SoundType.BGM_LOOP;
                            bgmSwitch1.clip = clip;
                            bgmSwitch1.volume = volume;
                            bgmSwitch1.Play();
                        }
                        else
                        {
                            bgmSwitch1.volume = volume;
                        }
                        break;
                }
            }
            else
            {
                SLog.Error(TAG, "Null reference audio clip");
            }
        }


        IEnumerator SetMixerDefault(float length)
        {
            yield return new WaitForSeconds(length);
            mixer.TransitionDefault();
        }
    }
    /// <summary>
    /// SfxPlay plays SFX and SFX_UI immediately and defers the BGM types; here the SFX types go to
    /// one-shot sources and the BGM types to the switching BGM sources.
    /// </summary>
    public enum SoundType
    {
        SFX, SFX_UI, BGM_LOOP, BGM_ONCE,
    }

}
