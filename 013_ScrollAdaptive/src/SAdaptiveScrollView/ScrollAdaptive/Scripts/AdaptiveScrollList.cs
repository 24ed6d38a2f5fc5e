/*
 * Virtualizes a ScrollRect by keeping active views only for rows inside the viewport and recycling
 * the rest through a pool. LateUpdate polls the provider every frame. When data first appears or
 * the provider is dirty, it does a full refresh that resizes the content and rebinds the visible
 * views. A scroll event does a lighter refresh that binds only rows that just became visible. Rows
 * have a fixed size along the scroll axis, placed at index * (itemSize + spacing) after the start
 * padding. The axis is vertical when ScrollRect.vertical is set and horizontal otherwise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[RequireComponent(typeof(ScrollRect))]
public class AdaptiveScrollList : MonoBehaviour
{
	[Header("Components")]
	public AdaptiveScrollView viewPreset;

	[Header("Size")]
	public RectOffset padding;
	public float spacing;
	public float itemSize;
	public bool autoItemSizeFromItem = true;

	[Header("Options")]
	public bool forceAll = false;

	private ScrollRect scroll = null;
	private IAdaptiveDataProvider provider = null;

	private List<AdaptiveScrollView> viewList = new List<AdaptiveScrollView>();
	/// <summary>
	/// Views released from viewList are pushed here and popped before any new instance is made.
	/// </summary>
	private Stack<AdaptiveScrollView> viewListPool = new Stack<AdaptiveScrollView>();
	/// <summary>
	/// Scratch list, cleared at the end of each DeactiveUnuseItems call.
	/// </summary>
	private List<AdaptiveScrollView> tempDeactiveViewList = new List<AdaptiveScrollView>();

	public IAdaptiveDataProvider Provider { get { return provider; } set { provider = value; } }

	/// <summary>
	/// Used as the index into Vector2 components: 1 means y (vertical), 0 means x.
	/// </summary>
	public int Axis { get { return scroll.vertical ? 1 : 0; } }

	public int InverseAxis { get { return scroll.vertical ? 0 : 1; } }

	private void Awake()
	{
		scroll = GetComponent<ScrollRect>();

		// A preset in this object's scene is moved under this object, hidden and laid out as row
		// 0. A preset outside this scene is left untouched.
		if (viewPreset.gameObject.scene.path == gameObject.scene.path)
		{
			viewPreset.transform.SetParent(transform, false);
			viewPreset.gameObject.SetActive(false);

			SetupTransform(viewPreset, null);
		}
	}

	private void OnEnable()
	{
		scroll.onValueChanged.AddListener(OnValueChanged);
	}

	private void OnDisable()
	{
		scroll.onValueChanged.RemoveListener(OnValueChanged);
	}

	private void LateUpdate()
	{
		if (provider != null)
		{
			var oldState = provider.IsInit;
			provider.OnDataUpdate();

			// && binds tighter than ||, so this reads as "just became initialized" or "dirty".
			if (!oldState && provider.IsInit || provider.IsDataDirty)
			{
				RefreshList(true);
				provider.IsDataDirty = false;
			}
		}
	}

	private void OnValueChanged(Vector2 pos)
	{
		RefreshList(false);
	}

	private void RefreshList(bool isDataDirty)
	{
		// Deactive all items
		if (provider == null || provider.IsInit == false)
		{
			// With no data, all views go back to the pool and the content shrinks to just the
			// padding.
			DeactiveUnuseItems(0, 0);
			SetupContentSize();
			return;
		}

		if (forceAll)
		{
			// already done
			if (viewList.Count != 0 && !isDataDirty)
			{
				return;
			}
		}

		// Calculate Range

		var pos = scroll.content.anchoredPosition;
		var rect = scroll.viewport.rect.size;

		if (isDataDirty)
			SetupContentSize();

		// Example with itemSize 100, spacing 10, padding.top 20, content y 250 and viewport height
		// 300: start = floor(230/110) = 2 and end = ceil(550/110) = 5, then clamped to Count, so
		// rows 2 to 4 are shown.
		var _start = Mathf.Max(0, Mathf.FloorToInt((GetPosition(pos) - GetPaddingStart()) / (itemSize + spacing)));
		var _end = Mathf.Min(provider.Count, Mathf.CeilToInt((GetPosition(pos) + rect[Axis]) / (itemSize + spacing)));

		if (forceAll)
		{
			_start = 0;
			_end = provider.Count;
		}

		// Freeing views first puts them in the pool so the setup loop can reuse them.
		DeactiveUnuseItems(_start, _end);

		for (int i = _start; i < _end; i++)
		{
			var data = provider[i];
			if (data == null)
			{
				continue;
			}
			SetupItem(data, isDataDirty);
		}
	}

	private void SetupContentSize()
	{
		var count = 0;
		if (provider != null && provider.IsInit)
		{
			count = provider.Count;
		}

		// For example, 1000 rows with itemSize 100, spacing 10 and padding 20 at each end give
		// 110040.
		var length = count * (itemSize + spacing) + GetPaddingStart() + GetPaddingEnd();

		var size = scroll.content.sizeDelta;
		if (size[Axis] != length)
		{
			size[Axis] = length;
			scroll.content.sizeDelta = size;
		}
	}

	private void DeactiveUnuseItems(int start, int end)
	{
		// Every active view is first treated as unused, and views bound to rows in [start, end)
		// are then taken off the list.
		tempDeactiveViewList.AddRange(viewList);
		for (int i = start; i < end; i++)
		{
			var data = provider[i];
			if (data == null)
			{
				continue;
			}
			var handler = FindView(data);
			if (handler != null)
			{
				tempDeactiveViewList.Remove(handler);
			}
		}

		for (int i = 0; i < tempDeactiveViewList.Count; i++)
		{
			var view = tempDeactiveViewList[i];
			viewList.Remove(view);
			viewListPool.Push(view);
			view.gameObject.SetActive(false);
		}
		tempDeactiveViewList.Clear();
	}

	private void SetupItem(IAdaptiveData data, bool isDataDirty)
	{
		var _isDataDirty = isDataDirty;
		var view = FindView(data);

		// Create if not exist
		if (view == null)
		{
			if (viewListPool.Count == 0)
			{
				var go = Instantiate(viewPreset.gameObject, scroll.content);
				view = go.GetComponent<AdaptiveScrollView>();
			}
			else
			{
				view = viewListPool.Pop();
			}

			viewList.Add(view);
			// A newly obtained view is always bound, even on a scroll refresh, while an existing
			// view is rebound only on a dirty refresh.
			_isDataDirty = true;
		}

		if (_isDataDirty)
		{
			SetupTransform(view, data);
			view.gameObject.SetActive(true);
		}
		if (_isDataDirty)
		{
			view.OnSetup(Provider, data);
		}
	}

	public void SetupTransform(AdaptiveScrollView view, IAdaptiveData data)
	{
		var tran = view.transform as RectTransform;
		// The top-left pivot makes the offsets below measure from the row's top-left corner.
		tran.pivot = new Vector2(0f, 1f);

		int dataIndex = (data != null ? data.Index : 0);

		if (Axis == 0)
		{
			tran.anchorMin = new Vector2(0f, 0f);
			tran.anchorMax = new Vector2(0f, 1f);

			// Horizontal rows fill the height between the top and bottom padding. Row 3 with
			// padding.left 10 spans x 340 to 440 with itemSize 100 and spacing 10.
			float x = padding.left + dataIndex * (itemSize + spacing);
			tran.offsetMax = new Vector2(x + itemSize, -padding.top);
			tran.offsetMin = new Vector2(x, padding.bottom);
		}
		else
		{
			tran.anchorMin = new Vector2(0f, 1f);
			tran.anchorMax = new Vector2(1f, 1f);
			// Vertical rows stretch across the width. anchoredPosition places the top edge, then
			// offsetMax sets the right inset and puts the top itemSize above the bottom.
			tran.anchoredPosition = new Vector2(padding.left, -padding.top - dataIndex * (itemSize + spacing));
			tran.offsetMax = new Vector2(-padding.right, itemSize + tran.offsetMin.y);
		}
	}

	private float GetPosition(Vector2 v)
	{
		// Horizontal scrolling moves the content toward negative x, so x is negated to get a
		// positive scroll distance.
		if (Axis == 0)
			return -v[0];
		else
			return v[1];
	}

	private float GetPaddingStart()
	{
		if (Axis == 0)
			return padding.left;
		else
			return padding.top;
	}

	private float GetPaddingEnd()
	{
		if (Axis == 0)
			return padding.right;
		else
			return padding.bottom;
	}

	private AdaptiveScrollView FindView(IAdaptiveData data)
	{
		for (int i = 0; i < viewList.Count; i++)
		{
			if (viewList[i].IsMatch(data))
			{
				return viewList[i];
			}
		}
		return null;
	}

	private bool ValidIndex(int index)
	{
		return 0 <= index && index < provider.Count;
	}
}
