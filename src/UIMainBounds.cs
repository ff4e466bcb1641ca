using UnityEngine;


/// <summary>
/// A component that holds a reference to a main bounds sprite.
/// </summary>
public class UIMainBounds : CachedBehaviour 
{
	public tk2dBaseSprite MainBounds;
}
