/*
 * Declares the provider and row contracts and the per-row view. A view holds one row and binds it
 * in OnSetup, showing loadingObject until the row reports IsLoaded. Update polls every frame and
 * redraws through the provider's OnView when the row finishes loading or is marked IsDirty.
 * Refresh clears IsDirty before calling OnView, so each mark gives one redraw.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public interface IAdaptiveDataProvider
{
	bool IsInit { get; }
	bool IsDataDirty { get; set; }
	int Count { get; }
	IAdaptiveData this[int index] { get; }

	void OnDataUpdate();

	void OnView(IAdaptiveData item, AdaptiveScrollView comp);
}

public interface IAdaptiveData
{
	int Index { get; set; }

	bool IsDirty { get; set; }

	bool IsLoaded { get; set; }
}

public class AdaptiveScrollView : MonoBehaviour
{
	public int Index { get; internal set; }

	public IAdaptiveData Data { get; private set; }

	public IAdaptiveDataProvider Provider { get; private set; }

	public GameObject loadedObject;
	public GameObject loadingObject;

	private bool isLoaded = false;

	private void Update()
	{
		if (Data != null && (isLoaded == false && Data.IsLoaded || Data.IsDirty))
		{
			Refresh();
		}
	}

	public void OnSetup(IAdaptiveDataProvider provider, IAdaptiveData data)
	{
		Data = data;
		Provider = provider;

		if (data.IsLoaded)
		{
			Refresh();
		}
		else
		{
			SetLoading(true);
		}
	}

	private void Refresh()
	{
		SetLoading(false);

		Data.IsDirty = false;
		Provider.OnView(Data, this);
	}

	public bool IsMatch(IAdaptiveData data)
	{
		return Data == data;
	}

	private void SetLoading(bool loading)
	{
		isLoaded = !loading;
		loadingObject.SetActive(loading);
		loadedObject.SetActive(!loading);
	}
}
