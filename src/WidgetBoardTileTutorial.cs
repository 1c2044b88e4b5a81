/*
 * Marks one tutorial board tile: InitTile stores its grid position and caches the child numbie and
 * its own sprite, which stay null until it is called.
 */
using TaldaRio;
using UnityEngine;


public class WidgetBoardTileTutorial : WidgetContainer
{
    public WidgetNumbieTutorial numbie { get; private set; }

    public tk2dSprite tileSprite { get; private set; }

    public int posX { get; private set; }

    public int posY { get; private set; }

    public bool selected = false;

    public void InitTile(int _posX, int _posY)
    {
        posX = _posX;
        posY = _posY;
        numbie = GetComponentInChildren<WidgetNumbieTutorial>();
        tileSprite = GetComponent<tk2dSprite>();
    }
}
