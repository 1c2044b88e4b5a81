// Stand-in for 2D Toolkit (tk2d): tk2dBaseSprite, tk2dSprite and tk2dSlicedSprite. A sprite keeps its collection, sprite
// id and name, colour, scale and visibility; nothing is drawn.
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
    private tk2dSpriteCollectionData collection;
    private int currentSpriteId;
    private bool visible = true;
    private int sortingOrder;

    public Color color = Color.white;
    public Vector3 scale = Vector3.one;

    public tk2dSpriteCollectionData Collection
    {
        get
        {
            if (collection == null)
            {
                // The unwritten prefab gives every sprite a collection: it is kept on the sprite's own object.
                collection = GetComponent<tk2dSpriteCollectionData>() ?? gameObject.AddComponent<tk2dSpriteCollectionData>();
            }
            return collection;
        }
        set { collection = value; }
    }

    public int spriteId
    {
        get { return currentSpriteId; }
        set { currentSpriteId = value; }
    }

    public tk2dSpriteDefinition CurrentSprite
    {
        get
        {
            tk2dSpriteDefinition definition = Collection.GetDefinition(currentSpriteId);
            if (definition == null)
            {
                // A sprite of the unwritten prefab shows the sprite named after its object until one is set.
                currentSpriteId = Collection.GetSpriteIdByName(name);
                definition = Collection.GetDefinition(currentSpriteId);
            }
            return definition;
        }
    }

    public bool IsVisible
    {
        get { return visible; }
    }

    public int SortingOrder
    {
        get { return renderer != null ? renderer.sortingOrder : sortingOrder; }
        set
        {
            sortingOrder = value;
            if (renderer != null)
            {
                renderer.sortingOrder = value;
            }
        }
    }

    public bool SetSprite(string spriteName)
    {
        int id = Collection.GetSpriteIdByName(spriteName);
        if (id == -1)
        {
            return false;
        }
        currentSpriteId = id;
        return true;
    }

    public bool SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
    {
        if (newCollection != null)
        {
            collection = newCollection;
        }
        return SetSprite(spriteName);
    }

    public void SetSprite(int newSpriteId)
    {
        currentSpriteId = newSpriteId;
    }

    public void SetVisible(bool show)
    {
        visible = show;
    }
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
    public Vector2 dimensions = new Vector2(50f, 50f);
}
