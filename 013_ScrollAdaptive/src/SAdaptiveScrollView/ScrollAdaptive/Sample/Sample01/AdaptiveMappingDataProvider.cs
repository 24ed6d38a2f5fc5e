/*
 * Supplies dummy rows to the sibling AdaptiveScrollList and binds each row's values to the UI
 * under a view. Awake and OnEnable register this component as the list's Provider. The list's
 * LateUpdate calls OnDataUpdate every frame, which tops the rows up to appendDummyData and raises
 * IsDataDirty so the list does a full refresh. When a view needs content, the view calls OnView,
 * which treats each Data key as a child path under the view's loaded object and writes text, a
 * sprite or a texture there, chosen by the type of the value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using AlvoVel;

[RequireComponent(typeof(AdaptiveScrollList))]
public class AdaptiveMappingDataProvider : MonoBehaviour, IAdaptiveDataProvider
{
	/// <summary>
	/// Each Data key is a child path looked up with Transform.Find, so "Deep/Content" reaches a
	/// nested child, and its value is what that child shows.
	/// </summary>
	public class AdaptiveMappingData : IAdaptiveData
	{
		public int Index { get; set; }

		public bool IsDirty { get; set; }

		public bool IsLoaded { get; set; }

		public Dictionary<string, object> Data { get; set; }

		public object Extra { get; set; }
	}

	/// <summary>
	/// Target row count: OnDataUpdate adds rows until Count reaches it, and zero or a negative
	/// value adds none.
	/// </summary>
	[SerializeField]
	private int appendDummyData = 100000;

	/// <summary>
	/// Awake replaces this with the component found on the same GameObject.
	/// </summary>
	private AdaptiveScrollList list = new AdaptiveScrollList();

	private List<AdaptiveMappingData> items = new List<AdaptiveMappingData>();
 
	private Dictionary<string, Coroutine> downloadCoroutine = new Dictionary<string, Coroutine>();

	public IAdaptiveData this[int index] { get { return items[index]; } }

	public int Count { get { return items.Count; } }

	/// <summary>
	/// The list treats this turning from false to true as a cue to refresh fully, so it stays false
	/// until the first row is added.
	/// </summary>
	public bool IsInit { get { return items.Count > 0; } }

	public List<AdaptiveMappingData> Items { get { return items; } set { items = value; } }

	public bool IsDataDirty { get; set; }

	private void Awake()
	{
		list = GetComponent<AdaptiveScrollList>();
		list.Provider = this;
	}

	private void OnEnable()
	{
		if (list)
		{
			list.Provider = this;
		}
	}

	public void OnView(IAdaptiveData argItem, AdaptiveScrollView comp)
	{
		// Expects an AdaptiveMappingData, because the cast result is used without a null check.
		var item = argItem as AdaptiveMappingData;

		foreach (var pair in item.Data)
		{
			var component = comp.loadedObject.transform.Find(pair.Key);
			// Keys with no matching child are skipped without error.
			if (component == null)
			{
				continue;
			}

			// Only Text, Image and RawImage are written; a child with another Graphic type, or
			// with none, is left unchanged.
			var graphic = component.GetComponent<Graphic>();
			if (graphic is Text)
			{
				var obj = graphic as Text;
				if (pair.Value == null)
				{
					obj.text = string.Empty;
				}
				else if (pair.Value is string)
				{
					obj.text = pair.Value as string;
				}
				else
				{
					obj.text = pair.Value.ToString();
				}
			}
			else if (graphic is Image)
			{
				var obj = graphic as Image;
				if (pair.Value == null)
				{
					obj.sprite = null;
				}
				else if (pair.Value is Sprite)
				{
					obj.sprite = (Sprite)pair.Value;
				}
				else if (pair.Value is string)
				{
					var path = pair.Value as string;
					// Absolute URLs go to the downloader. Any other string is a Resources path, so
					// "dummy/item_icon" is loaded with Resources.Load.
					if (Uri.IsWellFormedUriString(path, UriKind.Absolute))
					{
						SImageDownloadBehaviour.Download(obj.gameObject, path);
					}
					else
					{
						var sprite = Resources.Load<Sprite>(path);
						if (sprite != null)
						{
							obj.sprite = sprite;
						}
						else
						{
							// A missing resource throws, and the keys after this one in the loop
							// are not applied for this view.
							throw new NotImplementedException(pair.Value.ToString());
						}
					}
				}
				else
				{
					// Values that are not null, Sprite or string throw.
					throw new NotImplementedException(pair.Value.ToString());
				}
			}
			else if (graphic is RawImage)
			{
				var obj = graphic as RawImage;
				if (pair.Value == null)
				{
					obj.texture = null;
				}
				else if (pair.Value is Texture)
				{
					obj.texture = (Texture)pair.Value;
				}
				else if (pair.Value is string)
				{
					var path = pair.Value as string;
					if (Uri.IsWellFormedUriString(path, UriKind.Absolute))
					{
						SImageDownloadBehaviour.Download(obj.gameObject, path);
					}
					else
					{
						var texture = Resources.Load<Texture>(path);
						if (texture != null)
						{
							obj.texture = texture;
						}
						else
						{
							throw new NotImplementedException(pair.Value.ToString());
						}
					}
				}
				else
				{
					throw new NotImplementedException(pair.Value.ToString());
				}
			}
		}
	}

	public void OnDataUpdate()
	{
		if (appendDummyData > 0)
		{
			while (items.Count < appendDummyData)
			{
				// Index is the zero-based position, while the shown values are one-based: the
				// third row gets Index 2 and "Subject 3".
				items.Add(new AdaptiveMappingData
				{
					Index = items.Count,
					Data = new Dictionary<string, object>
					{
						{ "Index", items.Count + 1 },
						{ "Subject", "Subject " + (items.Count + 1) },
						{ "Deep/Content", "첫 번째 선언에서 컬렉션의 각 요소에는 두 쌍의 중괄호가 있습니다. 안쪽 중괄호는 StudentName에 대한 개체 이니셜라이저를 묶고, 바깥쪽 중괄호는 students Dictionary<TKey,TValue>에 추가할 키/값 쌍에 대한 이니셜라이저를 묶습니다. 마지막으로, 사전에 대한 전체 컬렉션 이니셜라이저가 중괄호로 묶여 있습니다. 두 번째 초기화에서 할당의 왼쪽은 키이고, 오른쪽은 값이며 StudentName에 개체 이니셜라이저를 사용합니다. 첫 번째 선언에서 컬렉션의 각 요소에는 두 쌍의 중괄호가 있습니다. 안쪽 중괄호는 StudentName에 대한 개체 이니셜라이저를 묶고, 바깥쪽 중괄호는 students Dictionary<TKey,TValue>에 추가할 키/값 쌍에 대한 이니셜라이저를 묶습니다. 마지막으로, 사전에 대한 전체 컬렉션 이니셜라이저가 중괄호로 묶여 있습니다. 두 번째 초기화에서 할당의 왼쪽은 키이고, 오른쪽은 값이며 StudentName에 개체 이니셜라이저를 사용합니다. 첫 번째 선언에서 컬렉션의 각 요소에는 두 쌍의 중괄호가 있습니다. 안쪽 중괄호는 StudentName에 대한 개체 이니셜라이저를 묶고, 바깥쪽 중괄호는 students Dictionary<TKey,TValue>에 추가할 키/값 쌍에 대한 이니셜라이저를 묶습니다. 마지막으로, 사전에 대한 전체 컬렉션 이니셜라이저가 중괄호로 묶여 있습니다. 두 번째 초기화에서 할당의 왼쪽은 키이고, 오른쪽은 값이며 StudentName에 개체 이니셜라이저를 사용합니다. 첫 번째 선언에서 컬렉션의 각 요소에는 두 쌍의 중괄호가 있습니다. 안쪽 중괄호는 StudentName에 대한 개체 이니셜라이저를 묶고, 바깥쪽 중괄호는 students Dictionary<TKey,TValue>에 추가할 키/값 쌍에 대한 이니셜라이저를 묶습니다. 마지막으로, 사전에 대한 전체 컬렉션 이니셜라이저가 중괄호로 묶여 있습니다. 두 번째 초기화에서 할당의 왼쪽은 키이고, 오른쪽은 값이며 StudentName에 개체 이니셜라이저를 사용합니다. 첫 번째 선언에서 컬렉션의 각 요소에는 두 쌍의 중괄호가 있습니다. 안쪽 중괄호는 StudentName에 대한 개체 이니셜라이저를 묶고, 바깥쪽 중괄호는 students Dictionary<TKey,TValue>에 추가할 키/값 쌍에 대한 이니셜라이저를 묶습니다. 마지막으로, 사전에 대한 전체 컬렉션 이니셜라이저가 중괄호로 묶여 있습니다. 두 번째 초기화에서 할당의 왼쪽은 키이고, 오른쪽은 값이며 StudentName에 개체 이니셜라이저를 사용합니다." },
						{ "Summary", "첫 번째 선언에서 컬렉션의 각 요소에는 두 쌍의 중괄호가 있습니다. 안쪽 중괄호는 StudentName에 대한 개체 이니셜라이저를 묶고.." },
						{ "Icon", "dummy/item_icon" },
						{ "Background", "dummy/background" },
						{ "UserIcon", "dummy/user_icon" },
						{ "UserName", "DummyUser" + (items.Count + 1) },
					},
					IsDirty = true,
					IsLoaded = true,
				});

				// The list clears this after its refresh, so it stays set only until the next
				// LateUpdate.
				IsDataDirty = true;
			}
		}
	}
}
