// Replacement for 2D Toolkit (tk2d): a sprite collection, i.e. a list of sprite definitions looked up by name.
using UnityEngine;

public class tk2dSpriteCollectionData : MonoBehaviour
{
    public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

    public int GetSpriteIdByName(string name)
    {
        for (int i = 0; i < spriteDefinitions.Length; i++)
        {
            if (spriteDefinitions[i].name == name)
            {
                return i;
            }
        }

        return -1;
    }
}
