/*
 * Runs one button of a three-slot carousel for choosing who to play against: the "SpriteAll",
 * "SpriteFriends" and "SpriteRivals" buttons are siblings under a NumbiesChooseRivalButtonGroup.
 * Each one subscribes MoveToPos to the group's OnButtonPressed. When a side button is touched, it
 * broadcasts through the group, so every sibling rotates one slot in the same direction. The
 * touched button also tells the grandparent popup which list to show. RepositionObj animates each
 * move, and its finish callback clears isMoving, which blocks new touches while that button is
 * still moving.
 */
using TaldaRio;
using UnityEngine;

public class NumbiesChooseRivalButtonWidget : Button {
    private enum Position
    {
        Center,
        Left,
        Right
    }
    private NumbiesChooseRivalButtonGroup buttonGroup;

    private PopupNumbiesChooseRival popupChooseRival;

    private Transform center;
    private Transform right;
    private Transform left;

    /// <summary>
    /// Both values are passed as the duration argument of the move and scale actions in
    /// RepositionObj.
    /// </summary>
    private float scaleSpeed = 0.1f;
    private float moveSpeed = 0.8f;

    private tk2dSprite sprite;
    private int initialSortingOrder;

    /// <summary>
    /// Set only on the touched button, and cleared when its reposition action finishes.
    /// </summary>
    private bool isMoving;
    private Position pos;
    private NodeAction repositionObjMoveAction;

    protected override void OnAwake()
    {
        base.OnAwake();

        center = GetTransform("CenterPlaceholder");
        right = GetTransform("RightPlaceholder");
        left = GetTransform("LeftPlaceholder");

        sprite = GetComponent<tk2dSprite>();

        buttonGroup = transform.parent.GetComponent<NumbiesChooseRivalButtonGroup>();
        // Removing before adding keeps MoveToPos registered once, even if OnAwake runs again on
        // the same group.
        buttonGroup.OnButtonPressed -= MoveToPos;
        buttonGroup.OnButtonPressed += MoveToPos;

        // The object name picks the starting slot: friends start in the centre, all on the right,
        // rivals on the left.
        switch (gameObject.name)
        {
            case "SpriteAll":
                transform.localPosition = right.localPosition;
                pos = Position.Right;
                break;
            case "SpriteFriends":
                transform.localPosition = center.localPosition;
                pos = Position.Center;
                break;
            case "SpriteRivals":
                transform.localPosition = left.localPosition;
                pos = Position.Left;
                break;
        }

        var button = GetButton(gameObject.name);
        button.OnTouched += _ =>
        {
            // For a side button, direction is true when it sits right of centre and false when it
            // sits left.
            var direction = true;
            if (transform.localPosition.x < center.localPosition.x)
            {
                direction = false;
            }

            // Touching the centred button does nothing, and so does touching a button whose own
            // move has not finished.
            if (transform.localPosition != center.localPosition && !isMoving)
            {
                isMoving = true;
                
                buttonGroup.OnButtonPressed.Invoke(transform.localPosition, direction);
                
                switch (gameObject.name)
                {
                    case "SpriteAll":
                        popupChooseRival.ShowAll();
                        break;
                    case "SpriteFriends":
                        popupChooseRival.HideRivalsAndShowFriends();
                        break;
                    case "SpriteRivals":
                        popupChooseRival.HideFriendsAndShowRivals();
                        break;
                }
            }
        };
    }

    protected override void OnStart()
    {
        base.OnStart();
        initialSortingOrder = sprite.SortingOrder;

        // Looked up in OnStart, two levels up the hierarchy, because the touch handler above needs
        // it.
        popupChooseRival = transform.parent.transform.parent.GetComponent<PopupNumbiesChooseRival>();
    }

    /// <summary>
    /// A moveLeft of true shifts every slot one step left and wraps the left button round to the
    /// right. For example, with Right pressed, Right goes to Center, Center goes to Left and Left
    /// goes to Right. The centre button gets the highest sorting order, initial+1. The wrapping
    /// button gets initial-1, so it passes behind the others.
    /// </summary>
    private void MoveToPos(Vector2 movePos, bool moveLeft)
    {

        switch (pos)
        {
            case Position.Center:

                if (moveLeft)
                {
                    RepositionObj(moveSpeed, left.localPosition, 0.6f);
                    pos = Position.Left;
                    sprite.SortingOrder = initialSortingOrder;
                    break;
                }

                RepositionObj(moveSpeed, right.localPosition, 0.6f);
                pos = Position.Right;
                sprite.SortingOrder = initialSortingOrder;
                break;
            case Position.Left:

                if (moveLeft)
                {
                    // Keeps its current scale, since it moves between two side slots.
                    RepositionObj(moveSpeed, right.localPosition, gameObject.transform.localScale.x);
                    pos = Position.Right;
                    sprite.SortingOrder = initialSortingOrder - 1;
                    break;
                }

                RepositionObj(moveSpeed, center.localPosition, 1);
                pos = Position.Center;
                sprite.SortingOrder = initialSortingOrder + 1;
                break;
            case Position.Right:
                if (moveLeft)
                {
                    RepositionObj(moveSpeed, center.localPosition, 1);
                    pos = Position.Center;
                    sprite.SortingOrder = initialSortingOrder + 1;
                    break;
                }

                RepositionObj(moveSpeed, left.localPosition, gameObject.transform.localScale.x);
                pos = Position.Left;
                sprite.SortingOrder = initialSortingOrder - 1;
                break;

        }
    }

    private void RepositionObj(float _time, Vector3 _pos, float _scale)
    {
        // Stopping the running action first stops two moves from fighting over the transform when
        // presses come quickly.
        if (repositionObjMoveAction != null)
        {
            StopAction(repositionObjMoveAction);
        }

        var moveAction = new NodeActionMoveTo(_time, _pos, false, new Interpolator.ElasticOut());

        repositionObjMoveAction = new NodeActionParallel(moveAction, new NodeActionScaleTo(scaleSpeed, _scale));
        repositionObjMoveAction.OnFinish(_ =>
        {
            // Resets z to 0 after the move, then clears isMoving so this button accepts touches
            // again.
            var pos = transform.localPosition;
            pos.z = 0;
            transform.localPosition = pos;
            isMoving = false;
        });
        RunAction(repositionObjMoveAction);
    }

    /// <summary>
    /// Empty overrides stop the base ScaleUp and ScaleDown steps from running for these carousel
    /// buttons.
    /// </summary>
    protected override void ScaleUp()
    {
    }
    
    protected override void ScaleDown()
    {
    }
}
