/*
 * Plays a song with timed captions and a progress bar. OnLoad reads musicPath and derives the
 * lyric path from it, and OnReady parses the lyrics and loads the clip through Addressables. The
 * completion callback assigns the clip and calls Play, which restarts the audio and the caption
 * coroutine. An avatar is created on enable and destroyed on disable, and the clip handle is
 * released on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ElementManagement;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;
using System.Threading.Tasks;
using LoadingProcess;

namespace Seltevel
{
	public class Pages_Contents_Music_Play : BasePage
	{
		private const string TAG = nameof(Pages_Contents_Music_Play);
		string musicPath = "";
		string lyricPath = "";

		[SerializeField] Transform characterModel;

		List<MySMI> lyrics;
		AudioSource source;
		int index;
		Coroutine lyricCoroutine;
		Image progress;
		/// <summary>
		/// Kept so that OnDestroy can release the loaded clip.
		/// </summary>
		UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<AudioClip> clipHandle;

		protected override void OnEnable()
		{
			base.OnEnable();
			source = GetComponent<AudioSource>();
			LoadCharacter();
		}

		AvatarBehaviour avatar;

		void OnDisable()
		{
			if (avatar != null)
			{
				avatar.gameObject.SetActive(false);
				avatar.Destroy();
			}
		}

		void OnDestroy()
		{
			if (clipHandle.IsValid())
			{
				Addressables.Release(clipHandle);
			}
		}

		void LoadCharacter()
		{
			// There is no guard here, so each enable creates a new avatar.
			avatar = Instantiate(ItemManager.main.CurrentAvatarBehaviour, characterModel);
			avatar.gameObject.SetActive(true);
		}

		protected override Task OnReady()
		{
			index = 0;
			lyrics = RwSmiReader.OpenSMI(lyricPath);
			progress = Body.SelectFirst<Element>("#progress").GetComponent<Image>();
			Body.SelectFirst<Element>("tab").SetActive(false);
			Body.SelectFirst<Element>("#exitPopup").SetActive(false);
			source.Stop();
			// The loading token is disposed in the finally block whether or not the load succeeds.
			var loading = LoadingProcessSystem.Take(LoadingType.ADDRESSABLE, this, "OnReady", musicPath);
			clipHandle = Addressables.LoadAssetAsync<AudioClip>(musicPath);
			clipHandle.Completed += handler =>
			{
				try
				{
					if (handler.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Failed ||
					    handler.OperationException != null)
					{
						if (handler.OperationException != null)
						{
							Debug.LogException(handler.OperationException);
							return;
						}

						Debug.LogError("Font load unkown exception: " + musicPath);
						return;
					}

					source.clip = handler.Result;
					Play();
				}
				finally
				{
					loading?.Dispose();
				}
			};
			return base.OnReady();
		}

		public override Task OnLoad()
		{
			musicPath = Parameters.Get("musicPath", "");
			if (!musicPath.IsNullOrWhiteSpace())
			{
				// If the path has no ".mp3", lyricPath ends up equal to musicPath.
				lyricPath = musicPath.Replace(".mp3", ".smi");
			}

			return base.OnLoad();
		}

		void Update()
		{
			if (source.isPlaying)
			{
				// Example: 30 seconds into a 120-second clip gives a fill of 0.25.
				progress.fillAmount = source.time / source.clip.length;
			}
		}

		[Button]
		public void Play()
		{
			index = 0;
			source.Play();
			// Stopping the earlier coroutine keeps two caption loops from advancing index
			// together.
			if (lyricCoroutine != null)
			{
				StopCoroutine(lyricCoroutine);
			}
			lyricCoroutine = StartCoroutine(PlayLyric());
		}

		IEnumerator PlayLyric()
		{
			if (lyrics.Count < 1)
			{
				yield break;
			}

			while (index < lyrics.Count)
			{
				// Captions start in milliseconds; for example, at 12.5 s the value 12500 passes a
				// start of 12000, and each caption is shown once.
				if (source.time * 1000 > lyrics[index].mSync_Start)
				{
					SetElementAttribute("#caption", "text", lyrics[index++].mContext);
				}

				yield return null;
			}
		}
	}
}
