/*
 * Lays out the board as a width-by-height grid of WidgetBoardTile objects, each stacking deep
 * layers of numbies, and keeps it in step with the server. UpdateSelections animates only
 * selections not yet shown. When the server's history disagrees with the local one, it rebuilds
 * the grid and replays every press without animation. UpdateEnabledNumbies greys the previous line
 * of allowed tiles and lights the new one in a timed sweep.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;

public class WidgetGameBoard : WidgetContainer
{
	public GameObject WidgetBoardTile;
	
	private const float BLOCK_TILE_SPEED = 0.05f;
	
	private List<Square> board;
	private int width;
	private int height;
	private int deep;
	private string mode;
	private int range;
	private Vector2 boardSize;
	private GameObject[,] boardTiles;
	/// <summary>
	/// Presses already shown, in order; the queue below holds ones waiting for ProcessQueue.
	/// </summary>
	private List<PlayerSelection> numbiesSelected;
	private List<PlayerSelection> numbiesSelectionQueue;
	/// <summary>
	/// Last line lit by UpdateEnabledNumbies: move 1 runs along x, move 2 along y, and 0 means
	/// none.
	/// </summary>
	private int lastActiveX;
	private int lastActiveY;
	private int lastActiveMove;
	
	protected override void OnAwake() {
		base.OnAwake();
		
		boardSize = GetComponent<MeshFilter>().sharedMesh.bounds.size;
		boardSize.x *= .98f;
		boardSize.y *= .98f;
		
		numbiesSelected = new List<PlayerSelection>();
		numbiesSelectionQueue = new List<PlayerSelection>();
		board = new List<Square>();
	}
	
	public void Init(NumbiesPersistent numbiesPersistent) {
		lastActiveX = lastActiveY = lastActiveMove = 0;
		InitNumbies(numbiesPersistent.board, numbiesPersistent.config.Width, numbiesPersistent.config.Height, numbiesPersistent.config.Deep, numbiesPersistent.mode, numbiesPersistent.config.Range);
	}
	
	private IEnumerator ProcessQueue(bool anim) {
		return ProcessQueue(anim, Vector2.zero, false);
	}
	
	private IEnumerator ProcessQueue(bool anim, Vector2 playerPosition, bool isRival) {
		if(numbiesSelectionQueue != null && numbiesSelectionQueue.Count > 0) {
			for(int i = 0; i < numbiesSelectionQueue.Count; i++) {
				PlayerSelection selection = numbiesSelectionQueue[i];
				
				GameObject tile = boardTiles[selection.x, selection.y];
				// Only the last press in a batch animates; earlier ones apply instantly.
				if(i == numbiesSelectionQueue.Count - 1 && anim != false) {
					yield return StartCoroutine(tile.GetComponent<WidgetBoardTile>().PressNumbie(true, playerPosition, isRival));
				} else {
					yield return StartCoroutine(tile.GetComponent<WidgetBoardTile>().PressNumbie(false, playerPosition, isRival));
				}
			}
			
			numbiesSelected.AddRange(numbiesSelectionQueue);
			numbiesSelectionQueue.Clear();
		}
		yield return null;
	}
	
	private void InitNumbies(List<Square> board, int width, int height, int deep, string mode, int range) {
		this.board = board;
		
		this.width = width;
		this.height = height;
		this.deep = deep;
		this.mode = mode;
		this.range = range;
		
		InitBoardTiles(width, height, deep);
		// Cell size and top-left cell centre: a 10 by 8 area with width 5 and height 4 gives 2 by
		// 2 cells and offset (-4, 3), with y falling per row.
		Vector2 boardCornerPos = new Vector2(boardSize.x / width, boardSize.y / height);
		Vector2 boardOffset = new Vector2(-boardSize.x / 2 + boardCornerPos.x / 2, boardSize.y / 2 - boardCornerPos.y / 2);
		
		var currentWidth = 0;
		var currentHeight = 0;
		var currentDeep = 0;
		var scale = -1f;
		// Squares run x fastest, then y, then depth, so on a 3 by 2 grid square index = x + 3y +
		// 6z; squares past the last layer are skipped.
		foreach(Square square in board) {
			if(currentWidth >= width) {
				currentHeight++;
				currentWidth = 0;
			}
			if(currentHeight >= height) {
				currentHeight = 0;
				currentDeep++;
			}
			if(currentDeep >= deep) break;
			
			var isKing = false;
			// A square whose n exceeds the config range is a king.
			if(range < square.n) {
				isKing = true;
			}
			
			var boardTile = boardTiles[currentWidth, currentHeight];
			WidgetBoardTile widgetBoardTile = boardTile.GetComponent<WidgetBoardTile>();
			
			// Scale comes once from the first tile's bounds and is reused for all tiles.
			if(scale < 0f) {
				scale = GetTileScale(boardCornerPos, widgetBoardTile.GetBounds().size);
			}
			widgetBoardTile.transform.localScale = new Vector2(scale, scale);
			
			// Each layer's AddNumbie moves the tile to this same spot, nudged 5% of its bounds
			// right and down.
			var position = new Vector3(boardOffset.x + (boardCornerPos.x * currentWidth) + (boardTile.GetBounds().size.x * BLOCK_TILE_SPEED), boardOffset.y - (boardCornerPos.y * currentHeight) - (boardTile.GetBounds().size.y * BLOCK_TILE_SPEED), 50);
			widgetBoardTile.AddNumbie(square, mode, isKing, position, currentWidth, currentHeight, currentDeep);
			currentWidth++;
		}
	}
	
	private void InitBoardTiles(int width, int height, int deep) {
		// Rebuilding destroys old tiles and empties both selection lists.
		if(boardTiles != null && boardTiles.Length > 0) {
			foreach(GameObject item in boardTiles) {
				item.GetComponent<WidgetBoardTile>().ResetNumbies();
				Destroy(item.gameObject);
			}
		}
		
		numbiesSelected.Clear();
		numbiesSelectionQueue.Clear();
		boardTiles = new GameObject[width, height];
		for(var i = 0; i < width; i++) {
			for(var j = 0; j < height; j++) {
				GameObject boardTile = InstantiateObject(WidgetBoardTile, transform);
				boardTile.GetComponent<WidgetBoardTile>().Init(deep);
				boardTiles[i, j] = boardTile;
			}
		}
	}
	
	private float GetTileScale(Vector2 box, Vector2 tile) {
		// Fits 95% of the cell on the tighter axis: a 2 by 2 cell and a 1 by 2.5 tile give
		// min(1.9, 0.76) = 0.76.
		float scaleX = (box.x * .95f) / tile.x;
		float scaleY = (box.y * .95f) / tile.y;
		return Mathf.Min(scaleX, scaleY);
	}
	
	public IEnumerator UpdateSelections(List<PlayerSelection> selections, Vector2 positionPlayer, bool isRival) {
		// Index i is checked against numbiesSelected, then the queue, and later entries are
		// queued: with 3 shown and 1 queued, entries 4 and 5 of 6 are added.
		int numSelectedNumbies = numbiesSelected.Count;
		
		for(var i = 0; i < selections.Count; i++) {
			if(i < numSelectedNumbies) {
				// A position mismatch means the histories differ, so the board is rebuilt and the
				// loop ends.
				if(numbiesSelected[i].x != selections[i].x || numbiesSelected[i].y != selections[i].y) {
					yield return (StartCoroutine(BrokenBoard(selections)));
					break;
				}
			} else if(i < numSelectedNumbies + numbiesSelectionQueue.Count) {
				if(numbiesSelectionQueue[i - numSelectedNumbies].x != selections[i].x || numbiesSelectionQueue[i - numSelectedNumbies].y != selections[i].y) {
					yield return (StartCoroutine(BrokenBoard(selections)));
					break;
				}
			} else {
				numbiesSelectionQueue.Add(selections[i]);
			}
		}
		
		// After a rebuild the queue is already empty here.
		yield return StartCoroutine(ProcessQueue(true, positionPlayer, isRival));
	}
	
	private IEnumerator BrokenBoard(List<PlayerSelection> selections) {
		Debug.LogWarning("TABLERO ROTO - RESETEAMOS");
		// Rebuilds from the stored initial board, greys every tile, then replays the whole list
		// instantly.
		InitNumbies(board, width, height, deep, mode, range);
		BlockAllNumbies();
		numbiesSelectionQueue.AddRange(selections);
		
		yield return StartCoroutine(ProcessQueue(false));
	}
	
	public IEnumerator UpdateEnabledNumbies(int fromX, int fromY, int nextMove, bool isMyTurn) {
		// No grid, or the same line as last time, means nothing to redraw.
		if(boardTiles == null || boardTiles.Length == 0 || (lastActiveMove == nextMove && lastActiveX == fromX && lastActiveY == fromY)) {
			yield return null;
		} else {
			bool marked = false;
			if(lastActiveMove > 0) {
				int prevSize = boardTiles.GetLength(lastActiveMove - 1);
				int prevPos = lastActiveMove == 1 ? fromX : fromY;
				
				for(int i = 0; i < prevSize; i++) {
					marked = false;

					// Greys the old line from both ends inward, 0.05 s per step, sparing the index
					// of the new from position: size 5 and position 2 greys 0 and 4, then 1 and 3.
					if(i < prevPos) {
					    GameObject tile = lastActiveMove == 1 ? boardTiles[i, lastActiveY] : boardTiles[lastActiveX, i];
						tile.GetComponent<WidgetBoardTile>().EnableTile(false, isMyTurn);
						marked = true;
					}
					
					if(prevSize - 1 - i > prevPos) {
						GameObject tile = lastActiveMove == 1 ? boardTiles[prevSize - 1 - i, lastActiveY] : boardTiles[lastActiveX, prevSize - 1 - i];
						tile.GetComponent<WidgetBoardTile>().EnableTile(false, isMyTurn);
						marked = true;
					}
					
					if(marked != false) {
						yield return new WaitForSeconds(BLOCK_TILE_SPEED);
					}
				}
			}
			
			// Lights the from tile, then spreads outward: size 5 and position 1 lights 0 and 2,
			// then 3, then 4.
			GameObject mainTile = boardTiles[fromX, fromY];
			mainTile.GetComponent<WidgetBoardTile>().EnableTile(true, isMyTurn);
			yield return new WaitForSeconds(BLOCK_TILE_SPEED);
			
			int size = boardTiles.GetLength(nextMove - 1);
			int pos = nextMove == 1 ? fromX : fromY;
			
			for(int i = 1; i < size; i++) {
				marked = false;
				
				if(pos - i >= 0) {
					GameObject tile = nextMove == 1 ? boardTiles[pos - i, fromY] : boardTiles[fromX, pos - i];
					tile.GetComponent<WidgetBoardTile>().EnableTile(true, isMyTurn);
					marked = true;
				}
				
				if(pos + i < size) {
					GameObject tile = nextMove == 1 ? boardTiles[pos + i, fromY] : boardTiles[fromX, pos + i];
					tile.GetComponent<WidgetBoardTile>().EnableTile(true, isMyTurn);
					marked = true;
				}
				
				if(marked != false) {
					yield return new WaitForSeconds(BLOCK_TILE_SPEED);
				}
			}
			
			lastActiveX = fromX;
			lastActiveY = fromY;
			lastActiveMove = nextMove;
		}
		yield return null;
	}

	/// <summary>
	/// Greys every tile at once, with no sweep, and clears the last-active state so the next
	/// UpdateEnabledNumbies draws its line again.
	/// </summary>
	public void BlockAllNumbies()
	{
		lastActiveX = lastActiveY = lastActiveMove = 0;
		if (boardTiles != null && boardTiles.Length > 0)
		{
			foreach (GameObject tile in boardTiles)
			{
				if (tile != null)
				{
					tile.GetComponent<WidgetBoardTile>().EnableTile(false, false);
				}
			}
		}
	}
}
