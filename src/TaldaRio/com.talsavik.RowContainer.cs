/*
 * Lays out copies of the CellContent template in a grid inside a horizontally scrolling
 * ScrollZone. BuildGrid clears the old grid, then clones and places every cell column by column.
 * It caches each slot's position and each cell's index, and calls OnCellInit per cell. Sorting and
 * visibility are requested by setting flags and carried out in LateUpdate. A sort waits two
 * seconds and for scrolling to stop, then moves each cell to the cached position of its new slot.
 * Scrolling moves this object's x and schedules a visibility pass, which toggles cells by their
 * distance from the screen centre.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class RowContainer : Node
    {
        public delegate void OnCellInitDelegate(GameObject cellContent, int col, int row, int pos);
        public delegate void OnInitFinishedDelegate();
        public delegate int SortMethodDelegate(GameObject a, GameObject b);

        /// <summary>
        /// Added to the sorting order of the whole hierarchy each time a grid is built.
        /// </summary>
        public int SortingOrderOffet = 0;
        public int Rows { get; private set; }
        public int Columns { get; private set; }
        public GameObject CellContent = null;
        public List<GameObject> Cells = new List<GameObject>();
        public List<GameObject> CellsInitial = new List<GameObject>();
        /// <summary>
        /// Position of each slot by index. After a sort or reset, the cell at index i moves to
        /// entry i, so cells trade places without recomputing the layout.
        /// </summary>
        private Vector2[] positionCache = new Vector2[0];
        /// <summary>
        /// Maps each cell to its slot index. Clear empties it, so the Add calls in InitializeGrid
        /// do not meet keys already present.
        /// </summary>
        private Dictionary<GameObject, int> indexCache = new Dictionary<GameObject, int>();
        public int CellCount { get; private set; }
        public float MarginH = 10; // horizontal an vertical margin
        public float MarginV = 10;
        public float RowDisplacement = -0.25f;
        public float RotationMin = -4;
        public float RotationMax = 4;
        public Vector2 CellSize { get; private set; }
        public int SpawnRate = 20;
        public bool IsBuilding { get; private set; }
        public bool RefreshVisibilityPending { get; private set; }
        public bool SortPending { get; private set; }
        public ScrollZone ScrollZone { get; private set; }
        /// <summary>
        /// The range of Cells that PerformSortCells sorts; BuildGrid sets it to the whole list.
        /// RefreshVisibility also walks only the first SortLength cells.
        /// </summary>
        public int SortIndex = 0;
        public int SortLength = 0;
        public float Width { get; private set; }
        public float Height { get; private set; }
        public OnCellInitDelegate OnCellInit;
        public OnInitFinishedDelegate OnInitFinished;
        public SortMethodDelegate SortMethod;
        /// <summary>
        /// While false, slots are numbered down each column: with 2 rows, column 1 row 0 is index
        /// 2.
        /// </summary>
        private bool RowMajorOrder = false;
        public bool DeactivateOnHidden = false;
        int cellsSpawned;
        float nextSort;
        private float centerDisplacement;
        private float cameraWidth;
        private float cameraWidthHalf;
        CellSorter sorter = new CellSorter();

        protected override void OnAwake()
        {
            base.OnAwake();

            sorter.Owner = this;
            // (-1, -1) marks the size as unmeasured until InitializeGrid reads the first cell's
            // renderer bounds. Clear keeps it, so later builds reuse that size.
            CellSize = new Vector2(-1, -1);
            ScrollZone = this.GetOrAddComponent<ScrollZone>();
            ScrollZone.OnContainsPoint += OnContainsPoint;
            ScrollZone.OnScrolled += OnScrolled;
            ScrollZone.ShouldLimitScroll = true;
            ScrollZone.PropagateTouch = true;
            ScrollZone.ScrollLimitsX = Vector2.zero;
            ScrollZone.ScrollLimitsY = Vector2.zero;
            // Needs an object named GameCamera with a tk2dCamera; its width drives visibility and
            // scroll limits.
            cameraWidth = GameObject.Find("GameCamera").GetComponent<tk2dCamera>().ScreenExtents.width;
            cameraWidthHalf = cameraWidth * 0.5f;
        }

        protected override void OnDie()
        {
            ScrollZone.OnContainsPoint -= OnContainsPoint;
            ScrollZone.OnScrolled -= OnScrolled;
            Clear();
        }

        #region Cells and grid management
        public void Clear()
        {
            for (int j = Cells.Count - 1; j >= 0; j--)
                Destroy(Cells[j]);

            Cells.Clear();
            CellsInitial.Clear();
            indexCache.Clear();
            SortPending = false;
            SortLength = 0;
            Rows = 0;
            Columns = 0;
        }

        private void SpawnCells(int cellsToSpawn) {
            for (int j = 0; j < cellsToSpawn; j++) {
                GameObject cell = Instantiate(CellContent) as GameObject;
                cell.transform.parent = gameObject.transform;
                cell.SetActive(false);
                
                Cells.Add(cell);
            }
        }

        public bool BuildGrid(int numCells, int rows = 2)
        {
            // The grid is only built when a template and a cell callback are set; OnInitFinished
            // is optional.
            if (rows <= 0 || numCells <= 0 || CellContent == null || OnCellInit == null)
                return false;

            Clear();

            IsBuilding = true;
            CellCount = numCells;
            Rows = rows;
            // 7 cells in 2 rows give 4 columns; the eighth slot, index 7, is skipped by the range
            // check in InitializeGrid.
            Columns = Mathf.CeilToInt((float)CellCount / (float)rows);
            
            Array.Resize(ref positionCache, CellCount);
            cellsSpawned = 0;
            SpawnCells(CellCount);

            InitializeGrid();
            return true;
        }

        private void InitializeGrid()
        {
            for (int c = 0; c < Columns; c++)
                for (int r = 0; r < Rows; r++)
                {
                    int index = !RowMajorOrder ? r + (c * Rows) : c + (r * Columns);
                    if (index >= 0 && index < Cells.Count)
                    {
                        GameObject cell = Cells[index];

                        cell.SetActive(true);
                        cell.name = string.Format("Cell_i{0}_c{1}_r{2}", index, c, r);

                        if ( CellSize.x < 0 && CellSize.y < 0 ) {
                            CellSize = new Vector2(cell.renderer.bounds.size.x, cell.renderer.bounds.size.y);
                        }

                        // Take CellSize (100, 80), both margins 10, 2 rows and RowDisplacement
                        // -0.25. Column 2 sits at x = 105·2 + 50 = 260; rows 0 and 1 sit at y =
                        // -85·0.5 = -42.5 and -85·1.5 = -127.5.
                        float x = (CellSize.x + MarginH * .5f) * c + CellSize.x * .5f;
                        float y = -(CellSize.y + MarginV * .5f) * (r - Rows * RowDisplacement);

                        cell.transform.localPosition = new Vector3(x, y, 0);

                        // The range always includes 0, since the lower end is clamped to at most 0
                        // and the upper to at least 0.
                        float deltaRot = UnityEngine.Random.Range(Mathf.Min(RotationMin, 0), Mathf.Max(0, RotationMax));
                        cell.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, deltaRot));

                        positionCache[index] = cell.transform.localPosition;
                        indexCache.Add(cell, index);
                        
                        // Cells carrying a Node report visibility changes, which schedules another
                        // visibility pass.
                        cell.GetComponent<Node>().NullChain( node => {
                            node.OnPostVisilibity = OnCellVisibilityChanged;
                            return node;
                        } );

                        OnCellInit(Cells[index], c, r, index);
                    }
                }

            gameObject.IncSortingOrderRecursively(SortingOrderOffet);
            ComputeExtents(Rows, Columns);
            ComputeScrollLimits();
            CellsInitial.AddRange(Cells);
            SortIndex = 0;
            SortLength = Cells.Count;
            RefreshCells();
            IsBuilding = false;
            if (OnInitFinished != null)
                OnInitFinished();
        }

        private void PerformSortCells()
        {
            // LateUpdate calls this only while the scroll zone is idle, and it waits until the
            // time set by SortCells has passed.
            if (nextSort < Time.time)
            {
                // With no SortMethod every comparison returns 0, and List.Sort is not stable, so
                // the order may still change.
                Cells.Sort(SortIndex, SortLength, sorter);
                for (int i = 0; i < SortLength; i++)
                {
                    indexCache[Cells[i]] = i;
                    Cells[i].transform.localPosition = positionCache[i];
                }
                RefreshCells();
                SortPending = false;
            }
        }

        public void SortCells()
        {
            if (!SortPending)
            {
                // Further calls while a sort is pending keep the first deadline, so a burst of
                // requests sorts once, about two seconds after the first.
                SortPending = true;
                nextSort = Time.time + 2;
            }
        }

        public void ResetOrder()
        {
            // Puts cells back in build order, each at the slot InitializeGrid first gave it.
            if (CellsInitial.Count > 0)
            {
                Cells.Clear();
                Cells.AddRange(CellsInitial);

                for (int i = 0; i < Cells.Count; i++)
                {
                    indexCache[Cells[i]] = i;
                    Cells[i].transform.localPosition = positionCache[i];
                }

                RefreshCells();
            }
        }

        public void RefreshCells()
        {
            RefreshVisibilityPending = true;
        }

        bool IsCellVisible(int idx)
        {
            return idx >= 0 && idx < Cells.Count ? Cells[idx].IsVisible() : false;
        }

        void OnCellVisibilityChanged(Node node, bool visible)
        {
            RefreshCells();
        }

        public void RefreshVisibility()
        {
            for (int i = 0; i < SortLength; i++)
                ComputeCellVisibility(i);
            RefreshVisibilityPending = false;
        }

        private void ComputeCellVisibility(GameObject obj) {
            // A cell counts as visible when its world x is within half the camera width plus one
            // cell width of x = 0. A 1024-wide camera and 100-wide cells give |x| ≤ 612.
            bool isVisible = Mathf.Abs(obj.transform.position.x) <= cameraWidthHalf + CellSize.x;

            if (DeactivateOnHidden) {
                if (isVisible == obj.IsActive()) return;
            }

            // Without DeactivateOnHidden only the child named MainPanel is toggled, and the cell
            // itself stays active.
            if (DeactivateOnHidden)
                obj.SetActive(isVisible);
            else {
                Transform mainpanel = obj.transform.FindChild("MainPanel");
                if (mainpanel != null) mainpanel.SetActive(isVisible);
            }
        }

        private void ComputeCellVisibility(int idx) {
            if (idx >= 0 && idx < Cells.Count)
                ComputeCellVisibility(Cells[idx]);
        }

        #region Updaters
        void LateUpdate()
        {
            if (!ScrollZone.IsMoving && !ScrollZone.IsDragging && SortPending)
                PerformSortCells();
            // This runs after the sort in the same frame, because PerformSortCells moves cells and
            // sets this flag.
            if (RefreshVisibilityPending)
                RefreshVisibility();
        }

        protected override void OnActiveChanged(bool bEnable)
        {
            base.OnActiveChanged(bEnable);

            if (bEnable)
                RefreshCells();
        }
        #endregion
        #endregion

        #region Scrolling and touch handling
        public void ComputeExtents(int numRows, int numCols) {
            Rows = numRows;
            Columns = numCols;
            // Each gap counts half a margin and the trailing gap is dropped: 4 columns of 100 with
            // MarginH 10 give 4·105 - 5 = 415.
            Height = numRows * (CellSize.y + MarginV * 0.5f) - MarginV * 0.5f;
            Width = numCols * (CellSize.x + MarginH * 0.5f) - MarginH * 0.5f;
        }
        public void ComputeScrollLimits(float pad = 0, float springDistance = +128)
        {
            // At the lower limit the grid's right edge, x + Width, lines up with cameraWidth +
            // pad; the upper limit is the current x.
            ScrollZone.ScrollLimitsX.x = cameraWidth - Width + pad;
            ScrollZone.ScrollLimitsX.y = gameObject.transform.localPosition.x;
            float springTotal = springDistance * 2.0f; // accounts for limits (left and right)
            // Somehow if the cells are lower than the two rows and growing to the right - they are not sticking to the right limit.
            // This is a workaround
            if ( Width >= (cameraWidth + pad - springTotal) ) {
                ScrollZone.ScrollLimitsSpringDistance.x = springDistance;
                Vector2 limits = ScrollZone.ScrollLimitsX;
                limits.x -= ScrollZone.ScrollLimitsSpringDistance.x;
                limits.y += ScrollZone.ScrollLimitsSpringDistance.x;
                if ( limits.magnitude < Width ) // verify if still possible to scroll...
                    ScrollZone.ScrollLimitsX = limits;
            }
            else {
                // Narrower grids are held at the upper limit with no spring.
                Vector2 scrollPosition = ScrollZone.ScrollPosition;
                scrollPosition.x = ScrollZone.ScrollLimitsX.y;
                ScrollZone.ScrollPosition = scrollPosition;
                ScrollZone.ScrollLimitsSpringDistance.x = 0f;
            }

            // ScrollTo subtracts the requested column's centre x, computed as in InitializeGrid,
            // from this offset.
            centerDisplacement = (cameraWidth + pad) * 0.5f - gameObject.transform.localPosition.x;
        }

        bool OnContainsPoint(Vector2 point)
        {
            return Cells.Count > 0 && GetMaxBounds().Contains2D (point);
        }

        /// <summary>
        /// Copies the scroll position to this object's local x so the whole grid moves, then
        /// schedules a visibility pass.
        /// </summary>
        void OnScrolled(ScrollZone zone)
        {
            Vector3 pos = gameObject.transform.localPosition;
            pos.x = zone.ScrollPosition.x;
            gameObject.transform.localPosition = pos;
            RefreshCells();
        }

        public void ScrollTo(int Column) {
            ScrollZone.ForceDisplacemet(new Vector2(-(Column * (CellSize.x + MarginH * 0.5f)) + centerDisplacement - CellSize.x / 2, 0));
        }

        private class CellSorter : IComparer<GameObject>
        {
            public RowContainer Owner;

            #region IComparer<GameObject> Members
            public int Compare(GameObject a, GameObject b)
            {
                return Owner != null && Owner.SortMethod != null ? Owner.SortMethod(a, b) : 0;
            }
            #endregion
        }
        #endregion
    }
}
