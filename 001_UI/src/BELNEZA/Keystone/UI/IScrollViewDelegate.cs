namespace BELNEZA.Keystone.UI
{
    /// <summary>
    /// The data source of a ScrollView: how many cells, which prefab each cell is made from, and
    /// filling a cell when it comes into view.
    /// </summary>
    public interface IScrollViewDelegate
    {
        int CellCount();

        /// <summary>
        /// Prefab path of the cell at index, relative to the UI bundle (as UIManager.LoadPrefab).
        /// </summary>
        string GetCellPath(int index);

        /// <summary>
        /// Fills a cell for index. Cells are recycled, so the cell may have shown another index
        /// before.
        /// </summary>
        void SetCell(int index, ScrollViewCell cell);
    }
}
