/*
 * Owns the grid of MapTile cells. CreateBoard lays out the tiles, reshuffles weights until a
 * matching neighbour pair exists, and hands the cell positions to LineDrawer. Exploding a chain
 * credits coins and score from the original weights, flies the tiles into the chain's last tile,
 * and gives that tile the largest power of two not above the chain's sum. AnimExplode then lets
 * live weights fall toward y = 0, refills the top cells and tweens the falls. Through
 * GameManager's state, the game is held Busy during this work and is set to CheckMoreSteps once
 * the falls finish.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MapManager : MonoBehaviour
{
    public static MapManager instance;

    public GameObject tile;

    /// <summary>
    /// Gap in world units added to the tile sprite size between neighbouring cells.
    /// </summary>
    public float spacing = 0.3f;

    /// <summary>
    /// The first index of mapTiles runs over xSize and is stored as a tile's row; the second runs
    /// over ySize and is stored as its column.
    /// </summary>
    public int xSize;
    public int ySize;

    public MapTile[,] mapTiles;

    /// <summary>
    /// Weights of 64 and above that have already earned the one-time bonus of 5 in AddCoins.
    /// </summary>
    public List<int> mapWeightReachedList = new List<int>();

    /// <summary>
    /// Cell pitch set by CreateBoard. AnimExplode uses its y part to lift falling tiles.
    /// </summary>
    private Vector2 offsetForMapTiles;

    public GameObject rubyFly;
    public Transform rubyFlyCanvasTr;
    /// <summary>
    /// Seconds of fall animation per cell of drop.
    /// </summary>
    public float flyOneMapTile = 0.1f;

    private void Awake()
    {
        instance = this;
    }

    public void CreateBoard()
    {
        // The tile prefab needs a child named FigureSprite with a SpriteRenderer, whose bounds
        // give the cell size before spacing.
        var tileSize = tile.transform.Find("FigureSprite").GetComponent<SpriteRenderer>().bounds.size;
        offsetForMapTiles = new Vector2(tileSize.x + spacing, tileSize.y + spacing);

        float xOffset = offsetForMapTiles.x;
        float yOffset = offsetForMapTiles.y;

        mapTiles = new MapTile[xSize, ySize];

        float originX = this.transform.position.x;
        float originY = this.transform.position.y;

        List<Vector3> mapTilePositions = new List<Vector3>();
        for (int x = 0; x < xSize; x++)
        {
            for (int y = 0; y < ySize; y++)
            {
                // x steps along world x and y along world y from this object's position, so y = 0
                // is the lowest cell.
                var go = Instantiate(tile, new Vector3(originX + (xOffset * x), originY + (yOffset * y), 0), tile.transform.rotation);
                go.transform.parent = this.transform;

                // Positions are added with y as the inner loop, the same order
                // GetMapTileByOneIndex decodes.
                mapTilePositions.Add(go.transform.position);

                var mapTile = go.GetComponent<MapTile>();
                mapTile.row = x;
                mapTile.column = y;

                // Records the spawn position and scale that SetDefaultPosition restores before
                // each animation.
                mapTile.InitDefaultPosition();

                mapTiles[x, y] = mapTile;
            }
        }

        // Each tile's Awake has already rolled a weight, so this only reshuffles when no adjacent
        // pair matches.
        CheckBoardAndShuffle();

        LineDrawer.instance.mapTilePositions = mapTilePositions;
    }

    public void CheckBoardAndShuffle(bool needDoFirstShuffle = false, bool withExplodeAnimation = false)
    {
        if (needDoFirstShuffle)
        {
            ShuffleBoard();
        }

        bool isOneShuffleDone = false;

        // Each pass checks and then shuffles. After 10 failed checks the loop exits with the tenth
        // shuffle unchecked and the flag still true; any successful check clears the flag and
        // stops.
        int repeatCount = 10;
        while (repeatCount > 0)
        {
            bool isAvailableMove = instance.CheckMoreSteps();
            if(!isAvailableMove)
            {
                repeatCount--;

                ShuffleBoard();

                isOneShuffleDone = true;
            }
            else
            {
                isOneShuffleDone = false;

                break;
            }
        }

        for (int x = 0; x < xSize; x++)
        {
            for (int y = 0; y < ySize; y++)
            {
                var mapTile = mapTiles[x, y];
                // Weights have changed only in data, so this pass refreshes the visuals. The
                // booster variant defers the refresh until the tile has shrunk.
                if(withExplodeAnimation)
                {
                    mapTile.ExplodeByShuffleBooster();
                }
                else
                {
                    mapTile.UpdateWeightAndColor();
                }
            }
        }

        if (isOneShuffleDone)
        {
            // Reached only when all 10 checks failed. It tests the last shuffle and ends the game
            // if there is still no move.
            bool isAvailableMove = instance.CheckMoreSteps();
            if (!isAvailableMove)
            {
                GameManager.Instance.ChangeState(GameState.GameOver);
            }
        }
    }

    /// <summary>
    /// Swaps each cell's weight with that of a random cell, possibly itself, so the set of weights
    /// is kept while their positions change.
    /// </summary>
    private void ShuffleBoard()
    {
        var minX = 0;
        var maxX = instance.xSize;

        var minY = 0;
        var maxY = instance.ySize;

        var mapTiles = instance.mapTiles;

        MapTile mapTileA, mapTileB;
        List<MapTile> recheckList = new List<MapTile>();
        int tempWeight;
        for (int x = minX; x < maxX; x++)
        {
            for (int y = minY; y < maxY; y++)
            {
                mapTileA = mapTiles[x, y];

                if (!recheckList.Contains(mapTileA))
                {
                    // Random.Range with int arguments excludes the maximum, so both indices stay
                    // inside the grid.
                    int xRnd = UnityEngine.Random.Range(minX, maxX);
                    int yRnd = UnityEngine.Random.Range(minY, maxY);

                    mapTileB = mapTiles[xRnd, yRnd];

                    tempWeight = mapTileA.weight;
                    mapTileA.weight = mapTileB.weight;
                    mapTileB.weight = tempWeight;
                }
            }
        }
    }

    #region MapTile
    public MapTile GetMapTileByOneIndex(int index)
    {
        // CreateBoard lists the cells with y as the inner stride.
        int row = index / ySize;
        // With ySize 5, index 7 gives row 1, column 2, the eighth position CreateBoard listed.
        int column = index % ySize;

        return mapTiles[row, column];
    }
    #endregion

    #region MapTileList

    /// <summary>
    /// Snaps every tile back to its stored position and scale and clears pending fall distances, so
    /// the next animation starts from the grid layout.
    /// </summary>
    public void ClearAnimations()
    {
        for (int i = 0; i < xSize; i++)
        {
            for (int j = 0; j < ySize; j++)
            {
                var mapTile = mapTiles[i, j];
                mapTile.SetDefaultPosition();
                mapTile.needFlyColumns = 0;

                iTween.Stop(mapTile.gameObject);
            }
        }
    }

    public void Explode(List<MapTile> mapTileList)
    {
        // Busy holds the game while the tiles fly; NextTurn later sets CheckMoreSteps.
        GameManager.Instance.ChangeState(GameState.Busy);

        // Coins and score are computed before Calc, so they read the chain's weights before the
        // last tile is overwritten.
        AddCoins(mapTileList);

        AddScore(mapTileList);

        ClearAnimations();

        MapTile mapTile;
        int count = mapTileList.Count;
        // The list must not be empty. Its last tile is the merge target: it stays alive and takes
        // the result, while every other tile is marked dead and flies to it.
        GameObject targetGO = mapTileList[mapTileList.Count - 1].gameObject;
        for (int i = 0; i < count; i++)
        {
            mapTile = mapTileList[i];
            mapTile.Explode(targetGO);
        }

        Calc(mapTileList);

        GameManager.Instance.CheckAndShowCongratWordByCountFigures(mapTileList.Count);

        // The collapse starts after the fly time, once the tiles have reached the target.
        Invoke("AnimExplode", MapTile.FLY_TIME_TO_TARGETGO);
    }

    public void HideSubstrateInMapTileList(List<MapTile> mapTileList)
    {
        foreach (var item in mapTileList)
        {
            item.HideSubstrate();
        }
    }

    public void AddCoins(List<MapTile> mapTileList)
    {
        int mapTileCount = mapTileList.Count;
        int bonusQuantity = 0;

        // Tiers by chain length: 4–7 tiles give 1, 8–11 give 4, 12–15 give 9, 16 or more give 16,
        // and fewer than 4 give nothing.
        if (4 <= mapTileCount && mapTileCount < 8)
        {
            bonusQuantity = 1;
        }
        else if (8 <= mapTileCount && mapTileCount < 12)
        {
            bonusQuantity = 4;
        }
        else if (12 <= mapTileCount && mapTileCount < 16)
        {
            bonusQuantity = 9;
        }
        else if (16 <= mapTileCount)
        {
            bonusQuantity = 16;
        }

        int sum = GetSum(mapTileList);
        int weight = GetWeightFromSequenceBySum(sum);
        // A merged weight of 64 or more adds 5 the first time it enters mapWeightReachedList. For
        // example, 32 + 32 gives 64 and earns the bonus once.
        if (64 <= weight && !mapWeightReachedList.Contains(weight))
        {
            mapWeightReachedList.Add(weight);

            bonusQuantity += 5;
        }

        if (0 < bonusQuantity)
        {
            // The flying label starts at the chain's last tile and shows the total bonus.
            ClaimEffect(mapTileList[mapTileList.Count - 1], bonusQuantity);
        }
    }

    public void AddScore(List<MapTile> mapTileList)
    {
        MapTile resultMapTile = mapTileList[mapTileList.Count - 1];

        int sum = GetSum(mapTileList);
        int weight = GetWeightFromSequenceBySum(sum);
        // Score is the merged weight times the number of doublings from the last tile's weight up
        // to it. For example, 2,2,2 sums to 6, merges to 4 with one doubling, and scores 4; 4,4,8
        // sums to 16 with one doubling from 8 and scores 16.
        int newScore = weight * GetCountReachedNumbersBySum(resultMapTile.weight, sum);

        ScoreController.CreditBalance(newScore);

        // The best-score controller is passed the running total, not newScore.
        BestScoreController.CreditBalance(ScoreController.GetBalance());
    }

    /// <summary>
    /// Doubles weight until it reaches or passes sum, then subtracts one if it passed, so the count
    /// matches the power of two GetWeightFromSequenceBySum picks. weight must be positive or the
    /// loop never ends.
    /// </summary>
    int GetCountReachedNumbersBySum(int weight, int sum)
    {
        int countReachedNumbers = 0;

        int numberIterationWeight = weight;
        while(sum > numberIterationWeight)
        {
            numberIterationWeight *= 2;

            countReachedNumbers++;
        }

        if (sum != numberIterationWeight)
        {
            countReachedNumbers--;
        }

        return countReachedNumbers;
     }

    /// <summary>
    /// Does no scoring or merging. It only sets Busy and schedules AnimExplode after
    /// SCALE_TIME_FOR_HAMMER_BOOSTER, the time MapTile.ExplodeByHammerBooster takes to mark a tile
    /// dead and shrink it.
    /// </summary>
    public void Explode2(List<MapTile> mapTileList)
    {
        GameManager.Instance.ChangeState(GameState.Busy);

        Invoke("AnimExplode", MapTile.SCALE_TIME_FOR_HAMMER_BOOSTER);
    }

    public void AnimExplode()
    {
        // Holds the longest fall time, and NextTurn is delayed by it.
        float mxTimeForTilesWithNeedFlyColumns = 0; //move map on game field
        // For each x, the largest drop among the moved tiles, so new tiles in that column start
        // above the highest falling one.
        List <int> maxColumnsPerRow = new List<int>();
        for (int x = 0; x < xSize; x++)
        {
            maxColumnsPerRow.Add(0);
        }

        MapTile topMapTile;
        MapTile lowerMapTile;

        //animation
        ClearAnimations();
        for (int x = 0; x < xSize; x++)
        {
            for (int y = 0; y < ySize; y++)
            {
                // Scanning y upward, each dead cell takes the weight of the nearest live cell
                // above it (higher y), which then counts as dead, so live weights settle toward y
                // = 0 in order.
                topMapTile = mapTiles[x, y];
                topMapTile.SetDefaultPosition();

                if (topMapTile.dead)
                {
                    // lookup farest number
                    for (int ii = y + 1; ii < ySize; ii++)
                    {
                        lowerMapTile = mapTiles[x, ii];

                        if (!lowerMapTile.dead)
                        {
                            topMapTile.weight = lowerMapTile.weight;
                            topMapTile.dead = false;

                            lowerMapTile.weight = 0;
                            lowerMapTile.dead = true;

                            // column holds the y index, so this adds the drop in cells. A weight
                            // moving from y 4 to y 1 gets needFlyColumns 3.
                            topMapTile.needFlyColumns = topMapTile.needFlyColumns + Mathf.Abs(lowerMapTile.column - topMapTile.column);

                            if(maxColumnsPerRow[x] < topMapTile.needFlyColumns)
                            {
                                maxColumnsPerRow[x] = topMapTile.needFlyColumns;
                            }

                            break;
                        }
                    }
                }
            }
        }

        for (int x = 0; x < xSize; x++)
        {
            for (int y = 0; y < ySize; y++)
            {
                topMapTile = mapTiles[x, y];

                if (topMapTile.dead)
                {
                    // Cells still dead are the top ones of their x. They get a fresh random weight
                    // and fall one cell farther than the largest drop there, so a drop of 3 gives
                    // 4.
                    topMapTile.InitNew();

                    topMapTile.needFlyColumns = maxColumnsPerRow[x] + 1;
                }

                // Every cell refreshes its label and colour because weights moved only in data.
                topMapTile.UpdateWeightAndColor();
            }
        }

        for (int x = 0; x < xSize; x++)
        {
            for (int y = 0; y < ySize; y++)
            {
                topMapTile = mapTiles[x, y];
                if(0 < topMapTile.needFlyColumns)
                {
                    float flyTime = topMapTile.needFlyColumns * flyOneMapTile;
                    if (mxTimeForTilesWithNeedFlyColumns < flyTime)
                    {
                        mxTimeForTilesWithNeedFlyColumns = flyTime;
                    }

                    var lastPos = topMapTile.transform.position;

                    float needFlyColumns = topMapTile.needFlyColumns;
                    // Each moving tile jumps up by its drop distance and tweens back to its grid
                    // spot, so it appears to fall at flyOneMapTile seconds per cell.
                    topMapTile.transform.position = topMapTile.transform.position + Vector3.up * offsetForMapTiles.y * needFlyColumns;

                    iTween.MoveTo(topMapTile.gameObject, lastPos, flyTime);

                    topMapTile.needFlyColumns = 0;
                }
            }
        }

        // NextTurn waits for the longest fall; if nothing moved, the delay is 0.
        Invoke("NextTurn", mxTimeForTilesWithNeedFlyColumns);
    }

    void NextTurn()
    {
        // While the first tutorial runs, it advances before the state changes.
        if (Prefs.firstTutorialPanelRunningState && UITutorial.Instance != null)
        {
            UITutorial.Instance.NextField();
        }
        GameManager.Instance.ChangeState(GameState.CheckMoreSteps);
    }

    void Calc(List<MapTile> mapTileList)
    {
        MapTile resultMapTile = mapTileList[mapTileList.Count - 1];

        int sum = GetSum(mapTileList);
        // The target tile takes the largest power of two not above the chain's sum.
        resultMapTile.weight = GetWeightFromSequenceBySum(sum);

        resultMapTile.UpdateWeightAndColor();
    }

    private int GetSum(List<MapTile> mapTileList)
    {
        int sum = 0;
        int count = mapTileList.Count;

        MapTile mapTile;

        for (int i = 0; i < count; i++)
        {
            mapTile = mapTileList[i];

            sum += mapTile.weight;
        }

        return sum;
    }

    private int GetWeightFromSequenceBySum(int sum)
    {
        // Doubles from 2 until it reaches the sum, then steps back one if it overshot. Sum 12 goes
        // up to 16 and returns 8; sum 16 returns 16.
        int resultWeight = 0;

        int sequenceWeight = 2;
        while (sum > sequenceWeight)
        {
            sequenceWeight *= 2;
        }

        if (sum == sequenceWeight)
        {
            resultWeight = sequenceWeight;
        }
        else
        {
            resultWeight = sequenceWeight / 2;
        }

        return resultWeight;
    }
    #endregion

    /// <summary>
    /// A move exists when any two orthogonally adjacent cells share a weight.
    /// </summary>
    public bool CheckMoreSteps()
    {
        MapTile mapTileA, mapTileB;

        //проверка слева направо
        for (int x = 0; x < xSize - 1; x++)
        {
            for (int y = 0; y < ySize - 1; y++)
            {
                mapTileA = mapTiles[x, y];
                mapTileB = mapTiles[x + 1, y];

                if (mapTileA.weight == mapTileB.weight)
                {
                    return true;
                }

                mapTileB = mapTiles[x, y + 1];

                if (mapTileA.weight == mapTileB.weight)
                {
                    return true;
                }
            }
        }

        //Последний квадрат по оси X
        for (int x = 0; x < xSize - 1; x++)
        {
            mapTileA = mapTiles[x, ySize - 1];
            mapTileB = mapTiles[x + 1, ySize - 1];

            if (mapTileA.weight == mapTileB.weight)
            {
                return true;
            }
        }

        for (int y = 0; y < ySize - 1; y++)
        {
            mapTileA = mapTiles[xSize - 1, y];
            mapTileB = mapTiles[xSize - 1, y + 1];

            if (mapTileA.weight == mapTileB.weight)
            {
                return true;
            }
        }

        return false;
    }

    public int GetMaxWeightOnMap()
    {
        // Starts at 0, so a grid with no positive weight returns 0.
        int maxWeight = 0;

        for (int x = 0; x < xSize; x++)
        {
            for (int y = 0; y < ySize; y++)
            {
                var mapTile = mapTiles[x, y];
                if(maxWeight < mapTile.weight)
                {
                    maxWeight = mapTile.weight;
                }
            }
        }

        return maxWeight;
    }

    void ClaimEffect(MapTile mapTile, int bonusQuantity)
    {
        Vector3 sourcePos = mapTile.transform.position;
        // Needs an object tagged RubyBalance. The label follows a curve through a midpoint from
        // CUtils.GetMiddlePoint with offset -0.4.
        Transform destinationTransform = GameObject.FindWithTag("RubyBalance").transform;

        Vector3 midPos = CUtils.GetMiddlePoint(sourcePos, destinationTransform.position, -0.4f);

        Vector3[] path = new[] { sourcePos, midPos, destinationTransform.position };

        GameObject rubyFlyGO = GameObject.Instantiate(rubyFly);
        rubyFlyGO.transform.SetParent(rubyFlyCanvasTr);
        rubyFlyGO.transform.position = path[0];
        rubyFlyGO.transform.localScale = Vector3.one;

        Text title = rubyFlyGO.transform.Find("Title").GetComponent<Text>();
        title.text = "+" + bonusQuantity;

        // On arrival, iTween calls OnMoveCompleteWithCountRuby on the flying object with the bonus
        // amount.
        iTween.MoveTo(rubyFlyGO, iTween.Hash("path", path, "speed", 300, "oncomplete", "OnMoveCompleteWithCountRuby", "oncompleteparams", bonusQuantity));
    }
}
