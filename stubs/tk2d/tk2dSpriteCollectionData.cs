// Stand-in for 2D Toolkit (tk2d): tk2dSpriteCollectionData and tk2dSpriteDefinition. The collection's sprite list lives in
// the unwritten asset, so every sprite name asked for gets an id, kept per name.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition
{
    public string name;
    public Material materialInst;
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
    public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

    private readonly Dictionary<string, int> spriteIds = new Dictionary<string, int>();

    public tk2dSpriteCollectionData inst
    {
        get { return this; }
    }

    public int GetSpriteIdByName(string spriteName)
    {
        if (spriteName == null)
        {
            return -1;
        }
        int id;
        if (!spriteIds.TryGetValue(spriteName, out id))
        {
            for (id = 0; id < spriteDefinitions.Length; id++)
            {
                if (spriteDefinitions[id] != null && spriteDefinitions[id].name == spriteName)
                {
                    spriteIds[spriteName] = id;
                    return id;
                }
            }
            id = spriteDefinitions.Length;
            System.Array.Resize(ref spriteDefinitions, id + 1);
            spriteDefinitions[id] = new tk2dSpriteDefinition { name = spriteName };
            spriteIds[spriteName] = id;
        }
        return id;
    }

    internal tk2dSpriteDefinition GetDefinition(int id)
    {
        return id >= 0 && id < spriteDefinitions.Length ? spriteDefinitions[id] : null;
    }
}
