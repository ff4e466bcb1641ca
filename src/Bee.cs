/*
 * Defines a negative object that takes 60 health and pushes the player back without scoring, stays
 * active for 12 seconds, and shrinks its sphere collider while moving its center toward the
 * player's depth.
 */
using UnityEngine;

public class Bee : NegativeObject
{
	public override ObjectType Type
	{
		get { return ObjectType.Bee; }
	}

	public override int HealthDelta
	{
		get { return -60; }
	}

	public override float PlayerCollisionForceNonScaled
	{
		get { return -9000f; }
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
			SphereCollider collider = (SphereCollider)_boundsCollider;
			collider.radius *= 0.75f;
			// The z term is the depth gap to the player, so the local center is pushed to the
			// player's z; the y drop is truncated to whole units.
			collider.center = new Vector3(0f, (int)(-14 * Consts.World.Scale * Settings.Scale), Game.Player.transform.position.z - transform.position.z);
		}
	}

	private static PlayerSpeedSettings _speedSettings;
	public override PlayerSpeedSettings SpeedSettings
	{
		get { return _speedSettings; }
	}

	public override float ActiveTime
	{
		get
		{
			return 12f;
		}
	}

	protected override void Start()
	{
		base.Start();
		// Built by the first Bee to start and shared by all of them through the static field, so
		// SpeedSettings is null until then.
		if (_speedSettings == null)
			_speedSettings = new PlayerSpeedSettings(true, 0.8f, 0.4f, 0.4f, 0.6f);
	}
}
