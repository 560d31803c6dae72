using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// Class for a Scroll Box UI component.
/// </summary>
public class ScrollBox : MonoBehaviour {
	[SerializeField] private Vector2 padding = new Vector2(0, 0);
	[SerializeField] private RectOffset contentInsets;
	[SerializeField] private bool animated_add;
	[SerializeField] private bool animated_remove;

	/// <summary>
	/// List of the content items in this scroll box.
	/// </summary>
	[SerializeField] List<RectTransform> contentList = new List<RectTransform>();

	/// <summary>
	/// Whether or not to use a mask. You will need to set the dimensions of the
	/// image component if you do not use the mask.
	/// </summary>
	[SerializeField] private bool m_UseMask = true;

	[SerializeField] ScrollDirection m_ScrollDirection = ScrollDirection.horizontal;

	/// <summary>
	/// How to fill objects when they're autofilling.
	/// </summary>
	[SerializeField] FillType m_FillType;

	/// <summary>
	/// The maximum number of items to fit on a single row or column (depending
	/// on the fill direction). Set to 0 to allow an unlimited number of items
	/// to fit on a line.
	/// </summary>
	[SerializeField] int m_LineClamp;

	/// <summary>
	/// When true and the fill direction is left to right (actual left to right,
	/// not from the aspect of the scroll box) this mode will clamp the line
	/// clamp to the size of the parent rect.
	/// </summary>
	[SerializeField] bool m_ParentRectLineClamp;

	public enum ScrollDirection {
		locked,
		horizontal,
		vertical
	}

	public enum FillType {
		LtoR_TtoB,
		TtoB_LtoR
	}

	Mask m_Mask;
	ScrollRect m_ScrollRect;
	RectTransform m_ContentBox;
	RectTransform m_RectTransform;
	bool m_Initialized = false;

	public void AddItem(RectTransform rt) {
		Initialize();
		//add to the list of objects
		//adjust the size of contentbox and update contents
		rt.SetParent(m_ContentBox, false);
		// Anchors and pivot go to the top left before layout, because Sort positions items from
		// that corner.
		SyncAnchorPoints(rt);
		contentList.Add(rt);
		Sort(animated_add);
	}

	/// <summary>
	/// Remove the item with the specified RectTransform.
	/// </summary>
	public void RemoveItem(RectTransform rt) {
		Initialize();
		for(int i = 0; i < contentList.Count; i++) {
			if(contentList[i] == rt) {
				contentList.RemoveAt(i);
				break;
			}
		}
		// If rt was not in the list it is still destroyed.
		UnityEngine.Object.Destroy(rt.gameObject);
		Sort(animated_remove);
	}

	public void RemoveItem(int index) {
		Initialize();
		UnityEngine.Object.Destroy(contentList[index].gameObject);
		contentList.RemoveAt(index);
		Sort(animated_remove);
	}

	/// <summary>
	/// Remove all content in me.
	/// </summary>
	public void Clear() {
		Initialize();
		for(int i = 0; i < contentList.Count; i++) {
			UnityEngine.Object.Destroy(contentList[i].gameObject);
		}
		contentList.Clear();
	}

	public RectTransform GetItem(int i) {
		Initialize();
		// A negative i passes this check and throws.
		if (contentList != null && contentList.Count > 0 && contentList.Count > i)
			return contentList[i];
        return null;
	}

	public int GetCount() {
		if (contentList != null)
			return contentList.Count;
		return 0;
	}

	/// <summary>
	/// Callback for when the scroll view value has changed
	/// </summary>
	public void AddValueChangedListener(Action<Vector2> listener) {
		Initialize();
		m_ScrollRect.onValueChanged.AddListener(delegate(Vector2 vec) {
			listener(vec);
		});
	}

	public Vector2 GetPadding() {
		return padding;
	}

	public void ScrollToNormalized(Vector2 pos) {
		m_ScrollRect.horizontalNormalizedPosition = pos.x;
		m_ScrollRect.verticalNormalizedPosition = pos.y;
	}

	public void ScrollToIndex(int i) {
		if(i < 0 || i >= GetCount()) {
			return;
		}

		// Index 0 maps to 0 and higher indexes approach 1; for example index 2 of 8 gives 0.25
		// before the offset.
		var pos = Mathf.Clamp((float)i / GetCount(), 0.0f, 1.0f);
		if(m_ScrollDirection == ScrollDirection.horizontal) {
			// Apply offset for the scrollbox size.
			pos -= GetComponent<RectTransform>().sizeDelta.x / m_ContentBox.sizeDelta.x * 0.5f;
			m_ScrollRect.horizontalNormalizedPosition = Mathf.Clamp(pos, 0.0f, 1.0f);
		} else if(m_ScrollDirection == ScrollDirection.vertical) {
			float contentHeight = m_ContentBox.sizeDelta.y;
			RectTransform target = contentList[i];
			var targetHeight = target.rect.size.y;

			// Find full distance of target item from the top of my scroll
			// position.
			pos = contentHeight - -target.localPosition.y;

			// Subtract off the border offset
			pos -= targetHeight * 1.5f;

			// Then subtract off the size of the scroll view.
			var scrollSize = GetComponent<RectTransform>().rect.size.y;
			pos -= scrollSize * 0.5f;

			// Then normalize
			var maxY = contentHeight - scrollSize;
			// If the content is no taller than the view, maxY is zero or negative and the result
			// is not a valid position.
			pos /= maxY;

			m_ScrollRect.verticalNormalizedPosition = pos;
		}
	}

	/// <summary>
	/// Gets the content box - The actual scroll area where you
	/// should be putting objects that you want to appear in the
	/// scrollview
	/// </summary>
	public RectTransform GetContentBox() {
		return m_ContentBox;
	}

	public void SetContentBoxScale(Vector3 aScale) {
		if(m_ContentBox != null) {
			m_ContentBox.localScale = aScale;
		}
	}

	/// <summary>
	/// Unity hook to initialize after the component is brought to life but
	/// before the startup method of components run.
	/// </summary>
	void Awake() {
		Initialize();
	}

	/// <summary>
	/// Safe to call many times: public methods call it, so the content box is built before Awake if
	/// needed.
	/// </summary>
	private void Initialize() {
		if(m_Initialized) {
			return;
		}

		m_RectTransform = GetComponent<RectTransform>();

		// Add the content box
		var contentObj = new GameObject("contentBox");
		m_ContentBox = contentObj.AddComponent<RectTransform>();
		// The content box anchors to the top left like the items, so content grows right and down.
		m_ContentBox.SetParent(m_RectTransform);
		SyncAnchorPoints(m_ContentBox);
        m_ContentBox.localPosition = Vector3.zero;
        m_ContentBox.anchoredPosition = Vector2.zero;
		m_ContentBox.localScale = new Vector3(1, 1, 1);
		m_ContentBox.localEulerAngles = Vector3.zero;

		// Make sure we have an image for the mask
		if(m_RectTransform.gameObject.GetComponent<Image>() == null)
			m_RectTransform.gameObject.AddComponent<Image>();

		// Mask to our aspect
		if(m_UseMask) {
			// Get rid of any previous mask
			m_Mask = m_RectTransform.gameObject.GetComponent<Mask>();

			// Replace that mask
			if(m_Mask == null)
				m_Mask = m_RectTransform.gameObject.AddComponent<Mask>();

			// Do not render any images for the mask.
			m_Mask.showMaskGraphic = false;
		} else {
			// Set the image to be invisible
			Image image = GetComponent<Image>();
			// Without a mask the image stays for raycasts but is fully transparent.
			image.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		}

		//Add scroll rect
		m_ScrollRect = m_RectTransform.gameObject.GetComponent<ScrollRect>();
		if(m_ScrollRect == null) {
			m_ScrollRect = m_RectTransform.gameObject.AddComponent<ScrollRect>();
		}

		m_ScrollRect.content = m_ContentBox;
		// Locked enables neither axis, so the view does not scroll.
		m_ScrollRect.horizontal = m_ScrollDirection == ScrollDirection.horizontal;
		m_ScrollRect.vertical = m_ScrollDirection == ScrollDirection.vertical;

		m_Initialized = true;

		if(contentInsets == null) {
			contentInsets = new RectOffset(0, 0, 0, 0);
		}
	}

	//rearranges the objects to show correctly
	//will need to get called if the user changes the size of the listed objects
	public void Sort(bool animated){
		// An empty list returns early without resizing the content box, so it keeps its last size.
		if (contentList == null || contentList.Count <= 0) {
			return;
		}

		RectTransform rt = null;
		if (GetComponent<RectTransform>() != null) 
			rt = GetComponent<RectTransform>();
		if (rt == null) {
			return;
		}

		//place objects in the content window
		Vector2 cboxSize = Vector2.zero;
		Vector2 nextPosition = new Vector2(contentInsets.left, -contentInsets.top);
		int itemsPerLine = 0;

		// To support items moving to new lines in the other fill direction,
		// I need to search through all of my content to find the largest height
		// and width of items in each row. By the end all row sizes will be set.
		var rowSize = 0.0f;

		for(int i = 0; i < contentList.Count; i++) {
			Vector2 size = contentList[i].sizeDelta;

			if(m_FillType == FillType.TtoB_LtoR) {
				// Advance vertically down a line and to the right a line if
				// needed.
				if((m_LineClamp > 0 && m_LineClamp <= itemsPerLine)) {
					// The column advances by the current item's width, not the widest item in the
					// previous column.
					nextPosition.x += (size.x * contentList[i].localScale.x + padding.x);
					// Resets to 0 rather than the top inset, so later columns ignore
					// contentInsets.top.
					nextPosition.y = 0;
					itemsPerLine = 0;
				}

				// Place the current object
				if(!animated) {
					contentList[i].anchoredPosition = nextPosition;
				} else {
					contentList[i].DOAnchorPos(nextPosition, 0.35f);
				}

				// Vertical steps ignore localScale, unlike the horizontal fill.
				nextPosition.y -= contentList[i].sizeDelta.y + padding.y;
			} else if(m_FillType == FillType.LtoR_TtoB) {
				var itemWidth = contentList[i].sizeDelta.x
							* contentList[i].localScale.x + padding.x;

				// Advance to next row down if we've hit a per-line clamp or if
				// we've gone to the end of a line
				if(m_LineClamp > 0 && m_LineClamp <= itemsPerLine
						|| m_ParentRectLineClamp && nextPosition.x + itemWidth >= rt.rect.width) {
					nextPosition.x = contentInsets.left;
					nextPosition.y -= rowSize + padding.y;
					rowSize = 0;
					itemsPerLine = 0;
				}

				// Update the size of the row
				rowSize = Mathf.Max(rowSize, size.y * contentList[i].localScale.y);

				// Set position of the item.
				if(!animated) {
					contentList[i].anchoredPosition = nextPosition;
				} else {
					contentList[i].DOAnchorPos(nextPosition, 0.35f);
				}

				// Setup for the next item
				nextPosition.x += itemWidth;
			}

			//if there is a negative content inset the nextPosition will be negative
			if((nextPosition.x > 0 && nextPosition.x > cboxSize.x) 
				|| (nextPosition.x < 0 && nextPosition.x < cboxSize.x)) {
				cboxSize.x = nextPosition.x;
			}
			if(Mathf.Abs(nextPosition.y) > cboxSize.y) {
				// Height is the current offset plus the item height, because nextPosition.y
				// already points past the item.
				cboxSize.y = Mathf.Abs(nextPosition.y) + Mathf.Abs(size.y);
			}
			itemsPerLine++;
		}
		cboxSize.x += contentInsets.right;
		cboxSize.y += contentInsets.bottom;
		
		// Sizing uses the current anchors, so the top-left anchored box grows right and down.
		m_ContentBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, cboxSize.x);
		m_ContentBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, cboxSize.y);
	}

    private void SyncAnchorPoints(RectTransform rt) {
		// Rotation is reset along with position so Sort's positions match what is on screen.
		rt.localPosition = Vector3.zero;
        rt.localRotation = Quaternion.identity;
		rt.anchorMax = new Vector2(0, 1);
		rt.anchorMin = new Vector2(0, 1);
		rt.pivot = new Vector2(0, 1);
	}
}
