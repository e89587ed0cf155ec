/*
 * Builds a square grid of puzzle tiles at positions read from a text resource, then applies
 * whole-grid rotations given as letter moves. Start must load the positions before GenerateTiles
 * uses them. The tiles array holds PuzzleTile references that the shifts rearrange, while
 * tileObjects keeps each GameObject in its slot. After moves, each fixed object is repainted with
 * the sprite index of the tile now mapped to its slot.
 */
using System.Globalization;
using UnityEngine;

public class PuzzleManager : MonoBehaviour
{
    public GameObject tilePrefab;
    public int gridSize = 4;
    public float tileSpacing = 0.4f;
    public string spriteSheetName = "puzzle";

    public Vector3 spawnOffset = Vector3.zero; // 手动调整整体偏移

    private Vector2[] manualPositions;         // 用于保存读取到的坐标
    private PuzzleTile[,] tiles;
    private GameObject[,] tileObjects;

    void Start()
    {
        LoadManualPositionsFromFile();
        GenerateTiles();
    }
    /// <summary>
    /// Each usable line looks like "new Vector2(1.5f, -0.75f)". The text between the parentheses is
    /// split on the comma, the "f" suffixes are removed, and both numbers are parsed with invariant
    /// culture, giving (1.5, -0.75).
    /// </summary>
    void LoadManualPositionsFromFile()
    {
        TextAsset textAsset = Resources.Load<TextAsset>("manual_positions_38");
        if (textAsset == null)
        {
            Debug.LogError("manual_positions_38.txt 加载失败，请确认已放入 Resources 文件夹！");
            return;
        }
        string[] lines = textAsset.text.Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
        manualPositions = new Vector2[lines.Length];
        // Skipped lines take no slot, so the positions keep their order; unused slots stay at the end.
        int count = 0;
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (line.StartsWith("new Vector2"))
            {
                int start = line.IndexOf('(') + 1;
                int end = line.IndexOf(')');
                string[] parts = line.Substring(start, end - start).Split(',');
                float x = float.Parse(parts[0].Replace("f", "").Trim(), CultureInfo.InvariantCulture);
                float y = float.Parse(parts[1].Replace("f", "").Trim(), CultureInfo.InvariantCulture);
                manualPositions[count++] = new Vector2(x, y);
            }
            else
            {
                Debug.LogWarning("忽略无法解析的行：" + line);
            }
        }
        Debug.Log($"成功读取 manual_positions_38.txt，共 {manualPositions.Length} 个位置");
    }
    /// <summary>
    /// Tiles are created row by row, so tile (x, y) uses index y * gridSize + x. In a 4 × 4 grid,
    /// (2, 1) is index 6. Both the position list and the sprite sheet need at least gridSize²
    /// entries.
    /// </summary>
    public void GenerateTiles()
    {
        tiles = new PuzzleTile[gridSize, gridSize];
        tileObjects = new GameObject[gridSize, gridSize];

        Sprite[] sprites = Resources.LoadAll<Sprite>(spriteSheetName);

        int idx = 0;
        for (int y = 0; y < gridSize; y++)
        {
            for (int x = 0; x < gridSize; x++)
            {
                GameObject go = Instantiate(tilePrefab);
                go.transform.SetParent(transform, false);
                go.transform.localPosition = spawnOffset + (Vector3)manualPositions[idx];

                var sr = go.GetComponent<SpriteRenderer>();
                if (sr != null)
                {
                    sr.sortingLayerName = "Default";
                    sr.sortingOrder = 20;            // 比背景高
                }

                var tile = go.GetComponent<PuzzleTile>();
                // tileIndex records which sprite this tile carries, and UpdateTileSprites reads it
                // after the references move.
                tile.Init(x, y, sprites[idx]);
                tile.tileIndex = idx;  // 保存当前图块编号

                tiles[x, y] = tile;
                tileObjects[x, y] = go;
                idx++;
            }
        }
    }

    

    /// <summary>
    /// Unknown move strings are ignored. The caller's list is emptied, and sprites are refreshed
    /// once after all moves.
    /// </summary>
    public void ExecuteMoves(System.Collections.Generic.List<string> moves)
    {
        foreach (string move in moves)
        {
            switch (move)
            {
                case "L":
                    ShiftLeft();
                    break;
                case "R":
                    ShiftRight();
                    break;
                case "D":
                    ShiftDown();
                    break;
                case "U":
                    ShiftUp();
                    break;
            }
        }
        moves.Clear();
        UpdateTileSprites();
    }

    /// <summary>
    /// Every row rotates by one with wraparound, so a row holding tiles 0,1,2,3 becomes 1,2,3,0.
    /// The other shifts do the same in their direction, on all rows or all columns.
    /// </summary>
    private void ShiftLeft()
    {
        for (int y = 0; y < gridSize; y++)
        {
            var temp = tiles[0, y];
            for (int x = 0; x < gridSize - 1; x++)
            {
                tiles[x, y] = tiles[x + 1, y];
            }
            tiles[gridSize - 1, y] = temp;
        }
    }

    private void ShiftRight()
    {
        for (int y = 0; y < gridSize; y++)
        {
            var temp = tiles[gridSize - 1, y];
            for (int x = gridSize - 1; x > 0; x--)
            {
                tiles[x, y] = tiles[x - 1, y];
            }
            tiles[0, y] = temp;
        }
    }

    private void ShiftDown()
    {
        for (int x = 0; x < gridSize; x++)
        {
            var temp = tiles[x, gridSize - 1];
            for (int y = gridSize - 1; y > 0; y--)
            {
                tiles[x, y] = tiles[x, y - 1];
            }
            tiles[x, 0] = temp;
        }
    }

    private void ShiftUp()
    {
        for (int x = 0; x < gridSize; x++)
        {
            var temp = tiles[x, 0];
            for (int y = 0; y < gridSize - 1; y++)
            {
                tiles[x, y] = tiles[x, y + 1];
            }
            tiles[x, gridSize - 1] = temp;
        }
    }

    /// <summary>
    /// The GameObjects never move. Only their sprites change, to match the tile reference now in
    /// their slot. The tiles' own x and y fields are not updated.
    /// </summary>
    private void UpdateTileSprites()
    {
        Sprite[] sprites = Resources.LoadAll<Sprite>(spriteSheetName);
        for (int y = 0; y < gridSize; y++)
        {
            for (int x = 0; x < gridSize; x++)
            {
                int spriteIndex = tiles[x, y].tileIndex;
                tileObjects[x, y].GetComponent<SpriteRenderer>().sprite = sprites[spriteIndex];
            }
        }
    }
}
