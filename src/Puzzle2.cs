/*
 * Puzzle pickup that adds only its object type to PuzzleBase.
 */
using UnityEngine;

public class Puzzle2 : PuzzleBase
{
    public override ObjectType Type
    {
        get
        {
            return ObjectType.Puzzle2;
        }
    }
}
