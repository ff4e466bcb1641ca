/*
 * Shows the label only if a store sale is active when it starts.
 */
using UnityEngine;

public class SaleLabel : CachedBehaviour
{
	private void Start()
	{
		gameObject.SetActive(StoreWindow.IsSaleActive);
	}
}
