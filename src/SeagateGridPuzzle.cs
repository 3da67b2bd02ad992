/*
 * Builds a random grid puzzle on the server two seconds after it starts. A path of safe cells is
 * carved from the first row to the last. One object per cell is spawned from either the safe or
 * the trap template, the grid is painted into a texture, and the ship wheel is set to a random
 * angle. HandleGrid must run first, because spawning and texturing read the Grid it fills.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class SeagateGridPuzzle : NetworkBehaviour
{
    [SerializeField] private GameObject trapPrefab;
    [SerializeField] private GameObject normalObject;
    [SerializeField] private ShipWheel wheel;
    [SerializeField] private Transform spawnParent;

    [SerializeField] private ObjectSpawnObserver observer;

    [SerializeField] private int xLength = 7;
    [SerializeField] private int yLength = 7;

    [Space]
    [SerializeField] private float xOffsetPerBlock = 2f;
    [SerializeField] private float zOffsetPerBlock = 2f;

    private Grid grid;
    private Texture2D puzzleTexture;
    [SerializeField] private MeshRenderer applyTextureTo;

    public override void OnStartServer()
    {
        base.OnStartServer();

        this.InvokeIn(2f, GridPuzzle);
    } 

    private void GridPuzzle()
    {
        HandleGrid();
        SpawnParts();
        CreatePuzzleTexture();
        // The angle has a random sign and a magnitude between 45 and 360.
        wheel.SetInstantlyOnServer((Random.value > 0.5f ? 1f : -1f) * Random.Range(45f, 360f));
    }

    void HandleGrid()
    {
        grid = new Grid(xLength, yLength);

        var updown = new List<Vector2Int>();

        // The walk starts on a random column of row 0.
        int startX = Random.Range(0, xLength);

        List<Vector2Int> sequence = new();

        var x = new Vector2Int(startX, 0);
        sequence.Add(x);

        while (x.y < yLength - 1)
        {
            updown.Clear();
            // Moving up is always a candidate, so the candidate list is never empty.
            updown.Add(new Vector2Int(x.x, x.y + 1));

            // Sideways moves skip cells already on the path, so within a row the walk keeps one
            // direction, and it stops on reaching the last row.
            if (x.x > 0 && !(sequence.Contains(new(x.x - 1, x.y))))
            {
                updown.Add(new Vector2Int(x.x - 1, x.y));
            }

            if (x.x < xLength - 1 && !(sequence.Contains(new Vector2Int(x.x + 1, x.y))))
            {
                updown.Add(new Vector2Int(x.x + 1, x.y));
            }

            x = updown[Random.Range(0, updown.Count)];
            sequence.Add(x);
        }

        // Every cell on the path becomes safe; all others stay false and become traps.
        foreach (var v in sequence)
        {
            grid.SetNode(v.x, v.y, true);
        }
    }

    void SpawnParts()
    {
        // Templates are deactivated so clones start inactive and activate only after being
        // positioned.
        trapPrefab.SetActive(false);
        normalObject.SetActive(false);

        GameObject[] spawned = new GameObject[xLength * yLength];

        Vector3 pos = transform.position;

        // Centres the grid on this transform: with 7 cells of 2 units, columns sit from -6 to +6
        // around it.
        var offset = new Vector3(xLength * xOffsetPerBlock, 0f, yLength * zOffsetPerBlock) * 0.5f;

        for (int x = 0; x < xLength; x++)
            for (int y = 0; y < yLength; y++)
            {
                var go = Instantiate(grid.grid[x, y] ? normalObject : trapPrefab, spawnParent);
                // Spawned objects are indexed column-major as x * yLength + y.
                spawned[x * yLength + y] = go;
                go.transform.position = pos + new Vector3((x + 0.5f) * xOffsetPerBlock, 0f, (y + 0.5f) * zOffsetPerBlock) - offset;
                go.SetActive(true);
            }

        observer.OnObjectSpawnedBatch.Invoke(spawned);
    }

    void CreatePuzzleTexture()
    {
        CreateTexture1x1();
        applyTextureTo.material.mainTexture = puzzleTexture;
    }

    void CreateTexture1x1()
    {
        puzzleTexture = new Texture2D(xLength, yLength);
        puzzleTexture.filterMode = FilterMode.Point;

        Color32[] colors = new Color32[xLength * yLength];

        Color32 navigable = new Color32(0, 255, 0, 255);
        Color32 untraversable = new Color32(255, 0, 0, 255);

        for (int x = 0; x < xLength; x++)
            for (int y = 0; y < yLength; y++)
            {
                // Pixels are row-major from the bottom, so the index is y * xLength + x; green
                // marks path cells and red marks traps.
                colors[y * xLength + x] = grid.grid[x, y] ? navigable : untraversable;
            }

        puzzleTexture.SetPixels32(colors);
        puzzleTexture.Apply();
    }

    /// <summary>
    /// Draws each cell as a 3x3 block: the centre shows the cell, the edge-middle texels are green
    /// only when this cell and that neighbour are both on the path, and the corners are white.
    /// </summary>
    void CreateTexture3x3()
    {
        int bigX = xLength * 3;
        int bigY = yLength * 3;

        puzzleTexture = new Texture2D(bigX, bigY);
        // Point filter mode makes textures look more discrete
        puzzleTexture.filterMode = FilterMode.Point;

        Color32[] colors = new Color32[bigX * bigY];

        Color32 navigable = new Color32(0, 255, 0, 255);
        Color32 untraversable = new Color32(255, 0, 0, 255);
        Color32 white = new Color32(255, 255, 255, 255);

        for (int x = 0; x < xLength; x++)
            for (int y = 0; y < yLength; y++)
            {
                int newX = x * 3;
                int newY = y * 3;

                int singlePixelIndex = (newY + 1) * bigX + newX + 1;

                int leftPixelIndex = (newY + 1) * bigX + newX + 0;
                int rightPixelIndex = (newY + 1) * bigX + newX + 2;

                int upPixelIndex = (newY + 2) * bigX + newX + 1;
                int downPixelIndex = (newY + 0) * bigX + newX + 1;

                // Horizontal combination / Упряминание сетки по-горизонтали
                colors[downPixelIndex + 1] = white;
                colors[downPixelIndex - 1] = white;

                colors[upPixelIndex + 1] = white;
                colors[upPixelIndex - 1] = white;

                bool centralObj = grid.grid[x, y];
                colors[singlePixelIndex] = centralObj ? navigable : untraversable;

                colors[leftPixelIndex] = centralObj && grid.GetNode(x - 1, y) ? navigable : untraversable;
                colors[rightPixelIndex] = centralObj && grid.GetNode(x + 1, y) ? navigable : untraversable;

                colors[upPixelIndex] = centralObj && grid.GetNode(x, y + 1) ? navigable : untraversable;
                colors[downPixelIndex] = centralObj && grid.GetNode(x, y - 1) ? navigable : untraversable;

                // Path cells on the first and last rows open their outer edge so the route reaches
                // the texture border.
                if (y == 0 && centralObj)
                {
                    colors[downPixelIndex] = navigable;
                }
                else if (y == yLength - 1 && centralObj)
                {
                    colors[upPixelIndex] = navigable;
                }
            }

        puzzleTexture.SetPixels32(colors);
        puzzleTexture.Apply();
    }

    public class Grid
    {
        public readonly int xLength;
        public readonly int yLength;

        public readonly bool[,] grid;

        public Grid(int xLength, int yLength)
        {
            this.xLength = xLength;
            this.yLength = yLength;

            grid = new bool[xLength, yLength];
        }

        /// <summary>
        /// Out-of-range reads return false and out-of-range writes are ignored, so neighbour checks
        /// at the grid edge need no bounds handling.
        /// </summary>
        public bool GetNode(int x, int y)
        {
            if (x < 0 || y < 0 || x >= xLength || y >= yLength) return false;
            return grid[x, y];
        }

        public void SetNode(int x, int y, bool value)
        {
            if (x < 0 || y < 0 || x >= xLength || y >= yLength) return;
            grid[x, y] = value;
        }
    }
}
