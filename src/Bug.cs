/*
 * Defines a wind-blowing object that takes 50 health without scoring; its wind blows straight down
 * with a force range scaled by world scale, and each collider update shrinks the bounds sphere and
 * places the wind and blow effect below the sprite.
 */
using UnityEngine;

public class Bug : WindObject
{
	public override ObjectType Type
	{
		get { return ObjectType.Bug; }
	}

	public override int HealthDelta
	{
		get { return -50; }
	}

	public override float PlayerCollisionForceNonScaled
	{
		get { return -5000f; }
	}

	public override int Score
	{
		get { return 0; }
	}

	protected override void UpdateCollider(bool createOnly)
	{
		base.UpdateCollider(createOnly);
		if (!createOnly)
		{
			UpdateInitialSize();
			((SphereCollider)_boundsCollider).radius *= 0.85f; //to compensate Consts.Object.ObjectMagnetOffset
			// The wind sits 35% of the initial half height below center, using the size just
			// refreshed by the call above.
			Wind.transform.ReplaceXYLocal(0, (int)(-_initialHalfHeight * Settings.Scale * 0.35f));
			Wind.BlowEffect.transform.ReplaceXYLocal(0f, (int)(-30 * Consts.World.Scale * Settings.Scale));
			Wind.Scale = Settings.Scale;
		}
	}

	protected override void Start()
	{
		base.Start();
		Wind.Direction = -Vector2.up;
		// Shifts the wind collider down by the sprite's unscaled half height, so it starts at the
		// sprite's lower edge.
		Wind.ColliderOffset = new Vector2(0, -Wind.Animator.Sprite.GetBoundsNotScaled().extents.y);
		Wind.ColliderScale = new Vector2(0.7f, 0.9f);
		Wind.Force = new Range<int>((int)(1000f * Consts.World.Scale), (int)(3500f * Consts.World.Scale));
	}
}
