using UnityEngine;

/// <summary>
/// Internal class to be used to retain list item information when it is being
/// positioned within the scroll box.
/// </summary>
class DataSourceInternal {
	public ScrollBox2DataSource externalData;
	/// <summary>
	/// Nullable so a not-yet-placed item is told apart from one placed at the origin.
	/// </summary>
	public Vector2? position;
	public ListItemInternal listItem;
	/// <summary>
	/// The frame time this list item was first created. This may be used to avoid
	/// animating list objects after they've already been initialized.
	/// </summary>
	public float timeAdded;
	/// <summary>
	/// If the list item is animated it will be animated this round.
	/// </summary>
	public bool animated;

	public void CleanUp() {
		if(listItem != null) {
			listItem.CleanUp();
		}
		// The list item is dropped after cleanup, so the data entry no longer points at a reused
		// view.
		listItem = null;
	}
}

/// <summary>
/// Internal class used to keep track of internally created list items and
/// a reference back to their data source container. This may be the
/// external implementation, or a PoolListDataSource.
/// </summary>
class ListItemInternal {
	public object externalListItem;
	public RectTransform rectTransform;
	public DataSourceInternal dataSource;

	public void CleanUp() {
		if(rectTransform != null) {
			// The object is only deactivated, not destroyed, so it can be reused.
			rectTransform.gameObject.SetActive(false);
		}
		dataSource = null;
	}
}
