/*
 * Base component that plays a named clip through SoundManager. SFX and SFX_UI play at once through
 * DirectPlay. For other types, Play stores the clip in pendingClip and schedules
 * STween.delayCall(0.1f) with this as delegater; OnTweenComplete then plays it. If src is set, the
 * clip plays locally through PlayOneShot and volume and type are ignored; otherwise
 * SoundClipLink.Play hands it to SoundManager.
 */
using System;
using UnityEngine;

namespace Seltevel
{
    public class SfxPlay : SMonoBehaviour, ITweenComplete
    {
        [Range(0f, 1f)]
        public float volume = 1;
        public AudioSource src;
        public SoundClipLink clip;

        public SoundType type = SoundType.SFX;
        public Action<SfxPlay, SoundType, string> onPlay;
        private SoundClipLink pendingClip;
        [Button()]
        public virtual void Play()
        {
            Play(clip);
        }

        public void Play(SoundClipLink clip)
        {
            if (clip.IsValid)
            {
                if(type == SoundType.SFX || type == SoundType.SFX_UI)
                {
                    DirectPlay(clip);
                }
                else
                {
                    // Only one pending clip is held, so a second deferred Play before the callback
                    // overwrites the first.
                    pendingClip = clip;
                    STween.delayCall(0.1f).SetDelegater(this);
                }
                
                // onPlay fires when playback is requested, even if the clip will only sound later,
                // and passes the link name.
                if (onPlay != null)
                {
                    onPlay(this, type, clip.name);
                }
            }
        }

        public void OnTweenComplete(STweenState state)
        {
            DirectPlay(pendingClip);
        }

        void DirectPlay(SoundClipLink clip)
        {
            if (src != null)
            {
                src.PlayOneShot(clip.clip);
            }
            else
            {
                clip.Play(volume, type);
            }
        }
    }
}
