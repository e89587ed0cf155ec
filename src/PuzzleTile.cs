/*
 * Records a tile's grid slot and sprite index, and names its GameObject after the slot.
 */
using UnityEngine;

public class PuzzleTile : MonoBehaviour
{
    public int x; // 当前列
    public int y; // 当前行
    /// <summary>
    /// This is set by the grid builder after Init.
    /// </summary>
    public int tileIndex; // 图块编号，0 ~ gridSize*gridSize-1

    public void Init(int x, int y, Sprite sprite)
    {
        this.x = x;
        this.y = y;
        GetComponent<SpriteRenderer>().sprite = sprite;
        this.name = $"Tile_{x}_{y}";
    }
}
