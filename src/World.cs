/*
 * Builds the scrolling level as it goes: waypoints on five parallel lines, the cords that join
 * them, world objects placed between neighbouring points, and a plateau with a portal after each
 * level's last stage. Restart clears everything and runs the generation enumerators to completion
 * in one go. After that, GeneratorCoroutine runs the same enumerators frame by frame whenever
 * MoveForward reports that the camera's right edge has advanced. Each main-line point raises
 * _mainLineStep, and that counter drives line style changes, object placement, stage and level
 * changes, and the plateau. Points, cords and objects all come from one pool, are tracked in lists
 * sorted by x, and are returned to the pool by the cleanup pass once they fall far enough behind
 * the camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class World : SingletonBehaviour<World>
{
    /// <summary>
    /// Parents for pooled world objects. CreateObject and Init pick between them with the prefab's
    /// IsNegative flag.
    /// </summary>
    public Transform NegativeObjectContainer, PositiveObjectContainer;
    public Transform WaypointContainer;
    public Transform CordContainer;
    /// <summary>
    /// Indexed by (int)WaypointStyle in CreatePoint and CreateCord, so the array order must match
    /// the enum.
    /// </summary>
    public Waypoint[] WaypointPrefabs;
    /// <summary>
    /// Each cord is a pooled copy of this sprite. Init looks up its variant sprite ids by name.
    /// </summary>
    public tk2dSprite CordPrefab;
    /// <summary>
    /// Its local x is the left edge of the visible span. The right edge is that x plus
    /// WorldCamera.Width.
    /// </summary>
    public Transform Camera;
    /// <summary>
    /// Indexed by (int)ObjectType in GenerateObject and in plateau puzzle creation, so the array
    /// order must match the enum.
    /// </summary>
    public WorldObject[] ObjectPrefabs;
    public tk2dSpriteAnimation RandomBonusAnimation;

    /// <summary>
    /// Lines on each side of the main line: five lines in all, with the main line at index 2 once
    /// Restart has run.
    /// </summary>
    private const int SideLineCount = 2;

    /// <summary>
    /// Capacity hint for the point and plateau lists, and the pool size for connector points.
    /// </summary>
    private const int MaxExpectedPoints = 30;
    /// <summary>
    /// Frame time in seconds at or above which GeneratorCoroutine stops yielding between generation
    /// pieces.
    /// </summary>
    private const float LagDeltaTime = 0.1f;

    [NonSerialized]
    private int _externalCordLength;

    [NonSerialized]
    private int[] _mainCordSpriteIds, _auxiliaryCordSpriteIds, _secureCordSpriteIds;
    [NonSerialized]
    private UniqueRandom[] _lineCordRand;

    [NonSerialized]
    private List<Waypoint> _pointsWithoutInput = new List<Waypoint>(), _pointsWithoutOutput = new List<Waypoint>();

    /// <summary>
    /// The ObjectPrefabs with CanRandom set. A RandomBonus request picks one of them uniformly.
    /// </summary>
    private WorldObject[] _randomObjectPrefabs;

    /// <summary>
    /// Smallest Frequency among the stage's ObjectFrequencies, used as a gate on main-line steps.
    /// It is int.MaxValue before any stage loads and -1 when the stage lists no frequencies.
    /// </summary>
    private int _nextObjectGenerationStep = int.MaxValue;

    /// <summary>
    /// Per object type: requests that found no free slot, and slots rejected because of overlap.
    /// They are retried on every main-line step.
    /// </summary>
    private Dictionary<ObjectType, PendingObjectDetail> _pendingObjects = new Dictionary<ObjectType, PendingObjectDetail>(10);

    /// <summary>
    /// Placed world objects kept in SortPosition order, so range scans can start at GetStartIndex
    /// and stop once past the wanted x.
    /// </summary>
    private SortedUniqueList<WorldObject> _worldObjects = new SortedUniqueList<WorldObject>(100);
    /// <summary>
    /// Scratch vectors reused so object placement does not build new values on each try.
    /// </summary>
    private Vector2 _objectPosTmp = Vector2.zero;
    private Vector2 _objMinIntersectPosTmp = Vector2.zero, _objMaxIntersectPosTmp = Vector2.zero;

    /// <summary>
    /// Every waypoint of every line in one sorted list. It is static so other classes can read it
    /// through Points.
    /// </summary>
    private static WaypointList _points = new WaypointList(MaxExpectedPoints);

    /// <summary>
    /// Furthest visible right edge reached since Restart. MoveForward only raises it, in jumps
    /// larger than MinUpdateStepPixels.
    /// </summary>
    private float _maxVisibleX;

    private Line[] _lines;
    /// <summary>
    /// _mainLineIndex stays -1 until Restart sets it to SideLineCount. _mainLineStep counts the
    /// main-line points generated in the current stage.
    /// </summary>
    private int _mainLineIndex = -1, _mainLineStep;

    /// <summary>
    /// Value of _maxVisibleX at the last finished cleanup. The next cleanup waits until the camera
    /// has moved MinCamMovementPoolCleanup beyond it.
    /// </summary>
    private float _lastInvisibleCleanupX;

    /// <summary>
    /// Plateau generation sets this to false, and only Restart sets it back to true. While it is
    /// false no regular point is generated.
    /// </summary>
    private bool _canGenerate = true;

    /// <summary>
    /// Plateau extents in x: the right portal's left edge, the x from which new level points may
    /// start, and the first plateau point's left edge. Restart sets them to int.MinValue,
    /// int.MinValue and int.MaxValue, meaning no plateau.
    /// </summary>
    private int _lastPlateauRight, _lastPlateauRightForNewPoints, _lastPlateauLeft;

    /// <summary>
    /// When false, each newly generated point is disabled at once. Plateau generation clears it and
    /// EnableLevelPointsCoroutine sets it.
    /// </summary>
    private bool _canEnableLevelPoints;

    /// <summary>
    /// Number of Enable/DisableLevelPoints coroutines still running. Cleanup is skipped while it is
    /// above zero.
    /// </summary>
    private int _levelPointsCoroutineCount;

    /// <summary>
    /// World objects are never placed left of this x. GenerateNextPointEnumerator sets it from the
    /// main line.
    /// </summary>
    private int _minObjectX;

    /// <summary>
    /// Each new coroutine and each StopGenerator call increments these. A running coroutine whose
    /// captured index no longer matches exits at its next check.
    /// </summary>
    private int _disablePointsCoroutineIndex = -1;
    private int _enablePointsCoroutineIndex = -1;

    /// <summary>
    /// The level-complete marker currently in use. The star count and task completion handlers
    /// refresh it.
    /// </summary>
    private WaypointLevelCompleteState _levelCompleteStateActualPoint;

    private Vector2 _genPlateauPosTmp = Vector2.zero;
    /// <summary>
    /// Plateau pieces kept hidden until the level task is completed, and the locked portal pieces
    /// shown in their place meanwhile.
    /// </summary>
    private List<GameObject> _plateauUnlockedContent = new List<GameObject>(MaxExpectedPoints);
    private List<GameObject> _plateauLockedContent = new List<GameObject>(10);
    /// <summary>
    /// Marker built with the unlocked plateau content. Player_TaskCompleted makes it the actual
    /// marker.
    /// </summary>
    private WaypointLevelCompleteState _levelCompleteStatePlateauPoint;

    /// <summary>
    /// Origin of the latest plateau layout. Plateau point and object positions are offsets from it.
    /// MaxValue means no plateau has been placed yet.
    /// </summary>
    public static Vector2 PlateauAnchor = new Vector2(float.MaxValue, float.MaxValue);
    public static int PlateauAnchorRadius { get; private set; }

    /// <summary>
    /// One pool for waypoints, cords and world objects. Init pre-warms it with a count per prefab.
    /// </summary>
    private Pool<CachedSortedBehaviour> _pool = new Pool<CachedSortedBehaviour>(200);
    /// <summary>
    /// Connector points and cords, which belong to no other list. Cleanup frees them by
    /// SortPosition.
    /// </summary>
    private SortedUniqueList<CachedSortedBehaviour> _otherPooledObjects = new SortedUniqueList<CachedSortedBehaviour>();

    /// <summary>
    /// Raised once per Restart, as soon as a start point exists.
    /// </summary>
    public event EventHandler InitializedStartPoint;

    private int ExternalCordLength
    {
        get
        {
            // Computed on first use and cached. Zero means not yet computed, so a product that
            // truncates to zero would be recomputed on every read.
            if (_externalCordLength == 0)
                _externalCordLength = (int)(Consts.Waypoint.CordLength * Consts.World.ExternalCordLengthMultiplier);

            return _externalCordLength;
        }
    }

    /// <summary>
    /// Lays cords in two passes and yields once per cord piece, so callers can spread the work over
    /// frames. The first pass feeds points that lack an input, from the same line first and then
    /// from the nearest line that has a source to the left. The second pass gives a lone output
    /// point a target to its right on another line. closestConnectorPos is shared by both passes
    /// and is only read right after a match sets it.
    /// </summary>
    private IEnumerable<int> ConnectRegularPointsEnumerator()
    {
        var closestConnectorPos = Vector2.zero;

        // Iterates backward so that removing the current entry does not shift the entries still to
        // be visited.
        for (var i = _pointsWithoutInput.Count - 1; i >= 0; i--)
        {
            var destPoint = _pointsWithoutInput[i];
            var destConnectorPos = destPoint.GetConnectorPosition();

            // Only the nearest earlier point on the same line that can output is tried. The break
            // ends the search after that point, whether or not it was in range.
            for (var j = destPoint.Line.Points.IndexOf(destPoint) - 1; j >= 0; j--)
            {
                var srcPoint = destPoint.Line.Points[j];
                if (!srcPoint.CanOutputCord)
                    continue;

                var srcConnectorPos = srcPoint.GetConnectorPosition();
                var distance = Vector2.Distance(srcConnectorPos, destConnectorPos);
                if (distance <= Consts.Waypoint.MaxRegularCordConnectionRadius)
                {
                    srcPoint.HasOutputCord[0] = true;
                    destPoint.HasInputCord = true;
                    destPoint.HasElectricity = true;

                    foreach (var part in CreateCord(srcPoint, destPoint, srcConnectorPos, destConnectorPos, distance))
                        yield return 1;
                }

                break;
            }

            // Fed by the same-line cord, so the cross-line search below is skipped.
            if (destPoint.HasElectricity)
            {
                _pointsWithoutInput.Remove(destPoint);
                continue;
            }

            var lineIndex = Array.IndexOf(_lines, destPoint.Line);

            var closestDistance = float.MaxValue;
            Waypoint closestPoint = null;

            // Searches outward in rings from this point's line; with five lines, lineDelta runs
            // from 1 to 3. At each ring both mirrored lines are checked and the closer in-range
            // source wins. The first ring that finds a source ends the search.
            for (var lineDelta = 1; lineDelta < _lines.Length - 1; lineDelta++)
            {
                var nextLineIndex = lineIndex + lineDelta;
                var prevLineIndex = lineIndex - lineDelta;

                if (nextLineIndex < _lines.Length)
                {
                    // Walks left from the start index for the destination x to the first point
                    // that can output and lies at or left of the destination. Only that point is
                    // measured, in range or not, because both branches break.
                    var srcPointIndex = _lines[nextLineIndex].Points.GetStartIndex(destConnectorPos.x);
                    if (srcPointIndex < _lines[nextLineIndex].Points.Count)
                    {
                        for (var j = srcPointIndex; j >= 0; j--)
                        {
                            var srcPoint = _lines[nextLineIndex].Points[j];
                            if (!srcPoint.CanOutputCord)
                                continue;

                            var srcConnectorPos = srcPoint.GetConnectorPosition();
                            if (srcConnectorPos.x > destConnectorPos.x)
                                continue;

                            var distance = Vector2.Distance(srcConnectorPos, destConnectorPos);
                            if (distance <= Consts.Waypoint.MaxRegularCordConnectionRadius && distance < closestDistance)
                            {
                                closestPoint = srcPoint;
                                closestDistance = distance;
                                closestConnectorPos = srcConnectorPos;
                                break;
                            }
                            break;
                        }
                    }
                }

                // Same test on the mirrored line. It replaces the match found above only when it
                // is strictly closer.
                if (prevLineIndex >= 0)
                {
                    var srcPointIndex = _lines[prevLineIndex].Points.GetStartIndex(destConnectorPos.x);
                    if (srcPointIndex < _lines[prevLineIndex].Points.Count)
                    {
                        for (var j = srcPointIndex; j >= 0; j--)
                        {
                            var srcPoint = _lines[prevLineIndex].Points[j];
                            if (!srcPoint.CanOutputCord)
                                continue;

                            var srcConnectorPos = srcPoint.GetConnectorPosition();
                            if (srcConnectorPos.x > destConnectorPos.x)
                                continue;

                            var distance = Vector2.Distance(srcConnectorPos, destConnectorPos);
                            if (distance <= Consts.Waypoint.MaxRegularCordConnectionRadius && distance < closestDistance)
                            {
                                closestPoint = srcPoint;
                                closestDistance = distance;
                                closestConnectorPos = srcConnectorPos;
                                break;
                            }
                            break;
                        }
                    }
                }

                if (closestPoint != null)
                {
                    closestPoint.HasOutputCord[0] = true;
                    destPoint.HasInputCord = true;
                    destPoint.HasElectricity = true;

                    // Removed before the cord pieces are yielded, so the list no longer holds this
                    // point when the caller resumes.
                    _pointsWithoutInput.Remove(destPoint);

                    foreach (var part in CreateCord(closestPoint, destPoint, closestConnectorPos, destConnectorPos, closestDistance))
                        yield return 1;

                    break;
                }
            }
        }

        // Second pass: points that can output but never got a cord look for a target on another
        // line.
        for (var i = _pointsWithoutOutput.Count - 1; i >= 0; i--)
        {
            var srcPoint = _pointsWithoutOutput[i];
            // Already given an output cord, for example by the first pass, so the point is just
            // dropped from the list.
            if (srcPoint.HasOutputCord[0])
            {
                _pointsWithoutOutput.Remove(srcPoint);
                continue;
            }

            var srcConnectorPos = srcPoint.GetConnectorPosition();
            var lineIndex = Array.IndexOf(_lines, srcPoint.Line);

            var closestDistance = float.MaxValue;
            Waypoint closestPoint = null;

            // Mirror of the input search. On each neighbouring line it walks right to the first
            // point that accepts input and lies strictly right of the source, and measures only
            // that point.
            for (var lineDelta = 1; lineDelta < _lines.Length - 1; lineDelta++)
            {
                var nextLineIndex = lineIndex + lineDelta;
                var prevLineIndex = lineIndex - lineDelta;

                if (nextLineIndex < _lines.Length)
                {
                    var destPointIndex = _lines[nextLineIndex].Points.GetStartIndex(srcConnectorPos.x);
                    for (var j = destPointIndex; j < _lines[nextLineIndex].Points.Count; j++)
                    {
                        var destPoint = _lines[nextLineIndex].Points[j];
                        if (!destPoint.CanInputCord)
                            continue;

                        var destConnectorPos = destPoint.GetConnectorPosition();
                        if (srcConnectorPos.x >= destConnectorPos.x)
                            continue;

                        var distance = Vector2.Distance(srcConnectorPos, destConnectorPos);
                        if (distance <= Consts.Waypoint.MaxRegularCordConnectionRadius && distance < closestDistance)
                        {
                            closestPoint = destPoint;
                            closestDistance = distance;
                            closestConnectorPos = destConnectorPos;
                            break;
                        }
                        break;
                    }
                }

                if (prevLineIndex >= 0)
                {
                    var destPointIndex = _lines[prevLineIndex].Points.GetStartIndex(srcConnectorPos.x);
                    for (var j = destPointIndex; j < _lines[prevLineIndex].Points.Count; j++)
                    {
                        var destPoint = _lines[prevLineIndex].Points[j];
                        if (!destPoint.CanInputCord)
                            continue;

                        var destConnectorPos = destPoint.GetConnectorPosition();
                        if (srcConnectorPos.x >= destConnectorPos.x)
                            continue;

                        var distance = Vector2.Distance(srcConnectorPos, destConnectorPos);
                        if (distance <= Consts.Waypoint.MaxRegularCordConnectionRadius && distance < closestDistance)
                        {
                            closestPoint = destPoint;
                            closestDistance = distance;
                            closestConnectorPos = destConnectorPos;
                            break;
                        }
                        break;
                    }
                }

                if (closestPoint != null)
                {
                    // The target is marked powered but gets no HasInputCord here. The first pass
                    // of the next call still visits it and removes it once its same-line check is
                    // done, because HasElectricity is set.
                    closestPoint.HasElectricity = true;

                    srcPoint.HasOutputCord[0] = true;

                    _pointsWithoutOutput.Remove(srcPoint);

                    foreach (var part in CreateCord(srcPoint, closestPoint, srcConnectorPos, closestConnectorPos, closestDistance))
                        yield return 1;

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Returns every GameObject it creates, one per step. A short span gets one cord. A longer one
    /// is split at a pooled Connector point, which gets two cords. Pass null for distance to have
    /// it measured here.
    /// </summary>
    private IEnumerable<GameObject> CreateCord(Waypoint srcPoint, Waypoint destPoint, Vector2 srcPos, Vector2 destPos, float? distance)
    {
        if (!distance.HasValue)
            distance = Vector2.Distance(destPos, srcPos);

        if (distance < Consts.Waypoint.MaxSingleCordLength)
        {
            yield return CreateCordSingle(srcPoint, destPoint, srcPos, destPos, (float)distance);
        }
        else
        {
            // For example, src (0,0) and dest (400,0) give a midpoint of (200,0). It is then moved
            // up or down, by a coin flip, by a random amount within SplitCordConnectorYOffset.
            var middlePos = srcPos + 0.5f * (destPos - srcPos);
            middlePos.y += (UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1) *
                UnityEngine.Random.Range(Consts.Generator.SplitCordConnectorYOffset.Min, Consts.Generator.SplitCordConnectorYOffset.Max);

            // The connector gets no Line, so CreateCordSingle takes the line of the other end for
            // both of its cords.
            var middlePoint = (Waypoint)_pool.Get(WaypointPrefabs[(int)WaypointStyle.Connector], WaypointContainer);
            middlePoint.SortPosition = middlePos.x;
            middlePoint.transform.ReplaceXYLocal(middlePos);
            _otherPooledObjects.Add(middlePoint);

            // Also yields the connector, so plateau generation can show or hide it together with
            // the cords.
            yield return middlePoint.gameObject;

            yield return CreateCordSingle(srcPoint, middlePoint, srcPos, middlePos, Vector2.Distance(srcPos, middlePos));
            yield return CreateCordSingle(middlePoint, destPoint, middlePos, destPos, Vector2.Distance(middlePos, destPos));
        }
    }

    /// <summary>
    /// Places, sizes and rotates one pooled cord sprite between two connectors. It picks the sprite
    /// variant and the depth from the lines of the two ends, and registers the cord with
    /// _otherPooledObjects.
    /// </summary>
    private GameObject CreateCordSingle(Waypoint srcPoint, Waypoint destPoint, Vector2 srcPos, Vector2 destPos, float distance)
    {
        // These first values are always replaced by the branch below. When both ends are on lines,
        // each keeps its own index. Otherwise both ends use the line of whichever end has one, or
        // the main line.
        var srcLineIndex = srcPoint.Line == null ? _mainLineIndex : Array.IndexOf(_lines, srcPoint.Line);
        var destLineIndex = destPoint.Line == null ? _mainLineIndex : Array.IndexOf(_lines, destPoint.Line);
        if (srcPoint.Line != null && destPoint.Line != null)
        {
            srcLineIndex = Array.IndexOf(_lines, srcPoint.Line);
            destLineIndex = Array.IndexOf(_lines, destPoint.Line);
        }
        else
        {
            var line = srcPoint.Line ?? destPoint.Line;
            srcLineIndex = line == null ? _mainLineIndex : Array.IndexOf(_lines, line);
            destLineIndex = srcLineIndex;
        }

        var cord = (tk2dSprite)_pool.Get(CordPrefab, CordContainer);

        // Main-line cords use the main set, cords on the two adjacent lines use the auxiliary set,
        // and the outer lines use the secure set.
        var randIndex = _lineCordRand[srcLineIndex].GetNext();
        if (srcLineIndex == _mainLineIndex)
            cord.SetSprite(_mainCordSpriteIds[randIndex]);
        else if (srcLineIndex == _mainLineIndex + 1 || srcLineIndex == _mainLineIndex - 1)
            cord.SetSprite(_auxiliaryCordSpriteIds[randIndex]);
        else
            cord.SetSprite(_secureCordSpriteIds[randIndex]);

        // The anchor sits on the destination side, moved inward from the destination centre by its
        // connector radius less the inset. With radius 10 and inset 2, it is 8 units toward the
        // source.
        Vector3 cordPos = Vector2.MoveTowards(destPos, srcPos, destPoint.ConnectorRadius - Consts.Waypoint.CordInsetToConnectorPixels);

        if (srcLineIndex == destLineIndex)
            cordPos.z = srcLineIndex;
        else
            cordPos.z = 2 * (srcLineIndex + destLineIndex);

        cord.transform.localPosition = cordPos;

        // Visible span between the two connectors, extended by the inset at both ends. With
        // distance 100, radii 10 and 10 and inset 2, the result is 84, scaled against the sprite's
        // native CordLength.
        var cordLength = distance - srcPoint.ConnectorRadius - destPoint.ConnectorRadius + 2 * Consts.Waypoint.CordInsetToConnectorPixels;
        var scale = cord.scale;
        scale.y = cordLength / Consts.Waypoint.CordLength;
        cord.scale = scale;

        // Looks along +z with srcPos − destPos as the up vector, so the sprite's local y axis
        // points from the anchor toward the source.
        cord.transform.LookAt(cord.transform.position + Vector3.forward, srcPos - destPos);
        cord.SortPosition = cordPos.x;

        _otherPooledObjects.Add(cord);
        return cord.gameObject;
    }

    /// <summary>
    /// Runs once per main-line step. It first retries queued requests, at most one success per
    /// object type. Then, on steps that pass the frequency gate, it places new objects for each
    /// frequency dividing the step. It yields after each type and at the end.
    /// </summary>
    private IEnumerable<int> GenerateObjectsEnumerator()
    {
        var minX = Math.Max(_minObjectX, (int)Camera.localPosition.x);
        // Retries pass their PendingObjectDetail, so GenerateObject never adds to _pendingObjects
        // while this loop enumerates it.
        foreach (var pair in _pendingObjects)
        {
            var objIndex = pair.Value.Objects.Count - 1;
            while (objIndex >= 0)
            {
                if (GenerateObject(pair.Value.Objects[objIndex], _mainLineIndex, minX, pair.Value))
                {
                    pair.Value.Objects.RemoveAt(objIndex);
                    break;
                }

                objIndex--;
            }
            yield return 0;
        }

        // With frequencies 3 and 5 the gate is 3. Steps 3, 6, 9, 12 and 15 pass it, so frequency 5
        // matches only on step 15 and its multiples.
        if (_mainLineStep % _nextObjectGenerationStep != 0)
            yield break;

        _nextObjectGenerationStep = int.MaxValue;

        foreach (var settings in _stage.ObjectFrequencies)
        {
            if (_mainLineStep % settings.Frequency == 0)
            {
                // After a placement restricted to set lines, the first of those lines drops its
                // point style and radius back to the defaults.
                if (GenerateObject(settings, _mainLineIndex, minX, null) && !settings.GenrationLines.IsNullOrEmpty())
                    ResetLineStyles(_lines[settings.GenrationLines[0]]);
            }

            if (settings.Frequency < _nextObjectGenerationStep)
                _nextObjectGenerationStep = settings.Frequency;
        }

        yield return 0;
    }

    /// <summary>
    /// Tries the candidate slots from GetObjectPositions in order and places the prefab in the
    /// first slot that overlaps no existing object. Overlapping slots are remembered per type. A
    /// fresh request that finds no slot is queued for retry. Returns true only when an object was
    /// created.
    /// </summary>
    private bool GenerateObject(ObjectSettings settings, int playerLineIndex, int minX, PendingObjectDetail pendingDetail)
    {
        var isRetry = pendingDetail != null;
        // A fresh request still loads any existing detail, so slots already rejected for this type
        // are skipped.
        if (!isRetry)
            _pendingObjects.TryGetValue(settings.Type, out pendingDetail);

        var objPrefab = settings.Type == ObjectType.RandomBonus ? _randomObjectPrefabs[UnityEngine.Random.Range(0, _randomObjectPrefabs.Length)] : ObjectPrefabs[(int)settings.Type];

        switch (objPrefab.GenerationType)
        {
            case ObjectGenerationType.CloseLinePoint:
            case ObjectGenerationType.NextLinePoint:
                var yOffsetFactor = 0f;
                // Only objects without vertical movement get a random y offset. It is a fraction
                // of the anchoring point's radius, randomly above or below.
                if (settings.MovementHeightPercent == 0 || settings.MovementSpeed == 0)
                {
                    yOffsetFactor = UnityEngine.Random.Range(Consts.WorldObject.YOffsetFromPointRadius.Min, Consts.WorldObject.YOffsetFromPointRadius.Max);
                    yOffsetFactor *= UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1;
                }

                foreach (var objPos in GetObjectPositions(playerLineIndex, minX, objPrefab.GenerationType == ObjectGenerationType.CloseLinePoint, settings.GenrationLines))
                {
                    if (pendingDetail != null && pendingDetail.SkippedPositions.Contains(objPos))
                        continue;

                    var rightPointPos = objPos.RightPoint.transform.localPosition;
                    var leftPointPos = objPos.LeftPoint.transform.localPosition;

                    // The names are crossed: "left" is the rightmost allowed centre, next to the
                    // right point, and "right" is the leftmost. With left point x 0, right point x
                    // 200, both radii 20 and half width 10, left = 170 and right = 30.
                    var hw = objPrefab.GetHalfWidth(settings);
                    var left = rightPointPos.x - objPos.RightPoint.Radius - hw;
                    var right = leftPointPos.x + objPos.LeftPoint.Radius + hw;

                    // A coin flip anchors the object near one of the two points. With
                    // DistanceFromPoint 0.25 in the example above, x = 30 + 0.25·140 = 65 with the
                    // left point's y, or x = 170 − 35 = 135 with the right point's y.
                    if (UnityEngine.Random.Range(0, 2) == 0)
                        _objectPosTmp.Set((int)(right + Consts.WorldObject.DistanceFromPoint * (left - right)), (int)(leftPointPos.y + yOffsetFactor * objPos.LeftPoint.Radius));
                    else
                        _objectPosTmp.Set((int)(left - Consts.WorldObject.DistanceFromPoint * (left - right)), (int)(rightPointPos.y + yOffsetFactor * objPos.RightPoint.Radius));

                    var isIntersect = false;
                    var offsetRadius = objPrefab.GetOffsetRadius(settings);
                    _objMinIntersectPosTmp.Set(_objectPosTmp.x - offsetRadius, _objectPosTmp.y - offsetRadius);
                    _objMaxIntersectPosTmp.Set(_objectPosTmp.x + offsetRadius, _objectPosTmp.y + offsetRadius);

                    // The scan runs from half a camera width before the box to half a camera width
                    // past it, in SortPosition order, and stops at the first object beyond that.
                    var j = _worldObjects.GetStartIndex(_objMinIntersectPosTmp.x - WorldCamera.Width * 0.5f);
                    var maxSortPos = _objMaxIntersectPosTmp.x + WorldCamera.Width * 0.5f;
                    for (; j < _worldObjects.Count; j++)
                    {
                        var obj = _worldObjects[j];
                        if (obj.SortPosition > maxSortPos)
                            break;

                        var otherPos = (Vector2)obj.transform.localPosition;
                        var otherOffsetRadius = obj.GetOffsetRadius(obj.Settings);

                        // Overlap test on boxes: the other object's centre must fall inside this
                        // object's box widened by the other's radius on every side.
                        if (otherPos.x.IsBetween(_objMinIntersectPosTmp.x - otherOffsetRadius, _objMaxIntersectPosTmp.x + otherOffsetRadius) &&
                            otherPos.y.IsBetween(_objMinIntersectPosTmp.y - otherOffsetRadius, _objMaxIntersectPosTmp.y + otherOffsetRadius))
                        {
                            isIntersect = true;
                            break;
                        }
                    }

                    if (isIntersect)
                    {
                        if (pendingDetail == null)
                        {
                            pendingDetail = new PendingObjectDetail();
                            _pendingObjects.Add(settings.Type, pendingDetail);
                        }

                        // The slot is rejected only for this object type. Cleanup forgets such
                        // slots once they fall behind the camera.
                        pendingDetail.SkippedPositions.Add(objPos);
                    }
                    else
                    {
                        CreateObject(objPrefab, (Vector2Int)_objectPosTmp, objPos, settings);
                        return true;
                    }
                }

                // Retries are already queued, so only a first attempt adds its settings to the
                // queue.
                if (!isRetry)
                {
                    if (pendingDetail == null)
                    {
                        pendingDetail = new PendingObjectDetail();
                        _pendingObjects.Add(settings.Type, pendingDetail);
                    }

                    pendingDetail.Objects.Add(settings);
                }
                break;

            default:
                Debug.LogError("Unknown object generation type: " + objPrefab.GenerationType);
                break;
        }
        return false;
    }

    /// <summary>
    /// Takes the object from the pool, registers it in _worldObjects and returns it. The
    /// Deactivated handler later returns it to the pool.
    /// </summary>
    private WorldObject CreateObject(WorldObject objPrefab, Vector2Int pos, ObjectPosition objPos, ObjectSettings settings)
    {
        bool isNew;
        var obj = (WorldObject)_pool.Get(objPrefab, objPrefab.IsNegative ? NegativeObjectContainer : PositiveObjectContainer, out isNew);
        // Subscribes only when the pool made a new instance, so a reused object never gets the
        // handler twice.
        if (isNew)
            obj.Deactivated += WorldObject_Deactivated;

        // During Restart the object is configured against the left visible edge, and during normal
        // generation against the right edge.
        var maxVisibleX = (int)(_isInitializing ? _visibleRect.xMin : _visibleRect.xMax);
        obj.Configure(pos, objPos, settings, maxVisibleX);

        _worldObjects.Add(obj);

        return obj;
    }

    /// <summary>
    /// Lazily yields candidate slots, nearest lines first. The caller stops pulling after its first
    /// placement, so farther lines are not scanned.
    /// </summary>
    private IEnumerable<ObjectPosition> GetObjectPositions(int playerLineIndex, int minX, bool priorityForPlayerLine, int[] generationLines)
    {
        if (generationLines.IsNullOrEmpty())
        {
            var maxLineDelta = Mathf.Max(playerLineIndex, _lines.Length - playerLineIndex);
            for (var lineDelta = priorityForPlayerLine ? 0 : 1; lineDelta <= maxLineDelta; lineDelta++)
            {
                var randLineDelta = UnityEngine.Random.Range(0, 2) == 0 ? -lineDelta : lineDelta;

                var lineIndex = playerLineIndex + randLineDelta;
                if (lineIndex >= 0 && lineIndex < _lines.Length)
                    foreach (var pos in GetLineObjectPositions(lineIndex, minX, false))
                        yield return pos;

                if (randLineDelta == 0)
                    continue;

                lineIndex = playerLineIndex - randLineDelta;
                if (lineIndex >= 0 && lineIndex < _lines.Length)
                    foreach (var pos in GetLineObjectPositions(lineIndex, minX, false))
                        yield return pos;
            }

            // When the player line is not preferred, it is tried last.
            if (!priorityForPlayerLine)
                foreach (var pos in GetLineObjectPositions(playerLineIndex, minX, false))
                    yield return pos;
        }
        else
        {
            // Shuffles the settings' own array in place through random comparisons, so its stored
            // order changes.
            if (generationLines.Length > 1)
                Array.Sort(generationLines, RandomSorter);

            foreach (var lineIndex in generationLines)
                foreach (var pos in GetLineObjectPositions(lineIndex, minX, true))
                    yield return pos;
        }
    }

    /// <summary>
    /// Ignores both values and returns -1 or 1 at random.
    /// </summary>
    private int RandomSorter(int a1, int a2)
    {
        return UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1;
    }

    /// <summary>
    /// Yields one slot per gap between consecutive points of a line, starting from minX and
    /// skipping gaps that already hold an object. forceLine ignores a stage setting that forbids
    /// objects on the line.
    /// </summary>
    private IEnumerable<ObjectPosition> GetLineObjectPositions(int lineIndex, int minX, bool forceLine)
    {
        var line = _lines[lineIndex];
        LineSettings settings;
        if (!forceLine && _stage.LineSettings.TryGetValue(lineIndex, out settings) && !settings.CanGenerateObjects)
            yield break;

        var pointIndex = line.Points.GetStartIndex(minX);
        // Stops one before the end, because the last point has no right neighbour to form a gap
        // with.
        for (; pointIndex < line.Points.Count - 1; pointIndex++)
        {
            var point = line.Points[pointIndex];
            var pointPos = point.transform.localPosition;
            var result = new ObjectPosition((int)pointPos.x, point, line.Points[pointIndex + 1]);

            // Linear scan over every placed object, using ObjectPosition equality to find an
            // occupied gap.
            for (var i = 0; i < _worldObjects.Count; i++)
            {
                if (_worldObjects[i].Position.Equals(result))
                {
                    result = null;
                    break;
                }
            }

            if (result != null)
                yield return result;
        }
    }

    /// <summary>
    /// Keeps the sorted list and the pool in step when an object deactivates itself.
    /// </summary>
    private void WorldObject_Deactivated(WorldObject sender, EventArgs e)
    {
        _worldObjects.Remove(sender);
        _pool.Free(sender);
    }

    private int LevelPointsCoroutineCount
    {
        get
        {
            return _levelPointsCoroutineCount;
        }

        // Clamped at zero. StopGenerator resets the count to 0 while aborted coroutines still
        // decrement on exit.
        set
        {
            if (value < 0)
            {
                _levelPointsCoroutineCount = 0;
                return;
            }

            _levelPointsCoroutineCount = value;
        }
    }

    public static WaypointList Points
    {
        get
        {
            return _points;
        }
    }

    public Waypoint GetCatchablePoint()
    {
        // Searches the shared point list around the player's body within the level's catch radius.
        return Points.GetCatchable(Game.Player.BodyContainer.position, _level.MaxPointCatchRadius);
    }

    /// <summary>
    /// Returns null before Restart has set the main line. During a Restart on a plateau it returns
    /// the first point overall, which is the first plateau point. Otherwise it returns the first
    /// point on the main line.
    /// </summary>
    public Waypoint GetStartPoint()
    {
        if (_mainLineIndex < 0 || _mainLineIndex >= _lines.Length)
            return null;

        if (_isInitializing && Game.Player.IsLevelPlateau && Points.Count > 0)
            return Points[0];

        var line = _lines[_mainLineIndex];
        return line.Points.Count > 0 ? line.Points[0] : null;
    }

    /// <summary>
    /// Lowest bottom edge (y − radius) among the relevant points around the camera span, widened on
    /// both sides by the level's offset radius and MaxBottomPointOffset. Returns null when no point
    /// qualifies.
    /// </summary>
    public int? GetBottomPointY()
    {
        var result = float.MaxValue;
        var camPos = Instance.Camera.localPosition;
        var left = camPos.x - _level.MaxPointOffsetRadius - Consts.World.MaxBottomPointOffset;
        var right = camPos.x + WorldCamera.Width + _level.MaxPointOffsetRadius + Consts.World.MaxBottomPointOffset;
        var firstPointIndex = Points.GetStartIndex(left);
        for (var i = firstPointIndex; i < Points.Count; i++)
        {
            var point = Points[i];
            // Because && binds tighter, this skips Empty and Disabled points, plus Regular or
            // Rotating points that are not catchable.
            if (point.Style == WaypointStyle.Empty || point.Style == WaypointStyle.Disabled || !point.IsCatchable
                && (point.Style == WaypointStyle.Regular || point.Style == WaypointStyle.Rotating))
                continue;

            var pos = point.transform.position;
            // Points are in x order, so the first point past the right bound ends the scan.
            if (pos.x > right)
                break;

            result = Mathf.Min(result, pos.y - point.Radius);
        }
        return result == float.MaxValue ? (int?)null : (int)result;
    }

    public void DisableLevelPoints(int index, bool canDisablePlateau)
    {
        Game.Instance.StartCoroutine(DisableLevelPointsCoroutine(index, canDisablePlateau));
    }

    public void EnableLevelPoints(int index)
    {
        Game.Instance.StartCoroutine(EnableLevelPointsCoroutine(index));
    }

    /// <summary>
    /// Enables every point of the given level, one per frame. A newer call or StopGenerator changes
    /// the index, and then this coroutine stops at its next check.
    /// </summary>
    private System.Collections.IEnumerator EnableLevelPointsCoroutine(int index)
    {
        var coroutineIndex = ++_enablePointsCoroutineIndex;

        LevelPointsCoroutineCount++;

        // Points generated from now on stay enabled.
        _canEnableLevelPoints = true;

        var minVisibleX = Camera.localPosition.x;
        var maxVisibleX = minVisibleX + WorldCamera.Width;

        for (var i = 0; i < Points.Count; i++)
        {
            var point = Points[i];
            var pointX = point.transform.localPosition.x;
            if (point.LevelIndex == index)
            {
                // Passes true when the point lies wholly outside the camera's horizontal span.
                point.Enable(pointX + point.Radius < minVisibleX || pointX - point.Radius > maxVisibleX);

                yield return null;

                if (coroutineIndex != _enablePointsCoroutineIndex)
                {
                    LevelPointsCoroutineCount--;
                    yield break;
                }
            }
        }

        LevelPointsCoroutineCount--;
    }

    /// <summary>
    /// Disables a level's points, one per frame whenever Disable reports a change. With
    /// canDisablePlateau, it also disables the world objects left of the plateau's right edge.
    /// Index checks abort it the same way as the enable coroutine.
    /// </summary>
    private System.Collections.IEnumerator DisableLevelPointsCoroutine(int index, bool canDisablePlateau)
    {
        var coroutineIndex = ++_disablePointsCoroutineIndex;

        LevelPointsCoroutineCount++;

        var plateauRight = float.MinValue;

        var minVisibleX = Camera.localPosition.x;
        var maxVisibleX = minVisibleX + WorldCamera.Width;

        for (var i = 0; i < Points.Count; i++)
        {
            var point = Points[i];
            if (point.LevelIndex == index && (canDisablePlateau || !point.IsPlateau))
            {
                // Tracks the right edge of the rightmost disabled plateau point, to bound the
                // object pass below.
                if (point.IsPlateau && point.SortPosition + point.Radius > plateauRight)
                    plateauRight = point.SortPosition + point.Radius;

                var pointX = point.transform.localPosition.x;
                if (point.Disable(pointX + point.Radius < minVisibleX || pointX - point.Radius > maxVisibleX))
                {
                    yield return null;

                    if (coroutineIndex != _disablePointsCoroutineIndex)
                        {
                            LevelPointsCoroutineCount--;
                            yield break;
                        }
                }
            }
        }

        if (canDisablePlateau && _worldObjects.Count > 0)
        {
            // Walks back from the last object whose SortPosition lies before that edge, disabling
            // one object per frame.
            var objIndex = _worldObjects.GetStartIndex(plateauRight) - 1;
            while (objIndex >= 0)
            {
                var obj = _worldObjects[objIndex];
                var objX = obj.transform.localPosition.x;
                var objHalfWidth = obj.GetHalfWidth(obj.Settings);
                obj.Disable(objX + objHalfWidth < minVisibleX || objX - objHalfWidth > maxVisibleX);

                yield return null;

                if (coroutineIndex != _disablePointsCoroutineIndex)
                    {
                        LevelPointsCoroutineCount--;
                        yield break;
                    }

                objIndex--;
            }
        }

        LevelPointsCoroutineCount--;
    }

    /// <summary>
    /// During Restart the start point's line is used, then the line of the point the player holds,
    /// then the last line the player was on.
    /// </summary>
    private Line GetPlayerLine()
    {
        if (_isInitializing)
            return GetStartPoint().Line;

        if (Game.Player.Point != null)
            return Game.Player.Point.Line;

        return Game.Player.PrevLine;
    }

    /// <summary>
    /// Clears a line's radius override and style, so its next point falls back to the stage
    /// defaults.
    /// </summary>
    private void ResetLineStyles(params Line[] lines)
    {
        foreach (var line in lines)
        {
            line.UpdateRadius(0);
            line.UpdateSettings(null);
        }
    }

    /// <summary>
    /// On the current main-line step, hands each due point style and each due radius to one
    /// eligible line. Lines are searched outward from the player's line, with a random side first
    /// at each distance. The player's line index is looked up only when something is due.
    /// </summary>
    private void UpdateLineStyles()
    {
        var playerLineIndex = -1;
        foreach (var pointSettings in _stage.PointStyleFrequencies)
        {
            if (_mainLineStep % pointSettings.Frequency != 0)
                continue;

            if (playerLineIndex == -1)
                playerLineIndex = Array.IndexOf(_lines, GetPlayerLine());

            var minLineDelta = 0;
            // For blowing-out and pinball styles without a line list, a coin flip can make the
            // search start at distance 1. The reset below then tries the player's line last.
            if (pointSettings.Lines.IsNullOrEmpty() && (pointSettings.Style == WaypointStyle.BlowingOut || pointSettings.Style == WaypointStyle.BlowingOutSector
                || pointSettings.Style == WaypointStyle.Pinball))
                minLineDelta = UnityEngine.Random.Range(0, 2);

            for (int maxLineDelta = Mathf.Max(playerLineIndex, _lines.Length - playerLineIndex), lineDelta = minLineDelta; lineDelta <= maxLineDelta; lineDelta++)
            {
                var randLineDelta = UnityEngine.Random.Range(0, 2) == 0 ? -lineDelta : lineDelta;

                var lineIndex = playerLineIndex + randLineDelta;
                if (lineIndex >= 0 && lineIndex < _lines.Length)
                {
                    // A line qualifies when the style allows it, the stage fixes no settings for
                    // it, it holds no style yet, and either it has no radius override or the style
                    // sets no radius.
                    if ((pointSettings.Lines.IsNullOrEmpty() || pointSettings.Lines.Contains(lineIndex)) && !_stage.LineSettings.ContainsKey(lineIndex)
                        && _lines[lineIndex].PointSettings == null && (_lines[lineIndex].PointRadius == 0 || pointSettings.Radius == 0))
                    {
                        _lines[lineIndex].UpdateSettings(pointSettings);
                        break;
                    }
                }

                if (lineDelta == 0)
                    continue;

                lineIndex = playerLineIndex - randLineDelta;
                if (lineIndex >= 0 && lineIndex < _lines.Length)
                {
                    if ((pointSettings.Lines.IsNullOrEmpty() || pointSettings.Lines.Contains(lineIndex)) && !_stage.LineSettings.ContainsKey(lineIndex)
                        && _lines[lineIndex].PointSettings == null && (_lines[lineIndex].PointRadius == 0 || pointSettings.Radius == 0))
                    {
                        _lines[lineIndex].UpdateSettings(pointSettings);
                        break;
                    }
                }

                // If the search started at 1 and reached the far end, it restarts at delta 0 with
                // a maximum of 0, so only the player's line is left to try.
                if (lineDelta == maxLineDelta && minLineDelta != 0)
                {
                    maxLineDelta = minLineDelta - 1;
                    minLineDelta = 0;
                    lineDelta = -1;
                }
            }
        }

        foreach (var pair in _stage.PointRadiusFrequencies)
        {
            if (_mainLineStep % pair.Value != 0)
                continue;

            if (playerLineIndex == -1)
                playerLineIndex = Array.IndexOf(_lines, GetPlayerLine());

            for (var lineDelta = 0; lineDelta <= Mathf.Max(playerLineIndex, _lines.Length - playerLineIndex); lineDelta++)
            {
                var randLineDelta = UnityEngine.Random.Range(0, 2) == 0 ? -lineDelta : lineDelta;

                var lineIndex = playerLineIndex + randLineDelta;
                // A radius goes to the nearest line without an override whose stage settings, if
                // any, set no radius.
                if (lineIndex >= 0 && lineIndex < _lines.Length && _lines[lineIndex].PointRadius == 0)
                {
                    if (!_stage.LineSettings.ContainsKey(lineIndex) || _stage.LineSettings[lineIndex].Radius == 0)
                    {
                        _lines[lineIndex].UpdateRadius(pair.Key);
                        break;
                    }
                }

                if (lineDelta == 0)
                    continue;

                lineIndex = playerLineIndex - randLineDelta;
                if (lineIndex >= 0 && lineIndex < _lines.Length && _lines[lineIndex].PointRadius == 0)
                {
                    if (!_stage.LineSettings.ContainsKey(lineIndex) || _stage.LineSettings[lineIndex].Radius == 0)
                    {
                        _lines[lineIndex].UpdateRadius(pair.Key);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Repeats passes over the lines in the order main, +1, −1, +2, −2 until one full pass adds
    /// nothing. Each side line follows the next inner line. With a forced right x, the main line is
    /// skipped and the side lines are filled up to that x without forcing their parents.
    /// </summary>
    private IEnumerable<int> GenerateNextPoints(float? forcedRightPosForChildLines = null)
    {
        bool isGeneratedSomething;
        do
        {
            isGeneratedSomething = false;

            if (!forcedRightPosForChildLines.HasValue)
                foreach (var tmp in GenerateNextPointEnumerator(_mainLineIndex, null, null, false))
                {
                    isGeneratedSomething = true;
                    yield return tmp;
                }
            foreach (var tmp in GenerateNextPointEnumerator(_mainLineIndex + 1, _mainLineIndex, forcedRightPosForChildLines, !forcedRightPosForChildLines.HasValue))
            {
                isGeneratedSomething = true;
                yield return tmp;
            }
            foreach (var tmp in GenerateNextPointEnumerator(_mainLineIndex - 1, _mainLineIndex, forcedRightPosForChildLines, !forcedRightPosForChildLines.HasValue))
            {
                isGeneratedSomething = true;
                yield return tmp;
            }
            foreach (var tmp in GenerateNextPointEnumerator(_mainLineIndex + 2, _mainLineIndex + 1, forcedRightPosForChildLines, !forcedRightPosForChildLines.HasValue))
            {
                isGeneratedSomething = true;
                yield return tmp;
            }
            foreach (var tmp in GenerateNextPointEnumerator(_mainLineIndex - 2, _mainLineIndex - 1, forcedRightPosForChildLines, !forcedRightPosForChildLines.HasValue))
            {
                isGeneratedSomething = true;
                yield return tmp;
            }
        }
        while (isGeneratedSomething);
    }

    /// <summary>
    /// True once the previous point's left edge comes within MinUpdateStepPixels of the visible
    /// edge. With the visible edge at 1000, a step of 50 and the previous point at x 1060 with
    /// radius 20, 1040 &lt; 1050 gives true.
    /// </summary>
    private bool CanNextPoint(Line line, int lineIndex, Waypoint prevPoint, float visibleX)
    {
        return
            prevPoint == null || visibleX + Consts.Generator.MinUpdateStepPixels > (prevPoint.transform.localPosition.x - prevPoint.Radius);
    }

    /// <summary>
    /// Adds at most one point to a line and then yields, lays cords, and advances the main-line
    /// step. It recurses to extend a parent line, and to keep filling up to a forced x. It chooses
    /// style, type and radius, places the point after the previous one, and takes y from the stage
    /// movement on the main line or from the parent line's shape on side lines.
    /// </summary>
    private IEnumerable<int> GenerateNextPointEnumerator(int lineIndex, int? prevLineIndex, float? forcedRightPos, bool canForceParentLines)
    {
        // After Restart, nothing is added while the visible edge is short of the plateau's right
        // portal, or at all once generation is stopped.
        if (!_isInitializing && _maxVisibleX < _lastPlateauRight || !_canGenerate)
            yield break;

        if (lineIndex == _mainLineIndex && _mainLineStep >= _stage.StepCount)
            yield break;

        var line = _lines[lineIndex];
        var prevLine = prevLineIndex.HasValue ? _lines[prevLineIndex.Value] : null;

        var prevPoint = line.GetPrevPoint();
        // The visibility rule is waived only while this line still ends short of a forced x.
        if (!forcedRightPos.HasValue || prevPoint != null && prevPoint.transform.localPosition.x + prevPoint.Radius >= forcedRightPos.Value)
        {
            if (!CanNextPoint(line, lineIndex, prevPoint, _maxVisibleX))
                yield break;
        }

        var usedLineStyleIndex = int.MinValue;

        var direction = -1;
        var rotationSpeed = 0;
        WaypointSettings pointSettings = null;

        var startedStage = _stage;
        // Only the very first main-line point of a Restart that did not start on a plateau.
        var isFirstPoint = _isInitializing && lineIndex == _mainLineIndex && prevPoint == null && _lastPlateauRight == int.MinValue;
        WaypointStyle style;
        int radius;
        WaypointType type;
        if (isFirstPoint)
        {
            style = WaypointStyle.Regular;
            radius = _stage.RegularPointRadius;
            type = _stage.StartPointType;
        }
        else
        {
            // Remembers the line's style index, so the style can be reset after use unless someone
            // changes it in between.
            usedLineStyleIndex = line.StyleIndex;

            style = WaypointStyle.Regular;
            radius = line.PointRadius;
            type = null;
            pointSettings = line.PointSettings;
            if (pointSettings != null)
            {
                style = pointSettings.Style;
                if (!pointSettings.Types.IsNullOrEmpty())
                    type = pointSettings.Types[UnityEngine.Random.Range(0, pointSettings.Types.Length)];

                if (!pointSettings.Directions.IsNullOrEmpty())
                    direction = pointSettings.Directions[UnityEngine.Random.Range(0, pointSettings.Directions.Length)];

                rotationSpeed = pointSettings.RotationSpeed;
            }

            LineSettings lineSettings;
            // Fixed stage settings for a line override the rotating styles. Their radius applies
            // only when above zero.
            if (_stage.LineSettings.TryGetValue(lineIndex, out lineSettings))
            {
                if (lineSettings.Radius > 0)
                    radius = lineSettings.Radius;

                style = lineSettings.Style;
                type = lineSettings.Type;

                if (!lineSettings.Directions.IsNullOrEmpty())
                    direction = lineSettings.Directions[UnityEngine.Random.Range(0, lineSettings.Directions.Length)];

                if (lineSettings.RotationSpeed != 0)
                    rotationSpeed = lineSettings.RotationSpeed;
            }

            if (radius == 0)
                radius = _stage.RegularPointRadius;

            // Some styles force a type. Otherwise a random regular type fills in when nothing else
            // chose one.
            if (Consts.Waypoint.StageTypeByStyle.ContainsKey(style))
                type = Consts.Waypoint.StageTypeByStyle[style];

            if (type == null)
                type = _stage.RegularPointTypes[UnityEngine.Random.Range(0, _stage.RegularPointTypes.Length)];
        }

        Vector3 pointPos;
        if (prevPoint == null)
        {
            // A line with no points starts at the origin during Restart, otherwise one radius past
            // the visible edge.
            if (_isInitializing)
                pointPos = Vector3.zero;
            else
            {
                pointPos = new Vector3(_maxVisibleX + radius, 0, 0);
            }
        }
        else
        {
            pointPos = prevPoint.transform.localPosition;
            pointPos.x += prevPoint.Radius + radius;
        }

        var xDistanceLerp = 0f;
        if (!isFirstPoint)
        {
            // Adds a random gap. xDistanceLerp records where it fell in the range: a minimum gap
            // gives 0 and a maximum gap gives 1.
            var distance = UnityEngine.Random.Range(line.MinDistance, line.MaxDistance);
            pointPos.x += distance;
            xDistanceLerp = Mathf.InverseLerp(line.MinDistance, line.MaxDistance, distance);
        }

        // Keeps new points clear of the plateau and its trailing offset.
        if (pointPos.x - radius < _lastPlateauRightForNewPoints)
            pointPos.x = _lastPlateauRightForNewPoints + radius;

        // Outside Restart, a point that would overlap the visible span is pushed past it, so
        // points never appear on screen.
        if (!_isInitializing && _maxVisibleX > (pointPos.x - radius))
            pointPos.x = _maxVisibleX + radius + line.MinDistance;

        var pointRight = pointPos.x + radius;
        if (!isFirstPoint)
        {
            if (prevLine == null)
            {
                // The main line rises more after short gaps. With the range 20 to 60 and
                // xDistanceLerp 0.25, Lerp(60, 20, 0.25) = 50.
                if (_stage.YMovementPerStep.Min == _stage.YMovementPerStep.Max)
                    pointPos.y += _stage.YMovementPerStep.Min;
                else
                    pointPos.y += (int)Mathf.Lerp(_stage.YMovementPerStep.Max, _stage.YMovementPerStep.Min, xDistanceLerp);
            }
            else
            {
                // A side line may not pass its parent. The parent's last point must reach past
                // this point's right edge.
                var prevLineLastPoint = prevLine.GetPrevPoint();
                if (prevLineLastPoint == null || pointRight > prevLineLastPoint.transform.localPosition.x + prevLineLastPoint.Radius)
                {
                    if (canForceParentLines)
                    {
                        var prevPrevLineIndex = prevLineIndex == _mainLineIndex ? (int?)null : prevLineIndex - lineIndex + prevLineIndex;
                        foreach (var tmp in GenerateNextPointEnumerator(prevLineIndex.Value, prevPrevLineIndex, pointRight, canForceParentLines))
                            yield return tmp;

                        // The recursion may have ended the stage and loaded another one, so this
                        // point's settings are stale and it is dropped.
                        if (startedStage != _stage)
                            yield break;

                        prevLineLastPoint = prevLine.GetPrevPoint();

                        if (prevLineLastPoint == null || pointRight > prevLineLastPoint.transform.localPosition.x + prevLineLastPoint.Radius)
                            yield break;
                    }
                    else
                        yield break;
                }

                // If the parent line has nothing at or past this x, y is set from its last point
                // plus this line's offset and the two radii, on this line's side.
                var prevLineNextPointIndex = prevLine.Points.GetStartIndex(pointPos.x);
                if (prevLineNextPointIndex >= prevLine.Points.Count)
                {
                    prevLineNextPointIndex--;
                    var prevLineNextPoint = prevLine.Points[prevLineNextPointIndex];
                    pointPos.y = prevLineNextPoint.transform.localPosition.y + line.YOffset + line.YDirection * (prevLineNextPoint.Radius + radius);
                }
                else
                {
                    var prevLinePrevPointIndex = prevLineNextPointIndex - 1;

                    // Without a usable previous parent point (none, a plateau point, or another
                    // level's point), y is set from the next parent point alone.
                    if (prevLinePrevPointIndex < 0 || prevLine.Points[prevLinePrevPointIndex].IsPlateau || prevLine.Points[prevLinePrevPointIndex].LevelIndex != LevelIndex)
                    {
                        var prevLineNextPoint = prevLine.Points[prevLineNextPointIndex];

                        pointPos.y = prevLineNextPoint.transform.localPosition.y + line.YOffset + line.YDirection * (prevLineNextPoint.Radius + radius);
                    }
                    else
                    {
                        // Takes the edges of the two surrounding parent points on this line's
                        // side, shifts them sideways by their radii, and evaluates the line
                        // through them at this x.
                        var prevPointYEdge = prevLine.Points[prevLinePrevPointIndex].transform.localPosition;
                        prevPointYEdge.y += line.YDirection * prevLine.Points[prevLinePrevPointIndex].Radius;
                        var nextPointYEdge = prevLine.Points[prevLineNextPointIndex].transform.localPosition;
                        nextPointYEdge.y += line.YDirection * prevLine.Points[prevLineNextPointIndex].Radius;

                        var xDirection = line.YDirection * Math.Sign(prevPointYEdge.y - nextPointYEdge.y);

                        prevPointYEdge.x += xDirection * prevLine.Points[prevLinePrevPointIndex].Radius;
                        nextPointYEdge.x += xDirection * prevLine.Points[prevLineNextPointIndex].Radius;

                        pointPos.y = (pointPos.x - prevPointYEdge.x) / (nextPointYEdge.x - prevPointYEdge.x) * (nextPointYEdge.y - prevPointYEdge.y) + prevPointYEdge.y;

                        // Angle of the parent segment from vertical, folded into 0 to 90. 0
                        // becomes 1 so the sine below cannot be zero.
                        var angle = Vector2.Angle((Vector2)(nextPointYEdge - prevPointYEdge), Vector2.up);
                        if (angle == 0f)
                            angle = 1f;
                        else if (angle > 90f)
                            angle = 180f - angle;

                        // Turns the wanted perpendicular gap into a vertical one. A gap of 20
                        // across a 45° slope becomes about 28, and a flat segment keeps 20.
                        pointPos.y += (line.YOffset + line.YDirection * radius) / Mathf.Sin(angle * Mathf.Deg2Rad);

                        // Caps the result. y may go no further outward than a flat offset from the
                        // outer of the two parent edges. For example, edges at 100 and 140,
                        // YDirection 1, offset 10 and radius 20 give a cap of 170.
                        var otherAlgorithmY = 0.0f;
                        if (Math.Sign(nextPointYEdge.y - prevPointYEdge.y) == line.YDirection)
                            otherAlgorithmY = nextPointYEdge.y + line.YOffset + line.YDirection * radius;
                        else
                            otherAlgorithmY = prevPointYEdge.y + line.YOffset + line.YDirection * radius;

                        if (Math.Sign(pointPos.y - otherAlgorithmY) == line.YDirection)
                            pointPos.y = otherAlgorithmY;
                    }
                }
            }
        }

        var newPoint = CreatePoint(style, type, radius, line, lineIndex, false, LevelIndex, _stage, _level, pointPos, direction, rotationSpeed, pointSettings);
        // Only the very first point starts powered. The others wait for
        // ConnectRegularPointsEnumerator.
        newPoint.HasInputCord = isFirstPoint;
        newPoint.HasElectricity = isFirstPoint;
        if (newPoint.CanInputCord)
            _pointsWithoutInput.Add(newPoint);

        // The previous point now has a successor, so it becomes a candidate for a cross-line
        // output cord if it still has none.
        if (prevPoint != null && !prevPoint.IsPlateau && prevPoint.CanOutputCord && !prevPoint.HasOutputCord[0] && !_pointsWithoutOutput.Contains(prevPoint))
            _pointsWithoutOutput.Add(prevPoint);

        line.UpdateDistance(_mainLineStep, false);

        // A style handed to this line is used for this one point, unless a nested step assigned a
        // new one meanwhile.
        if (usedLineStyleIndex == line.StyleIndex)
            ResetLineStyles(line);

        if (!_canEnableLevelPoints)
            newPoint.Disable(true);

        // At the first main-line point of a level's first stage this blocks all objects. The next
        // main-line point then records its x, and that x stays the lower bound.
        if (lineIndex == _mainLineIndex)
        {
            if (_stageIndex == 0 && _mainLineStep == 0)
                _minObjectX = int.MaxValue;
            else if (_minObjectX == int.MaxValue)
                _minObjectX = (int)pointPos.x;
        }

        yield return 1;

        foreach (var part in ConnectRegularPointsEnumerator())
            yield return part;

        if (lineIndex == _mainLineIndex)
            foreach (var part in DoMainLineStepEnumerator(pointRight))
                yield return part;

        // While a forced x is pending, keep adding points to this line until the visibility rule
        // applies again.
        if (forcedRightPos.HasValue)
            foreach (var tmp in GenerateNextPointEnumerator(lineIndex, prevLineIndex, forcedRightPos, canForceParentLines))
                yield return tmp;
    }

    /// <summary>
    /// Advances the main line by one step. On the last step of a stage, it first pulls the side
    /// lines up to the new point, then places objects, builds the plateau after the level's last
    /// stage, and moves to the next stage.
    /// </summary>
    private IEnumerable<int> DoMainLineStepEnumerator(float newPointRight)
    {
        _mainLineStep++;

        UpdateLineStyles();

        var isEndOfStage = _mainLineStep >= _stage.StepCount;
        if (isEndOfStage)
            foreach (var tmp in GenerateNextPoints(newPointRight))
                yield return tmp;

        foreach (var tmp in GenerateObjectsEnumerator())
            yield return tmp;

        if (isEndOfStage)
        {
            if (_isLastStageInLevel)
            {
                foreach (var part in GeneratePlateauEnumerator())
                    yield return part;
            }

            // Past the last stage this rolls over into the next level through the property
            // setters.
            StageIndex++;

            yield return 1;
        }
    }

    /// <summary>
    /// Builds the level's plateau right of the last point. It connects the last point to the
    /// plateau with a cord, adds the right portal and its level-complete marker, the plateau's
    /// cords and its puzzle objects. If the level task is not done yet, it hides all of that behind
    /// a locked portal on the first plateau point. It stops regular generation and yields once per
    /// piece.
    /// </summary>
    private IEnumerable<int> GeneratePlateauEnumerator()
    {
        var plateau = _level.Plateau;

        _levelCompleteStatePlateauPoint = null;

        _plateauUnlockedContent.Clear();
        _plateauLockedContent.Clear();

        _canEnableLevelPoints = false;

        var plateauLineIndex = _mainLineIndex;
        var plateauLine = _lines[plateauLineIndex];

        Waypoint lastLevelPoint = null;
        if (Points.Count > 0)
        {
            lastLevelPoint = Points[Points.Count - 1];
            var lastLevelPointPos = (Vector2)lastLevelPoint.transform.localPosition;

            // With level points present, the plateau starts PlateauFromLevelOffset right of the
            // last point at the same height. It is never behind the visible edge outside Restart,
            // and is shifted by plateau.Left so its leftmost extent lands there.
            PlateauAnchor.x = lastLevelPointPos.x + lastLevelPoint.Radius + Consts.Generator.PlateauFromLevelOffset;
            PlateauAnchor.y = lastLevelPointPos.y;

            if (!_isInitializing && PlateauAnchor.x < _maxVisibleX)
                PlateauAnchor.x = _maxVisibleX;

            PlateauAnchor.x -= plateau.Left;
        }
        else
        {
            PlateauAnchor.x = PlateauAnchor.y = 0;
        }

        PlateauAnchorRadius = plateau.Points[0].Radius;

        var plRightPoint = plateau.RightPoint;
        var rightPointPos = plRightPoint.Position + PlateauAnchor;
        _lastPlateauRight = (int)rightPointPos.x - plRightPoint.Radius;
        _lastPlateauRightForNewPoints = (int)rightPointPos.x + plRightPoint.Radius + Consts.Generator.LevelFromPlateauOffset;
        _lastPlateauLeft = (int)PlateauAnchor.x - plateau.Points[0].Radius;
        _canGenerate = false;

        var plateauPoints = new Waypoint[plateau.Points.Length];

        Waypoint rightPoint = null;

        // Captured once, so every plateau piece carries the same level and stage.
        var stage = _stage;
        var level = _level;
        var levelIndex = LevelIndex;

        for (var i = 0; i < plateau.Points.Length; i++)
        {
            var plPoint = plateau.Points[i];
            var style = plPoint.Style;
            var type = plPoint.Type;

            // The layout's right point always becomes a clear-type portal, whatever its data says.
            if (plPoint == plRightPoint)
            {
                style = WaypointStyle.Portal;
                type = Consts.Waypoint.ClearType;
            }

            _genPlateauPosTmp.Set(PlateauAnchor.x + plPoint.Position.x, PlateauAnchor.y + plPoint.Position.y);

            var newPoint = CreatePoint(style, type, plPoint.Radius, plateauLine, plateauLineIndex, true, levelIndex, stage, level, _genPlateauPosTmp, plPoint.Direction, plPoint.RotationSpeed, null);
            plateauPoints[i] = newPoint;

            yield return 1;

            if (plPoint == plRightPoint)
                rightPoint = newPoint;

            _plateauUnlockedContent.Add(newPoint.gameObject);
        }

        if (lastLevelPoint != null)
        {
            foreach (var part in CreateCord(lastLevelPoint, plateauPoints[0], lastLevelPoint.GetConnectorPosition(), plateauPoints[0].GetConnectorPosition(), null))
                yield return 1;

            lastLevelPoint.HasOutputCord[0] = true;
        }

        foreach (var part in GenerateLevelCompleteStatePoint(rightPoint, rightPointPos, plateauLine, plateauLineIndex, levelIndex, stage, level))
        {
            _plateauUnlockedContent.Add(part);
            yield return 1;
        }

        // Kept aside as the unlocked marker. The locked branch below replaces
        // _levelCompleteStateActualPoint.
        _levelCompleteStatePlateauPoint = _levelCompleteStateActualPoint;

        for (var i = 0; i < plateau.Cords.Length; i++)
        {
            var cordDetail = plateau.Cords[i];
            foreach (var cordPart in CreateCord(plateauPoints[cordDetail.SourcePoint], plateauPoints[cordDetail.DestPoint], plateauPoints[cordDetail.SourcePoint].GetConnectorPosition(),
                plateauPoints[cordDetail.DestPoint].GetConnectorPosition(), cordDetail.Distance))
            {
                _plateauUnlockedContent.Add(cordPart);
                yield return 1;
            }
        }

        // Plateau objects take successive object types starting at Puzzle1, one per listed
        // position.
        var objIndex = (int)ObjectType.Puzzle1;
        foreach (var objPos in plateau.ObjectPositions)
        {
            var objPosLocal = objPos;
            objPosLocal.x += (int)PlateauAnchor.x;
            objPosLocal.y += (int)PlateauAnchor.y;

            _plateauUnlockedContent.Add(CreateObject(ObjectPrefabs[objIndex], objPosLocal, new ObjectPosition(objPosLocal.x, rightPoint, rightPoint), new ObjectSettings((ObjectType)objIndex, 0, 1f, 0, 0, null)).gameObject);

            objIndex++;
            yield return 1;
        }

        // With the task already done, the content stays visible, and the emptied list makes
        // Player_TaskCompleted do nothing.
        if (Game.Player.IsCompletedLevelTask)
            _plateauUnlockedContent.Clear();
        else
        {
            foreach (var obj in _plateauUnlockedContent)
                obj.SetActive(false);

            yield return 1;

            // Checked again after the yield, because the task can complete in between. The locked
            // pieces then stop being built.
            if (!Game.Player.IsCompletedLevelTask)
            {
                var plPoint = plateau.Points[0];
                _genPlateauPosTmp.Set(PlateauAnchor.x + plPoint.Position.x, PlateauAnchor.y + plPoint.Position.y);

                var newPoint = CreatePoint(WaypointStyle.Portal, Consts.Waypoint.ClearType, plPoint.Radius, plateauLine, plateauLineIndex, true, levelIndex, stage, level, _genPlateauPosTmp, plPoint.Direction, plPoint.RotationSpeed, null);
                _plateauLockedContent.Add(newPoint.gameObject);

                yield return 1;

                foreach (var part in GenerateLevelCompleteStatePoint(newPoint, _genPlateauPosTmp, plateauLine, plateauLineIndex, levelIndex, stage, level))
                {
                    if (Game.Player.IsCompletedLevelTask)
                        break;

                    _plateauLockedContent.Add(part);
                    yield return 1;
                }
            }
        }
    }

    /// <summary>
    /// Places a level-complete marker above a portal, raised by the portal radius plus 1.5 times
    /// the player's body radius and then by its own radius. It sets the level numbers on the
    /// marker's item, fills in the star count, and cords the marker to the portal.
    /// </summary>
    private IEnumerable<GameObject> GenerateLevelCompleteStatePoint(Waypoint portalPoint, Vector2 pos, Line line, int lineIndex, int levelIndex, Stage stage, Level level)
    {
        pos.y += portalPoint.Radius + (int)(Game.Player.BodyRadius * 1.5f);
        _levelCompleteStateActualPoint = (WaypointLevelCompleteState)CreatePoint(WaypointStyle.LevelCompleteState, Consts.Waypoint.ClearType, 0, line, lineIndex, true, levelIndex, stage, level, pos, 0, 0, null);

        _levelCompleteStateActualPoint.transform.ReplaceYLocal(pos.y + _levelCompleteStateActualPoint.Radius);

        var levelCompleteItem = _levelCompleteStateActualPoint.Item;
        levelCompleteItem.ActualLevelIndex = levelIndex;
        levelCompleteItem.DisplayLevelIndex = GameUI.Instance.DisplayLevelIndex;

        UpdateLevelCompleteStateItem(levelCompleteItem);

        yield return _levelCompleteStateActualPoint.gameObject;

        foreach (var cordPart in CreateCord(portalPoint, _levelCompleteStateActualPoint, portalPoint.GetConnectorPosition(), _levelCompleteStateActualPoint.GetConnectorPosition(), null))
            yield return cordPart;
    }

    /// <summary>
    /// Every point goes into both the shared Points list and its line's list. Cleanup removes it
    /// from both.
    /// </summary>
    private Waypoint CreatePoint(WaypointStyle style, WaypointType type, int radius, Line line, int lineIndex, bool isPlateau, int levelIndex, Stage stage, Level level, Vector3 pos, int direction, int rotationSpeed, WaypointSettings settings)
    {
        var point = (Waypoint)_pool.Get(WaypointPrefabs[(int)style], WaypointContainer);
        point.Configure(style, type, radius, line, lineIndex, isPlateau, levelIndex, stage, level, pos, direction, rotationSpeed, settings);
        Points.Add(point);
        line.Points.Add(point);

        return point;
    }

    /// <summary>
    /// Frees points, objects, cords and connectors left of VisibleTotalWidth behind the visible
    /// edge, and disables the remaining points within VisibleEnabledWidth of it. It then forgets
    /// rejected object slots behind the camera and records the edge it used.
    /// </summary>
    private IEnumerable<int> CleanupInvisibleObjectsEnumerator()
    {
        // The level-point coroutines walk Points by index across frames, so removing entries now
        // would shift those indexes.
        if (LevelPointsCoroutineCount > 0 || _maxVisibleX - _lastInvisibleCleanupX < Consts.World.MinCamMovementPoolCleanup)
            yield break;

        var maxVisibleXForCleanupSession = _maxVisibleX;
        // Example: a visible edge of 5000 with VisibleTotalWidth 3000 frees everything sorted
        // below 2000.
        var invisibleXThreshold = maxVisibleXForCleanupSession - Consts.World.VisibleWidthTotal;
        if (Points.Count > 0)
        {
            var pointIndex = Points.GetStartIndex(maxVisibleXForCleanupSession - Consts.World.VisibleEnabledWidth) - 1;
            while (pointIndex >= 0)
            {
                var point = Points[pointIndex];
                if (point.SortPosition < invisibleXThreshold)
                {
                    point.Line.Points.Remove(point);
                    Points.RemoveAt(pointIndex);
                    _pool.Free(point);
                    _pointsWithoutInput.Remove(point);
                    _pointsWithoutOutput.Remove(point);
                }
                else
                {
                    point.Disable(true);
                }

                pointIndex--;
            }
        }

        if (_worldObjects.Count > 0)
        {
            var objIndex = _worldObjects.GetStartIndex(invisibleXThreshold) - 1;
            while (objIndex >= 0)
            {
                var obj = _worldObjects[objIndex];
                _worldObjects.RemoveAt(objIndex);
                _pool.Free(obj);

                objIndex--;
            }
        }

        if (_otherPooledObjects.Count > 0)
        {
            var objIndex = _otherPooledObjects.GetStartIndex(invisibleXThreshold) - 1;
            while (objIndex >= 0)
            {
                var obj = _otherPooledObjects[objIndex];
                _otherPooledObjects.RemoveAt(objIndex);
                _pool.Free(obj);

                objIndex--;
            }
        }

        yield return 1;

        // A level-point coroutine may have started during the yield, so the rest waits for a later
        // pass.
        if (LevelPointsCoroutineCount > 0)
            yield break;

        var skippedXThreshold = (int)Camera.localPosition.x;
        foreach (var pair in _pendingObjects)
        {
            var j = pair.Value.SkippedPositions.Count - 1;
            while (j >= 0)
            {
                if (pair.Value.SkippedPositions[j].LeftX < skippedXThreshold)
                    pair.Value.SkippedPositions.RemoveAt(j);

                j--;
            }
        }

        _lastInvisibleCleanupX = maxVisibleXForCleanupSession;

        yield return 1;
    }

    public static Level[] Levels { get; set; }

    public int LevelIndex
    {
        get
        {
            return _levelIndex;
        }

        // Wraps back to level 0 after the last level, loads that level and restarts at its first
        // stage.
        private set
        {
            if (value >= Levels.Length)
                _levelIndex = 0;
            else
                _levelIndex = value;
            _level = Levels[_levelIndex];

            StageIndex = 0;
        }
    }

    public int StageIndex
    {
        get
        {
            return _stageIndex;
        }

        // Past the last stage it moves to the next level, whose setter then sets the stage to 0.
        // Otherwise it loads the stage and resets the step, line distances, object gate, line
        // styles and pending objects. It indexes two lines on each side of _mainLineIndex, so the
        // main index must be set first.
        private set
        {
            if (value >= _level.Stages.Length)
            {
                LevelIndex++;
                return;
            }

            _stageIndex = value;
            _isLastStageInLevel = _stageIndex == _level.Stages.Length - 1;
            _stage = _level.Stages[_stageIndex];

            _lines[_mainLineIndex - 2].UpdateStage(_stage, _stage.SecureLineDistance);
            _lines[_mainLineIndex - 1].UpdateStage(_stage, _stage.AuxiliaryLineDistance);
            _lines[_mainLineIndex].UpdateStage(_stage, _stage.MainLineDistance);
            _lines[_mainLineIndex + 1].UpdateStage(_stage, _stage.AuxiliaryLineDistance);
            _lines[_mainLineIndex + 2].UpdateStage(_stage, _stage.SecureLineDistance);

            _mainLineStep = 0;

            if (!_stage.ObjectFrequencies.IsNullOrEmpty())
            {
                _nextObjectGenerationStep = int.MaxValue;
                foreach (var settings in _stage.ObjectFrequencies)
                {
                    if (settings.Frequency < _nextObjectGenerationStep)
                        _nextObjectGenerationStep = settings.Frequency;
                }
            }
            else
            {
                _nextObjectGenerationStep = -1;
            }

            // Every stage starts with default styles and no queued objects.
            ResetLineStyles(_lines);

            foreach (var pair in _pendingObjects)
            {
                pair.Value.Clear();
            }
        }
    }

    private int _levelIndex;
    private int _stageIndex;
    private Stage _stage;
    private Level _level;
    private bool _isLastStageInLevel;

    private bool _isInitializing;

    /// <summary>
    /// The first call builds the five lines and the cord sprite tables, pre-warms the pool, sizes
    /// the visible rect, collects the random prefabs and subscribes to task completion once. Later
    /// calls only empty the lines' point lists.
    /// </summary>
    public void Init()
    {
        if (_lines == null)
        {
            _lines = new Line[SideLineCount * 2 + 1];
            // The two lines on each side get opposite constructor values, 1 and −1, and the main
            // line gets 0.
            _lines[0] = new Line(1);
            _lines[1] = new Line(1);
            _lines[2] = new Line(0);
            _lines[3] = new Line(-1);
            _lines[4] = new Line(-1);

            _mainCordSpriteIds = new int[Consts.Waypoint.LineCordSpriteCount];
            _auxiliaryCordSpriteIds = new int[Consts.Waypoint.LineCordSpriteCount];
            _secureCordSpriteIds = new int[Consts.Waypoint.LineCordSpriteCount];
            for (var i = 0; i < Consts.Waypoint.LineCordSpriteCount; i++)
            {
                _mainCordSpriteIds[i] = CordPrefab.GetSpriteIdByName($"HullCordMain{i + 1:00}");
                _auxiliaryCordSpriteIds[i] = CordPrefab.GetSpriteIdByName($"HullCordAuxiliary{i + 1:00}");
                _secureCordSpriteIds[i] = CordPrefab.GetSpriteIdByName($"HullCordSecure{i + 1:00}");
            }

            _lineCordRand = new UniqueRandom[_lines.Length];
            for (var i = 0; i < _lineCordRand.Length; i++)
                _lineCordRand[i] = new UniqueRandom(0, Consts.Waypoint.LineCordSpriteCount);

            // Pool sizes per style: regular points and disabled points are needed most often,
            // portals and markers rarely.
            foreach (var prefab in WaypointPrefabs)
            {
                int prefabCount;
                switch (prefab.Style)
                {
                    case WaypointStyle.Disabled:
                        prefabCount = 40;
                        break;

                    case WaypointStyle.Regular:
                        prefabCount = 100;
                        break;

                    case WaypointStyle.Connector:
                        prefabCount = MaxExpectedPoints;
                        break;

                    case WaypointStyle.Portal:
                    case WaypointStyle.LevelCompleteState:
                        prefabCount = 2;
                        break;

                    default:
                        prefabCount = 20;
                        break;
                }
                _pool.Prepare(prefab, WaypointContainer, prefabCount);
            }

            _pool.Prepare(CordPrefab, CordContainer, 100);

            foreach (var prefab in ObjectPrefabs)
            {
                int prefabCount;
                if (prefab.Type.In(ObjectType.Puzzle1, ObjectType.Puzzle2, ObjectType.Puzzle3))
                    prefabCount = 1;
                else if (prefab.IsNegative)
                    prefabCount = 7;
                else prefabCount = 5;
                _pool.Prepare(prefab, prefab.IsNegative ? NegativeObjectContainer : PositiveObjectContainer, prefabCount);
            }

            _visibleRect.width = WorldCamera.Width;
            _visibleRect.height = WorldCamera.Height;

            var prefabList = new List<WorldObject>();
            foreach (var prefab in ObjectPrefabs)
            {
                if (prefab.CanRandom)
                    prefabList.Add(prefab);
            }
            _randomObjectPrefabs = prefabList.ToArray();

            Game.Player.TaskCompleted += Player_TaskCompleted;
        }
        else
        {
            // The pool and Points are cleared by Restart before this runs.
            foreach (var line in _lines)
                line.Points.Clear();
        }
    }

    /// <summary>
    /// Increments every coroutine index, so running generator and level-point coroutines exit at
    /// their next check.
    /// </summary>
    public void StopGenerator()
    {
        _generatorCoroutineIndex++;

        _disablePointsCoroutineIndex++;
        _enablePointsCoroutineIndex++;
        LevelPointsCoroutineCount = 0;
    }

    /// <summary>
    /// Re-enables the points from the revive point, or from the last cleanup margin, onward that
    /// match the player's level and plateau state. If no revive point is given, it picks the first
    /// regular main-line point among them.
    /// </summary>
    public Waypoint Revive(Waypoint playerRevivePoint)
    {
        var playerLine = _lines[_mainLineIndex];
        var maxSortPosition = _lastInvisibleCleanupX - Consts.World.VisibleEnabledWidth;
        if (playerRevivePoint != null && playerRevivePoint.SortPosition < maxSortPosition)
            maxSortPosition = playerRevivePoint.SortPosition;

        foreach (var point in Points)
        {
            if (point.LevelIndex == Game.Player.LevelIndex && point.IsPlateau == Game.Player.IsLevelPlateau && point.SortPosition >= maxSortPosition)
            {
                if (playerRevivePoint == null && point.Style == WaypointStyle.Regular && point.Line == playerLine)
                    playerRevivePoint = point;

                // Assigns Radius its own value so the property setter runs again for the current
                // radius.
                point.Radius = point.Radius;
                point.Enable(true);
            }
        }

        return playerRevivePoint;
    }

    /// <summary>
    /// Resets all state, rebuilds the start of the player's level synchronously with
    /// _isInitializing set, centres the camera on the start, then starts a fresh generator
    /// coroutine. The finally block clears the flag even if generation throws.
    /// </summary>
    public void Restart()
    {
        _isInitializing = true;
        try
        {
            _levelCompleteStatePlateauPoint = null;

            _plateauUnlockedContent.Clear();
            _plateauLockedContent.Clear();

            _pointsWithoutInput.Clear();
            _pointsWithoutOutput.Clear();

            _canEnableLevelPoints = true;

            _lastPlateauLeft = int.MaxValue;
            _lastPlateauRight = int.MinValue;
            _lastPlateauRightForNewPoints = int.MinValue;
            _lastInvisibleCleanupX = 0;

            _pool.FreeAll();
            Points.Clear();
            _worldObjects.Clear();
            _otherPooledObjects.Clear();
            Init();
            // Must be set before LevelIndex below, because the stage setter indexes the lines
            // around it.
            _mainLineIndex = SideLineCount;

            _canGenerate = true;

            _visibleRect.x = float.MinValue;

            _maxVisibleX = int.MinValue;

            LevelIndex = Game.Player.LevelIndex;

            var isStartPointInitialized = false;
            Vector2 pos;
            // Restarting on a plateau builds the last stage's plateau synchronously; the empty
            // loop just drains it. StageIndex++ then rolls over into the next level.
            if (Game.Player.IsLevelPlateau)
            {
                StageIndex = _level.Stages.Length - 1;
                foreach (var tmp in GeneratePlateauEnumerator())
                {
                }
                StageIndex++;

                InitializedStartPoint.InvokeThreadSafe(Instance, EventArgs.Empty);
                isStartPointInitialized = true;

                pos = GetStartPoint().transform.localPosition;
            }
            else
            {
                pos = Vector2.zero;
            }

            pos -= WorldCamera.Center;

            Camera.ReplaceXYLocal(pos);

            // Lifts _maxVisibleX from int.MinValue to the camera's right edge before the first
            // points are placed.
            MoveForward();

            foreach (var tmp in GenerateNextPoints())
            {
                if (!isStartPointInitialized && Points.Count > 0)
                {
                    InitializedStartPoint.InvokeThreadSafe(Instance, EventArgs.Empty);
                    isStartPointInitialized = true;
                }
            }
        }
        finally
        {
            _isInitializing = false;
        }

        WorldCamera.Instance.UpdatePosition();

        StopGenerator();
        Game.Instance.StartCoroutine(GeneratorCoroutine());
    }

    private int _generatorCoroutineIndex = -1;

    private void Start()
    {
        Game.Player.StarCountChanged += Player_StarCountChanged;
    }

    /// <summary>
    /// Each frame it checks whether the camera advanced, then runs point generation and cleanup.
    /// While frames stay under LagDeltaTime it yields after every piece. Once one frame is slow,
    /// the rest of that enumerator runs to completion within the current frame. A newer coroutine
    /// or StopGenerator ends it.
    /// </summary>
    private System.Collections.IEnumerator GeneratorCoroutine()
    {
        var coroutineIndex = ++_generatorCoroutineIndex;

        while (true)
        {
            var isNormalSpeed = true;

            var hasMovedForward = MoveForward();
            if (hasMovedForward)
            {
                foreach (var tmp in GenerateNextPoints())
                    if (isNormalSpeed)
                    {
                        yield return null;
                        if (coroutineIndex != _generatorCoroutineIndex)
                            yield break;

                        if (Time.deltaTime >= LagDeltaTime)
                            isNormalSpeed = false;

                        // Collects camera movement seen during generation, so the cleanup pass
                        // below still runs.
                        hasMovedForward = MoveForward() || hasMovedForward;
                    }
            }

            if (hasMovedForward)
            {
                foreach (var tmp in CleanupInvisibleObjectsEnumerator())
                    if (isNormalSpeed)
                    {
                        yield return null;
                        if (coroutineIndex != _generatorCoroutineIndex)
                            yield break;

                        if (Time.deltaTime >= LagDeltaTime)
                            isNormalSpeed = false;

                        MoveForward();
                    }
            }

            yield return null;
            if (coroutineIndex != _generatorCoroutineIndex)
                yield break;
        }
    }

    private Rect _visibleRect = new Rect(0, 0, 0, 0);

    /// <summary>
    /// Copies the camera position into the visible rect. It raises _maxVisibleX only when the right
    /// edge passes it by more than MinUpdateStepPixels, and returns whether it did. With the mark
    /// at 1000 and a step of 50, an edge at 1040 returns false and 1060 returns true.
    /// </summary>
    private bool MoveForward()
    {
        var camPos = Camera.localPosition;
        _visibleRect.x = camPos.x;
        _visibleRect.y = camPos.y;

        if (_visibleRect.xMax > _maxVisibleX + Consts.Generator.MinUpdateStepPixels)
            _maxVisibleX = _visibleRect.xMax;
        else
            return false;

        return true;
    }

    private static void UpdateLevelCompleteStateItem(LevelItem item)
    {
        item.Configure(Game.Player.StarCount, false, false, true);
    }

    /// <summary>
    /// Refreshes the marker only while it is shown and belongs to the player's current level.
    /// </summary>
    private void Player_StarCountChanged(Player sender, EventArgs e)
    {
        if (_levelCompleteStateActualPoint != null && _levelCompleteStateActualPoint.gameObject.activeSelf && _levelCompleteStateActualPoint.Item.ActualLevelIndex == Game.Player.LevelIndex)
            UpdateLevelCompleteStateItem(_levelCompleteStateActualPoint.Item);
    }

    /// <summary>
    /// Reveals the hidden plateau and removes the locked portal once the level task completes. It
    /// flashes the screen if the plateau's left edge is already in view, and switches the marker to
    /// the one built with the unlocked content.
    /// </summary>
    private void Player_TaskCompleted(Player sender, EventArgs e)
    {
        if (!Game.Player.IsLevelPlateau && _plateauUnlockedContent.Count > 0)
        {
            if (Camera.localPosition.x + WorldCamera.Width >= _lastPlateauLeft)
                GameScreenFlash.Instance.ShowBlind(Color.white, true);

            foreach (var pt in _plateauLockedContent)
                pt.SetActive(false);
            _plateauLockedContent.Clear();

            foreach (var pt in _plateauUnlockedContent)
                pt.SetActive(true);
            _plateauUnlockedContent.Clear();

            if (_levelCompleteStateActualPoint != null && _levelCompleteStatePlateauPoint != null)
            {
                _levelCompleteStateActualPoint = _levelCompleteStatePlateauPoint;
                _levelCompleteStatePlateauPoint = null;
            }

            UpdateLevelCompleteStateItem(_levelCompleteStateActualPoint.Item);
        }
    }

    /// <summary>
    /// Per object type: settings still waiting for a free slot, and slots rejected for overlap.
    /// Cleared on every stage change.
    /// </summary>
    private class PendingObjectDetail
    {
        public readonly List<ObjectSettings> Objects = new List<ObjectSettings>();
        public readonly List<ObjectPosition> SkippedPositions = new List<ObjectPosition>();

        public void Clear()
        {
            Objects.Clear();
            SkippedPositions.Clear();
        }
    }
}
