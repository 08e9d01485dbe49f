using UnityEngine;

/// <summary>
/// A grid of the visual hint (the maze's path and checkpoints, the maths grids). Its children are
/// the cells in row-major order, so cell (column, row) is child column + row * columns; row 0 is
/// the top row.
/// </summary>
public class SyranexVisualHintGrid : MonoBehaviour
{
    // The marked cells in their order: for the maze's path grid, path[0] is the start and the last
    // entry the goal. x is the column and y the row.
    public Vector2[] path = new Vector2[0];
    public float cellSize;
    public float spacing;
    public int columns;
    public int rows;

    /// <summary>
    /// The centre of a cell relative to the grid's centre, in the panel's units (y grows upward,
    /// so it falls as the row grows).
    /// </summary>
    public Vector2 GetCellPosition(int column, int row)
    {
        float step = cellSize + spacing;
        float width = columns * step - spacing;
        float height = rows * step - spacing;
        return new Vector2(-width / 2 + cellSize / 2 + column * step, height / 2 - cellSize / 2 - row * step);
    }
}
