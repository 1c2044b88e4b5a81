/*
 * Arranges a transform's active children into a grid of MaxCols cells per row, where rows run
 * along x or y depending on RowOrientation. LayoutInternal first measures children through
 * ComputeLayoutSize to get each row's and column's largest extent and the tallest text label. It
 * pads every cell by twice the spacing and totals the content size. DoLayout then puts each child
 * at the center of its cell, offset by the anchors and corrected for labels, writes it through
 * TransformPositionSetter and raises OnLayoutFinished. Layout runs at once unless a LayoutLater is
 * pending. LayoutLater defers one frame, or until OnEnable if the object is inactive, and the pass
 * clears LayoutPending when it ends.
 */
#region Using

using System;
using TaldaRio.Extensions;
using UnityEngine;

#endregion

namespace TaldaRio
{
    [ExecuteInEditMode]
    public class GridLayout : MonoBehaviour
    {
        public enum Orientation
        {
            Horizontal,
            Vertical,
        }

        public enum Anchor
        {
            TopOrLeft,
            Center,
            BottomOrRight,
        }

        public Orientation RowOrientation;
        /// <summary>
        /// Must be at least 1; it is used as a divisor for every row and column index.
        /// </summary>
        public int MaxCols = 1;
        public bool ForceLayoutEveryFrame;
        public float RowSpacing;
        public float ColSpacing;
        public Anchor AnchorX = Anchor.Center;
        public Anchor AnchorY = Anchor.Center;
        /// <summary>
        /// Called once per placed child with its active index and final x, y; the default writes
        /// localPosition, and the Vector2 conversion sets z to 0.
        /// </summary>
        public Action<int, Transform, float, float> TransformPositionSetter = SetTransformPosition;
        public Action OnLayoutFinished;
        public bool EnableDebug;

        /// <summary>
        /// True from LayoutLater until the deferred pass runs; while set, Layout calls are skipped.
        /// </summary>
        public bool LayoutPending { get; private set; }

        void OnStart()
        {
            Layout();
        }

        void OnEnable()
        {
            // A deferred layout requested while inactive could not start its coroutine, so it is
            // scheduled now.
            if (LayoutPending)
            {
                CoroutineExt.WaitForFramesAndExec(this, 1, _ => LayoutInternal());
            }
        }

        public void LayoutLater()
        {
            // Repeated calls while one is pending collapse into one deferred pass.
            if (!LayoutPending)
            {
                if (EnableDebug)
                {
                    Debug.LogWarning("LayoutLater");
                }

                LayoutPending = true;

                // Coroutines cannot run on an inactive object; the flag stays set so OnEnable
                // schedules the pass later.
                if (gameObject.activeInHierarchy)
                {
                    CoroutineExt.WaitForFramesAndExec(this, 1, _ => LayoutInternal());
                }
            }
            else
            {
                if (EnableDebug)
                {
                    Debug.LogWarning("LayoutLater already called");
                }
            }
        }

        public void Layout()
        {
            if (!LayoutPending)
            {
                // Skipped while a deferred pass is pending, since that pass will lay out the
                // current children anyway.
                LayoutInternal();
            }
        }

        void LayoutInternal()
        {
            if (transform.childCount == 0)
            {
                if (EnableDebug)
                {
                    Debug.LogWarning("LayoutInternal has no childern to layout");
                }

                // Clears the flag so later Layout calls are not blocked forever.
                LayoutPending = false;
                return;
            }

            if (EnableDebug)
            {
                Debug.LogWarning("LayoutInternal");
            }

            // Sized from all children, active or not, so it always has room; for example, 7
            // children with MaxCols 3 give 3 slots.
            var rowSize = new float[(transform.childCount / MaxCols) + 1];
            var colSize = new float[MaxCols];
            float maxLabelHeight = 0.0f;

            ComputeLayoutSize(rowSize, colSize, ref maxLabelHeight);

            var activeCount = transform.ActiveChildren().Count;
            // Ceiling division; 7 active children with MaxCols 3 use 3 rows, and only those rows
            // are padded and counted.
            var usedRows = (activeCount + MaxCols - 1) / MaxCols;

            float rowTotalSize = 0.0f;
            for (var i = 0; i < usedRows; i++)
            {
                // Spacing goes on both sides of a row, so a row 10 tall with RowSpacing 2 takes
                // 14.
                rowSize[i] += 2 * RowSpacing;
                rowTotalSize += rowSize[i];
            }

            float colTotalSize = 0.0f;
            for (var i = 0; i < colSize.Length; i++)
            {
                // Every column is padded and counted even if fewer than MaxCols children are
                // active, so empty columns still take 2 * ColSpacing.
                colSize[i] += 2 * ColSpacing;
                colTotalSize += colSize[i];
            }

            // Horizontal rows stack along y with columns along x; Vertical swaps the two axes.
            var contentSize = RowOrientation == Orientation.Horizontal
                                  ? new Vector2
                                  {
                                      x = colTotalSize,
                                      y = rowTotalSize
                                  }
                                  : new Vector2
                                  {
                                      x = rowTotalSize,
                                      y = colTotalSize
                                  };

            DoLayout(contentSize, rowSize, colSize, maxLabelHeight);
            // Cleared only after placement, so a Layout call made from OnLayoutFinished still
            // runs.
            LayoutPending = false;
        }

        /// <summary>
        /// Folds over the active children by index and fills rowSize and colSize with the largest
        /// child extent on each axis. It returns, through maxLabelHeight, the largest height among
        /// children carrying a tk2dTextMesh.
        /// </summary>
        public void ComputeLayoutSize(float[] rowSize, float[] colSize, ref float maxLabelHeight)
        {
            float currentRowSize = 0;

            maxLabelHeight = transform.ActiveChildren().Aggregate(maxLabelHeight, (acc, i, child) =>
            {
                var childSize = Size(child);
                var row = i / MaxCols;
                var col = i % MaxCols;

                if (col == 0)
                {
                    // currentRowSize always stays 0, so this resets the row's entry at its first
                    // cell and the row's size becomes the max over its own children only.
                    rowSize[row] = currentRowSize;
                    currentRowSize = 0;
                }

                if (RowOrientation == Orientation.Horizontal)
                {
                    // In Horizontal mode a row is as tall as its tallest child and a column as
                    // wide as its widest; for example, heights 3 and 5 in one row give 5.
                    rowSize[row] = Math.Max(rowSize[row], childSize.y);
                    colSize[col] = Math.Max(colSize[col], childSize.x);
                }
                else
                {
                    rowSize[row] = Math.Max(rowSize[row], childSize.x);
                    colSize[col] = Math.Max(colSize[col], childSize.y);
                }

                if (child.HasComponent<tk2dTextMesh>())
                {
                    return Math.Max(acc, childSize.y);
                }

                return acc;
            });
        }

        void DoLayout(Vector2 contentSize, float[] rowSize, float[] colSize, float maxLabelHeight)
        {
            // Compute overall row & column offsets first.
            float initialRowOrientationOffset = RowOrientation == Orientation.Horizontal
                                                    ? ApplyAnchor(AnchorY, contentSize.y) 
                                                    : ApplyAnchor(AnchorX, contentSize.x);
            // Anchor offsets are distances along each axis from the origin to where the content
            // starts.
            float initialColOrientationOffset = RowOrientation == Orientation.Horizontal
                                                    ? ApplyAnchor(AnchorX, contentSize.x) 
                                                    : ApplyAnchor(AnchorY, contentSize.y);

            // Modified inside loop (hence why we create these variables off
            // the initial values rather than just using
            // initial{Row,Col}OrientationOffset).
            float rowOrientationOffset = initialRowOrientationOffset - RowSpacing;
            // Starting one spacing back offsets the padding added to the first cell, so the first
            // cell's center sits half its unpadded size past the anchor.
            float colOrientationOffset = initialColOrientationOffset - ColSpacing;

            // Now actually position objects.
            transform.ActiveChildren().ForEach((i, child) =>
            {
                if (EnableDebug)
                {
                    Debug.LogWarning("DoLayout: " + i);
                }

                var row = i / MaxCols;
                var col = i % MaxCols;
                if (col == 0)
                {
                    // At each row's first cell the column position returns to its start and the
                    // row position advances by the previous row's padded size.
                    colOrientationOffset = initialColOrientationOffset - ColSpacing;

                    if (row > 0)
                    {
                        rowOrientationOffset += rowSize[row - 1];
                    }
                }

                float x;
                float y;
                if (RowOrientation == Orientation.Horizontal)
                {
                    // For example, with Center anchor and content width 30, initial offset is -15;
                    // with ColSpacing 1 and column 8 wide padded to 10, x = -15 - 1 + 5 = -11.
                    x = colOrientationOffset + colSize[col] / 2f;
                    y = rowOrientationOffset + rowSize[row] / 2f;
                }
                else
                {
                    x = rowOrientationOffset + rowSize[row] / 2f;
                    y = colOrientationOffset + colSize[col] / 2f;
                }
                // Offsets grow downward, so negating turns them into y-up coordinates: TopOrLeft
                // places content below the origin and BottomOrRight above it.
                y = -y;
                y += LabelAdjustmentY(child, maxLabelHeight);

                TransformPositionSetter(i, child, x, y);
                // Advances by the padded column width so the next cell starts after this one.
                colOrientationOffset += colSize[col];
            });

            if (OnLayoutFinished != null)
            {
                OnLayoutFinished();
            }
        }

        /// <summary>
        /// For example, TopOrLeft gives 0 (content starts at the origin), Center with size 30 gives
        /// -15 and BottomOrRight gives -30, so the content ends at the origin.
        /// </summary>
        static float ApplyAnchor(Anchor anchor, float contentSize)
        {
            switch (anchor)
            {
                case Anchor.TopOrLeft:
                    return 0;
                case Anchor.Center:
                    return -contentSize/2;
                case Anchor.BottomOrRight:
                    return -contentSize;
                default:
                    // Only reachable with a value outside the three declared anchors.
                    throw new ArgumentOutOfRangeException("anchor");
            }
        }

        /// <summary>
        /// Returns 0 for children without a tk2dTextMesh. For a label it shifts by half the gap
        /// between the tallest label and this child, then back by half the gap between the
        /// estimated text height and the child; for example, max 10, child 6 and text 8 give 2 - 1
        /// = 1.
        /// </summary>
        static float LabelAdjustmentY(Transform child, float maxLabelHeight)
        {
            float y = 0;
            var label = child.GetComponent<tk2dTextMesh>();

            if (label != null)
            {
                var text = label.text;
                var labelHeight = label.GetEstimatedMeshBoundsForString(text).size.y;
                var childHeight = Size(child).y;
                y += (maxLabelHeight - childHeight) / 2;
                y -= (labelHeight - childHeight) / 2;
            }

            return y;
        }

        public static void SetTransformPosition(int index, Transform transform, float x, float y)
        {
            transform.localPosition = new Vector2 {x = x, y = y};
        }

        /// <summary>
        /// Prefers the shared mesh bounds times localScale, which ignores any parent scale.
        /// Otherwise it uses the renderer's world bounds, and as a last resort GetMaxBounds.
        /// </summary>
        static Vector2 Size(Transform transform)
        {
            var meshFilter = transform.GetComponent<MeshFilter>();
            if (meshFilter != null && meshFilter.sharedMesh != null)
            {
                var meshSize = meshFilter.sharedMesh.bounds;
                return meshSize.size.Scaled(transform.localScale);
            }

            var renderer = transform.renderer;
            if (renderer != null)
            {
                var bounds = renderer.bounds;
                return bounds.size;
            }

            return transform.GetMaxBounds().size;
        }
    }
}
