using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// <para>Controller for a multi-layer grid layout.</para>
    /// </summary>
    /// <none>
    /// Rows count is fixed and must be set in the prefab.<para />
    /// Column count will be adjusted on how many cells have been passed in.
    /// </none>
    public class RowBasedGridWidgetController : MonoBehaviour
    {
        /// <summary>
        /// <para>Number of rows</para>
        /// </summary>
	    [SerializeField] private Transform[] _Rows;
        /// <summary>
        /// <para>Maximum number of columns</para>
        /// </summary>
        [SerializeField] private int _ColumnCount;
        /// <summary>
        /// <para>minimum Column count</para>
        /// </summary>
	    [SerializeField] private int _MinColumnCount;

        /// <summary>
        /// <para>Initializes and sets the game cells</para>
        /// </summary>
        /// <param name="cells">List of all the game cells</param>
	    public void Init(List<GameObject> cells)
        {
            // Destroys every existing child of every row before placing the new cells.
            ClearRows();

            // re-calculate column count on the fly
            var columnCount = RecalculateColumnCount(cells.Count);

	        int currentCell = 0;
	        for (int r = 0; r < _Rows.Length; r++)
	        {
	            for (int c = 0; c < columnCount; c++)
	            {
	                // Cells beyond rows times columns are neither parented nor destroyed.
	                if (currentCell >= cells.Count) break;
                    var cell = cells[currentCell];
					// false keeps the cell's local layout values instead of its world position.
					cell.transform.SetParent(_Rows[r], false);
					currentCell++;
				}
	        }
	    }

	    private void ClearRows()
	    {
	        for (int i = 0; i < _Rows.Length; i++)
	        {
	            for (int j = _Rows[i].childCount - 1; j >= 0; j--)
	            {
	                Destroy(_Rows[i].GetChild(j).gameObject);
	            }
	        }
	    }

        private int RecalculateColumnCount(int cellCount)
        { 
            // When the minimum is not below the maximum, the prefab's column count is used as is.
            if (_MinColumnCount >= _ColumnCount)
            {
                return _ColumnCount;
            }
            int rowCount = _Rows.Length;
            int maxColumnCountReached = _ColumnCount;

            // Counts down from the maximum and keeps the smallest column count that still fits all
            // cells in the rows, but not below _MinColumnCount. E.g. 3 rows, 7 cells, max 5, min
            // 2: 5 and 4 fit, 3 fits with 9 slots, 2 gives 6 and stops, so 3 columns.
            for (int i = _ColumnCount; i >= 0; i--)
            {
	            var maxRowCells = (i*rowCount);
	            if (maxRowCells >= cellCount)
	            {
	                maxColumnCountReached = i;
	            }
	            else
	            {
	                break;
	            }

	            if (maxColumnCountReached <= _MinColumnCount)
	            {
	                break;
	            }
	        }

            return maxColumnCountReached;
        }
    }
}
