/*
 * The pages of one tutorial, held as serialized GameObjects.
 */
using System;
using UnityEngine;

[Serializable]
public class TutorialItem
{
    public GameObject[] Pages;
}
