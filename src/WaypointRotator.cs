/*
 * Orients a waypoint's rotating transform when configured. When the point has a nonzero
 * RotationSpeed, it also spins that transform each frame around Z. Fixed points face one of eight
 * 45-degree steps, chosen at random when Direction is negative. GetDirection returns the cached
 * facing for fixed points and the live up vector while spinning.
 */
using System;
using UnityEngine;

public class WaypointRotator : CachedBehaviour
{
    public const int DirectionAngleDelta = 45;

    public Waypoint Point;
    public Transform RotatingObject;
    [NonSerialized]
    int _rotationSpeed;
    [NonSerialized]
    Vector3 _rotationVector = Vector3.zero;
    [NonSerialized]
    Vector3 _direction = Vector3.zero;

    public bool RandomRotationDirection { get; set; }

    public Vector3 GetDirection()
    {
        if (Point.RotationSpeed == 0)
        {
            return _direction;
        }
        return RotatingObject.up;
    }

    public void Configure()
    {
        if (Point.Type == null)
        {
            return;
        }
        if (Point.RotationSpeed == 0)
        {
            Disable();
            int direction = Point.Direction;
            if (direction < 0)
            {
                // The integer range excludes 8, giving 0 to 7; a roll of 3 faces 135 degrees.
                direction = UnityEngine.Random.Range(0, 8);
            }
            Vector3 angles = new Vector3(0, 0, direction * DirectionAngleDelta);
            RotatingObject.localEulerAngles = angles;
            _direction = RotatingObject.up;
        }
        else
        {
            RotatingObject.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(0, 360));
            if (RandomRotationDirection)
            {
                // When randomized, each sign has an equal chance, so a speed of 90 becomes either
                // -90 or 90.
                _rotationSpeed = (UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1) * Point.RotationSpeed;
            }
            else
            {
                _rotationSpeed = Point.RotationSpeed;
            }
        }
        // Enable turns Update on only for spinning points; fixed points stay disabled from the
        // call above.
        Enable();
    }

    public void Enable()
    {
        if (Point.Type != null && Point.RotationSpeed != 0)
        {
            enabled = true;
        }
    }

    public void Disable()
    {
        enabled = false;
    }

    void Update()
    {
        // Rotate takes degrees, so the speed is in degrees per second.
        _rotationVector.z = Time.deltaTime * _rotationSpeed;
        RotatingObject.Rotate(_rotationVector);
    }
}
