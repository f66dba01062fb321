using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;

public class BlockGrid : NetworkBehaviour
{
    private bool enableUpdate = true;
    private int blockSize = 3;
    
    [SerializeField] private float fastDropInterval = 0.5f;
    [SerializeField] private float dropInterval = 1f;
    public Direction gravityDirection = Direction.Down;
    
    [SerializeField] public int playerBlockDropZoneHeight = 5;
    [SerializeField] public int escapeHeight;
    [SerializeField] public int2 gridDimensions = new(7,7);
    [SerializeField] public bool renderBorder = true;
    [SerializeField] public bool cubicNormals;
    
    private List<int> fastLaners = new List<int>();
    private List<int> activeBlockGroups = new List<int>();
    private List<int> fastBlockRemovalQueue = new List<int>();

    private List<int> activeBlockRemovalQueue = new List<int>();

    private List<DeathBlockCol> hitBoxes = new List<DeathBlockCol>();
    
    private int queueNewBlock = -1;
    private int currentBlockIndex = 1;
    
    private float coinSpawnInterval = 3f; // Time interval to spawn a new coin
    private float coinSpawnIntervalMin = 2f; // Minimum time interval to spawn a new coin
    private float coinSpawnIntervalMax = 5f; // Maximum time interval to spawn a new coin
    
    public block[,] myBlockMatrix {get; private set;}
    
    [SerializeField] private Color[] blockColours;

    public int defaultBlockType {get; private set;}

    [SerializeField] private BlockRenderObjectMatrix BlockRenderMatrix;

    private SlotControl slotControl;
    
    public BlockSelectorControl blockTileSelector;
    public BlockSelector blockSelector;
    
    public UnityEvent FilledGrid;
    private int spawnAttempts = 0;

    private void SetCoinInterval()
    {
        coinSpawnInterval = UnityEngine.Random.Range(coinSpawnIntervalMin, coinSpawnIntervalMax);
    }
    
    public int2 startPos {
        get {
            // Spawn anchor: just left of centre, one row below the top border. For a 7x7 grid this
            // is (2,5).
            return new int2(gridDimensions.x / 2 - 1,gridDimensions.y-2);
        }
    }

    public void SetEnabled(bool state)
    {
        enableUpdate = state;
    }
    
    public Vector3 MatrixSpaceToWorldSpace(Vector2 matrixSpace)
    {
        return new Vector3(matrixSpace.x, matrixSpace.y, 0);
    }

    // Get the block type occupying the grid position
    public int GetBlockType(int2 matrixSpace)
    {
        return myBlockMatrix[matrixSpace.x, matrixSpace.y].blockType;
    }
    public Color GetBlockColor(int2 matrixSpace)
    {
        return myBlockMatrix[matrixSpace.x, matrixSpace.y].blockColor;
    }

    public bool IsActiveBlock(int2 gridPosition)
    {
        return IsActiveBlock(myBlockMatrix[gridPosition.x, gridPosition.y].id);
    }

    public int GetActiveBlockID()
    {
        return queueNewBlock;
    }

    public bool IsBorderBlock(int id)
    {
        return id == -1;
    }

    public bool IsRendered(int id)
    {
        return id != 0;
    }

    public bool IsEmptyBlock(int id)
    {
        // Death and coin ids count as empty, so they never block a piece and never count toward a
        // full row.
        return id == 0 || id == blockTileSelector.GetDeathBlock() || id == blockTileSelector.GetCoinBlock();
    }

    /// <summary>
    /// A hitbox is a cell that holds the death block type.
    /// </summary>
    private bool IsHitbox(int2 blockPos)
    {
        if (myBlockMatrix[blockPos.x, blockPos.y].blockType != blockTileSelector.GetDeathBlock())
        {
            return false;
        }
        return true;
    }

    private bool IsBombBlock(int2 blockPos)
    {
        if (myBlockMatrix[blockPos.x, blockPos.y].blockType != blockTileSelector.GetBombBlock())
        {
            return false;
        }
        return true;
    }

    // Method to update the grid rendering
    private void RefreshGrid()
    {
        RenderBlockMatrixClientRpc(FlattenArray(myBlockMatrix), gridDimensions.x, gridDimensions.y);
    }
    
    // Method to check if the player can spin the slot machine
    public bool CheckCanSpin()
    {
        return slotControl.checkCanSpin();
    }

    private void Awake()
    {
        BlockRenderMatrix = GetComponent<BlockRenderObjectMatrix>();
        slotControl = FindAnyObjectByType<SlotControl>();
        defaultBlockType = blockTileSelector.GetDefaultTileBase();
        
    }

    private void FixedUpdate()
    {
        // Only the server runs the simulation; clients get the grid through the ClientRpcs.
        if (!IsServer) return;
        if (!enableUpdate) return;
        // General game loop
        UpdateActiveBlocks();
        UpdateFastBlocksLane();
        UpdateBlockGroups();
        AddCoins();
        ClearHitBoxes();
    }
    

    void Start()
    {
        if (!IsServer) return;
        RespinBlockPoolServerRpc();
    }

    #region RemoveBlocks
    
    [ServerRpc]
    public void RespinBlockPoolServerRpc()
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        if (IsServer || IsHost)
        {
            int[] slots = blockTileSelector.ReSpinBlockPool();    
            StartClientSpinClientRpc(slots);
            
        }
    }

    [ClientRpc]
    public void StartClientSpinClientRpc(int[] slots)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        if (IsClient || IsHost)
        {
            TileBlock[] tiles = blockTileSelector.GetTilesFromId(slots);    
            slotControl.StartRoll(tiles);
        }
    }
    /// <summary>
    /// Remove a block from the grid, and trigger an explosion or tile swap, if the block is of specific type.
    /// </summary>
    /// <param name="blockPosition">The block to remove.</param>
    /// <param name="refresh">True to refresh the grid rendering. Not necessary when the block is part of a explosion, ie the block keeps falling. </param>
    public void RemoveBlock(int2 blockPosition, bool refresh)
    {
        if (IsBombBlock(blockPosition))
        {
            // Clear save data
            this.myBlockMatrix[blockPosition.x, blockPosition.y].blockType = 0;
            this.myBlockMatrix[blockPosition.x, blockPosition.y].id = 0;
            
            InitiateExplosion(blockPosition);
        }
        else
        {
            // Remove block
            this.myBlockMatrix[blockPosition.x, blockPosition.y].blockType = 0;
            this.myBlockMatrix[blockPosition.x, blockPosition.y].id = 0;
            
            // Refresh view
            if (refresh) RefreshGrid();
        }
    }

    public void AddBlockSingle(int2 blockPosition, int blockId, bool removeOnContact)
    {
        // Update the grid data
        this.myBlockMatrix[blockPosition.x, blockPosition.y].blockType = blockId;
        // Coins and death cells get the coin id so that they count as empty and never block
        // movement or fill a row.
        this.myBlockMatrix[blockPosition.x, blockPosition.y].id = removeOnContact? blockTileSelector.GetCoinBlock() : 1;

        // Refresh the view
        RefreshGrid();
    }
    
    #endregion

    #region BlockMatrixRendering
    public void GenerateGrid(Vector2 dimensions, block[,] blockgrid, Vector2[] escapeBlocks)
    {
        if (IsServer)
        {
            ReassignBlockMatrixValues(blockgrid);
            SetUpGridClientRpc((int)dimensions.x, (int)dimensions.y, FlattenArray(myBlockMatrix));
            RemoveEscapeBlocksClientRpc(escapeBlocks);
            RenderBlockMatrixClientRpc(FlattenArray(myBlockMatrix), (int)dimensions.x, (int)dimensions.y);
        }
    }
    
    private static block[] FlattenArray(block[,] blockMatrixToCopy)
    {
        if (blockMatrixToCopy == null)
        {
            return null;
        }
        // Flattened row-major by x then y; ReconstructMatrix reads the array back in the same
        // order, so rows must be the x size and cols the y size.
        block[] flatArray = new block[blockMatrixToCopy.GetLength(0) * blockMatrixToCopy.GetLength(1)];
        var index = 0;
        for (var i = 0; i < blockMatrixToCopy.GetLength(0); i++)
        {
            for (var j = 0; j < blockMatrixToCopy.GetLength(1); j++)
            {
                flatArray[index++] = blockMatrixToCopy[i, j];
            }
        }
        return flatArray;
    }
    
    private static block[,] ReconstructMatrix(block[] flatArray, int rows, int cols)
    {
        block[,] blockMatrix = new block[rows, cols];
        var index = 0;
        for (var i = 0; i < rows; i++)
        {
            for (var j = 0; j < cols; j++)
            {
                blockMatrix[i, j] = flatArray[index++];
            }
        }

        return blockMatrix;
    }

    [ClientRpc]
    private void RenderBlockMatrixClientRpc(block[] blockMatrix, int rows, int cols)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        if (IsClient || IsHost)
        {
            myBlockMatrix = ReconstructMatrix(blockMatrix, rows, cols);
            BlockRenderMatrix.RenderMyBlockMatrix();
        }
    }
    #endregion
    
    private void UpdateBlockGroups()
    {
        // clean up groups that are removed from grid
        if (fastBlockRemovalQueue.Count > 0 || activeBlockRemovalQueue.Count > 0)
        {
            fastBlockRemovalQueue.ForEach(
                block =>
                { fastLaners.RemoveAll(i => i == block); });
            fastBlockRemovalQueue.Clear();
            activeBlockRemovalQueue.ForEach(
                block =>
                { activeBlockGroups.RemoveAll(i => i == block); });
            activeBlockRemovalQueue.Clear();
            
            CheckForClears();
        }
    }

    public bool IsActiveBlock(int id)
    {
        foreach(int groupId in activeBlockGroups)
        {
            if (groupId == id) return true;
        }
        
        foreach(int groupId in fastLaners)
        {
            if (groupId == id) return true;
        }
        return false;
    }
    
    #region FastLane

    [ServerRpc]
    public void AddToFastLaneServerRpc(int playerActiveBlockGroupID)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        if (IsServer || IsHost)
        {
            fastLaners.Add(playerActiveBlockGroupID);
            activeBlockGroups.RemoveAll(i => i == playerActiveBlockGroupID);
            // A new piece is queued only when the fast-dropped group has already left the spawn
            // point, so one piece cannot be hurried twice to queue two spawns.
            if (!startPos.Equals(GetBlock(playerActiveBlockGroupID))) QueueNewBlockServerRpc(playerActiveBlockGroupID);
        }
    }

    #endregion

    #region GravityPhysics
    // Update fall to ground blocks
    private void UpdateActiveBlocks()
    {
        if (Time.time - timeSinceLastDrop > dropInterval)
        {
            // queueNewBlock stays -1 until a new id is queued, so IsBorderBlock(-1) is used here
            // to mean nothing is waiting to spawn.
            if (!IsBorderBlock(queueNewBlock)) CreateNewBlock(queueNewBlock);
            
            activeBlockGroups.ForEach(block =>
            {
                DropBlock(block, gravityDirection);
            });
            
            timeSinceLastDrop = Time.time;
        }
    }
    
    // Update fast falling blocks
    private void UpdateFastBlocksLane()
    {
        if (Time.time - timeSinceLastFastDrop > fastDropInterval)
        {
            fastLaners.ForEach(block =>
            {
                DropFastBlock(block, gravityDirection);
            });
            
            timeSinceLastFastDrop = Time.time;
        }
    }

    private void DropBlock(int block, Direction direction)
    {
        bool blockMoved = ServerSideShiftMatrixBlockGroup(block, direction);
        if (!blockMoved)
        {
            
            // Called from inside activeBlockGroups.ForEach, so the landed id is only queued here;
            // removing it from the list mid-iteration would throw.
            activeBlockRemovalQueue.Add(block);
        }
    }
    
    private void DropFastBlock(int block, Direction direction)
    {
        bool blockMoved = ServerSideShiftMatrixBlockGroup(block, direction);
        if (!blockMoved)
        {
                       
            // Queue ID's for removal as foreach
            // should not be editing list runtime
            activeBlockGroups.Add(block);
            // A fast group that lands moves back into activeBlockGroups and is queued for removal
            // from fastLaners, which happens in UpdateBlockGroups after the ForEach has finished.
            fastBlockRemovalQueue.Add(block);
        }
    }
    #endregion
    
    #region Explosion
    private float timeSinceLastDrop = 0f;
    private float timeSinceLastFastDrop = 0f;
    private void PushHitBlock(int2 blockPos)
    {
        // The death cell is stored with the coin id, so IsEmptyBlock treats it as free space until
        // ClearHitBoxes removes it.
        AddBlockSingle(blockPos, blockTileSelector.GetDeathBlock() ,true);
        
        DeathBlockCol col = new(){
            length = 0.5f,
            pos = blockPos,
            timeTriggered = Time.time
        };
        hitBoxes.Add(col);
    }

    private void ClearHitBoxes()
    {
        List<DeathBlockCol> cleared = new List<DeathBlockCol>();
        foreach (var hitBox in hitBoxes)
        {
            if (Time.time - hitBox.timeTriggered > hitBox.length)
            {
                
                // The cell is cleared only if it still holds a death tile, so a piece that has
                // since moved into it is not erased.
                if (GetBlockType(hitBox.pos) == blockTileSelector.GetDeathBlock())
                {
                    // Clear save data
                    this.myBlockMatrix[hitBox.pos.x, hitBox.pos.y].blockType = 0;
                    this.myBlockMatrix[hitBox.pos.x, hitBox.pos.y].id = 0;

                }
                cleared.Add(hitBox);
            }
        }
        cleared.ForEach(x =>
        {
            hitBoxes.Remove(x);
        });
        // This sends the whole grid to the clients on every physics tick, even when no hitbox has
        // expired.
        RefreshGrid();
    }

    private struct DeathBlockCol{
        public int2 pos;
        public float timeTriggered;
        public float length;
    }
    public void InitiateExplosion(int2 blockPosition)
    {
        // Spawning Explosion
        int2 gridRepositioned = blockPosition;
        gridRepositioned.x -= 1;
        gridRepositioned.y -= 1;
        // Spawning VFX at the same time can save a few lines of code!
        
        // Explosion Logic
        // Removes all object in a 3x3 square marked in the function using xand y.
        for(int x = 0; x < 3; x++)
        {
            for(int y = 0; y < 3; y++)
            {
                int blockId = this.myBlockMatrix[gridRepositioned.x + x, gridRepositioned.y + y].id;
                
                if (IsBorderBlock(blockId)) continue;
                // Cells already hit are skipped, which stops the recursion from running forever
                // when two bombs are inside each other's blast.
                if (IsHitbox(new int2(gridRepositioned.x + x, gridRepositioned.y + y))) continue;

                BlockGridVFX.Instance.SpawnVFX(
                    MatrixSpaceToWorldSpace(new Vector2(gridRepositioned.x + x, gridRepositioned.y + y)),
                    BlockGridVFX.VisualEffectType.Explosion);
                
                int2 checkPos = new int2(gridRepositioned.x + x, gridRepositioned.y + y);
                // The bomb cell is marked as a death cell before recursing, so the chained
                // explosion skips it and does not bounce back.
                if (IsBombBlock(checkPos))
                {
                    PushHitBlock(checkPos);
                    InitiateExplosion(checkPos);
                }
                else
                {
                    PushHitBlock(checkPos);
                }
            }
                
        }
        DropFloatingBlocks();
        RefreshGrid();
    }
    #endregion
    
    #region Coins

    // Method to add coins to the blocks randomly,
    // We currently check if the first block is empty.
    public void AddCoins()
    {
        if (Time.time - timeSinceLastCoinSpawn > coinSpawnInterval)
        {
            SetCoinInterval();
            timeSinceLastCoinSpawn = Time.time;
            
            // Random.Range with integers leaves out the upper bound, so x runs over the inner
            // columns, 1 to width-2.
            int randomX = UnityEngine.Random.Range(1, this.gridDimensions.x-1);
            
            for (int i = 0; i < this.gridDimensions.y; i++)
            {
                if (IsEmptyBlock(this.myBlockMatrix[randomX,i].id))
                {
                    // The coin goes into the first free cell found from the bottom.
                    this.AddBlockSingle(new int2(randomX, i), blockTileSelector.GetCoinBlock(), true);
                    return;
                } 
            }
        }
    }
    #endregion
    
    #region Load
    private float timeSinceLastCoinSpawn = 0f;
    private void ReassignBlockMatrixValues(block[,] blocks)
    {
        if (blocks == null) return;
        int rowLength = blocks.GetLength(0);
        int colLength = blocks.GetLength(1);
        
        myBlockMatrix = new block[rowLength, colLength];

        for (int x = 0; x < rowLength; x++)
        {
            for (int y = 0; y < colLength; y++)
            {
                myBlockMatrix[x,y] = blocks[x,y];
            }
        }
    }
    
    // Method to set up the grid
    // This is called by server alone
    [ClientRpc]
    private void SetUpGridClientRpc(int rows, int cols, block[] blockMatrixToCopy)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        if (IsClient  || IsHost)
        {
            // If a copy matrix was supplied, this should be used to create the board.
            if (blockMatrixToCopy != null)
            {
                myBlockMatrix = ReconstructMatrix(blockMatrixToCopy, rows, cols);
            }
            // If no matrix was supplied, the server could be initialising a new game.
            else
            {
                // A new board is built from gridDimensions rather than the rows and cols
                // arguments.
                myBlockMatrix = new block[gridDimensions.x, gridDimensions.y];
                // Initialize the grid data
                for (int i = 0; i < gridDimensions.x; i++)
                {
                    for (int j = 0; j < gridDimensions.y; j++)
                    {
                        myBlockMatrix[i, j] = new block() { blockType = 0, id = 0 };
        
                        // Set borders
                        if (renderBorder && (j == 0 || j == gridDimensions.y - 1))
                        {
                            myBlockMatrix[i, j].id = -1;
                            continue;
                        }
                        if (renderBorder && (i == 0 || i == gridDimensions.x - 1))
                        {
                            myBlockMatrix[i, j].id = -1;
                            continue;
                        }
                        // default
                        myBlockMatrix[i, j].id = 0;
                    }
                }
            }
            
        }
    }

    
    [ClientRpc]
    private void RemoveEscapeBlocksClientRpc(Vector2[] escapeBlocks = null)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        if (IsClient || IsHost)
        {
            foreach (var escapeBlock in escapeBlocks)
            {
                // Turns the side wall cells given in escapeBlocks into empty cells. This runs on
                // each client's copy; the server's matrix comes from GenerateGrid.
                this.RemoveBlock(new int2((int) escapeBlock.x, (int) escapeBlock.y), false);
            }
        }
    }


    
    public int2[] GetEscapeBlocks()
    {
        // The escape openings are two cells high, one on each side wall, starting at escapeHeight.
        return new[]{new int2(0, escapeHeight), new int2(0, escapeHeight+1), new int2(gridDimensions.x-1, escapeHeight), new int2(gridDimensions.x-1, escapeHeight+1)};
    }
    #endregion
    
    #region BlockManipulate
    [ServerRpc]
    public void QueueNewBlockServerRpc(int playerActiveBlockGroupID)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        if (IsServer || IsHost)
        {
            // Ids come from the same counter that DropFloatingBlocks uses, so new pieces and
            // floating groups never get the same id. The counter starts at 1 so that it never
            // hands out 0 (empty) or 1 (the raw shape marker), and it skips the death and coin ids,
            // which IsEmptyBlock counts as empty.
            do currentBlockIndex += 1; while (IsEmptyBlock(currentBlockIndex));
            queueNewBlock = currentBlockIndex;
        }
    }

    public void CreateNewBlock(int playerActiveBlockGroupID)
    {
        
        // While a group sent down the fast lane still sits within three rows of the spawn row,
        // spawning is put off for up to five drop ticks; a sixth wait counts as a filled grid.
        if (fastLaners.Exists(group => GetBlock(group).y >= startPos.y - 3) && spawnAttempts <= 4)
        {
            spawnAttempts++;
            return;
        }
            

        if (spawnAttempts > 4)
        {
            FilledGrid.Invoke();
            return;
        }
        spawnAttempts = 0;
            
            
        block[,] playerNewBlock = blockSelector.GetRandomBlock();
        Color blockColor = blockColours[UnityEngine.Random.Range(0, blockColours.Length)];
        if (!CheckOverlap(startPos, playerActiveBlockGroupID, playerNewBlock, blockSize))
        {
            // replay
            FilledGrid.Invoke();
            return;
        }
            
            
        block[,] fill3x3block = new block[blockSize, blockSize];
        // Array.Copy walks both 2D arrays in row-major order; this lines up cell for cell only
        // when playerNewBlock is itself blockSize by blockSize.
        System.Array.Copy(playerNewBlock, fill3x3block, playerNewBlock.Length);
        
        int[] randomTiles =  blockTileSelector.GetRandomDropBlockType(blockSize * blockSize);
        for (int x = 0; x < blockSize; x++)
        {
            for (int y = 0; y < blockSize; y++)
            {

                // Shape cells carry id 1 and empty cells id 0, so multiplying stamps the group id
                // onto the filled cells and leaves the empty ones at 0.
                fill3x3block[x,y].id *=  playerActiveBlockGroupID;
                
                // randomTiles holds blockSize*blockSize entries, one for each cell.
                fill3x3block[x,y].blockType = randomTiles[x * blockSize + y];
                
                fill3x3block[x,y].blockColor = blockColor;
            }
        }

        SetBlockPosition(startPos, playerActiveBlockGroupID, fill3x3block, blockSize);
        activeBlockGroups.Add(playerActiveBlockGroupID);
        // Resetting to -1 stops the same id being spawned again on the next drop tick.
        queueNewBlock = -1;

    }
       
    public bool ServerSideShiftMatrixBlockGroup(int id, Direction direction)
    {
        
            
        int2 blockGroupPos = GetBlock(id);
        if (blockGroupPos.x == -1) return false;
            
        int border = 1;
        int2 boxSelection = blockSize + border * 2;
        block[,] selection = GetBlockSection(id, blockGroupPos, ref boxSelection, border);
            
        BlockMatrixOperations.ShiftMyMatrix(ref selection, direction);

        if (!CheckOverlap(blockGroupPos, id, selection, boxSelection, border))
        {
            // Blocked by another block, Do not move
            return false;
        }

        SetBlockPosition(blockGroupPos, id, selection, boxSelection, border);
        return true;
    }

    [ServerRpc]
    public void ShiftMatrixBlockGroupServerRpc(int id, Direction direction)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        if (IsServer || IsHost)
        {
            int2 blockGroupPos = GetBlock(id);
            if (IsBorderBlock(blockGroupPos.x)) return;
            
            int border = 1;
            int2 boxSelection = blockSize + border * 2;
            block[,] selection = GetBlockSection(id, blockGroupPos, ref boxSelection, border);
            
            BlockMatrixOperations.ShiftMyMatrix(ref selection, direction);

            if (!CheckOverlap(blockGroupPos, id, selection, boxSelection, border))
            {
                // Blocked by another block, Do not move
                return;
            }

            SetBlockPosition(blockGroupPos, id, selection, boxSelection, border);
        }
        
        
        
    }
    
    // Method to rotate a block
    [ServerRpc]
    public void RotateBlockServerRpc(int id)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        if (IsServer || IsHost)
        {
            int2 blockGroupPos = GetBlock(id);
            if (IsBorderBlock(blockGroupPos.x)) return;
            
            // Save before rotate
            int2 boxSelection = blockSize;
            block[,] outgoingBlock =GetBlockSection(id, blockGroupPos, ref boxSelection);

            // Rotating works only on a square box; a box cut short at the grid edge is left
            // unrotated.
            if(boxSelection.x != boxSelection.y){
                return;
            }

            block[,] rotatedBlock = RotateBlockSection(outgoingBlock, boxSelection);
            if (!CheckOverlap(blockGroupPos, id, rotatedBlock, boxSelection))
            {
                // Blocked by another block, Do not move
                return;
            }

            SetBlockPosition(blockGroupPos, id, rotatedBlock, boxSelection);
        }
        
    }
    
    #endregion
    
    #region BlockManipulate-Utils

    /// <summary>
    /// Scans columns from left to right and each column from the top down, and returns the corner of
    /// the group's box: the leftmost column and the topmost row that hold the id anywhere in the
    /// group. Returns (-1,-1) when the id is absent; callers test x against -1.
    /// </summary>
    public int2 GetBlock(int id)
    {
        // Initialize found position
        int foundPosX = -1;
        int foundPosY = -1;

        // Loop through each row and column
        for(int j = 0; j < gridDimensions.x; j++) 
        {
            for(int i = gridDimensions.y - 1 ; i >= 0 ; i--)
            {
                if (myBlockMatrix[j,i].id == id)
                {
                    if (IsBorderBlock(foundPosX)) foundPosX = j;
                    if (i > foundPosY) foundPosY = i;
                    break; // break out of inner loop
                }
            }
        }
        return new int2(foundPosX, foundPosY);
        
    }
    
    private block[,] GetBlockSection(int blockId, int2 blockPos, ref int2 blockSize, int borderSize = 0)
    {
        AdjustBlockSize(blockPos, ref blockSize, borderSize);
        block[,] outgoingMatrix = new block[blockSize.x, blockSize.y];
        
        // Copy the relevant portion off the block
        for (int i = 0; i < blockSize.x; i++)
        {
            for (int j = 0; j < blockSize.y; j++)
            {
                // Columns grow to the right and rows shrink downward from the anchor, and the
                // border widens the box by borderSize on every side. For example, an anchor of
                // (3,5) with border 1 reads x from 2 and y from 6 downward.
                block blockId_Type = myBlockMatrix[blockPos.x + i - borderSize, blockPos.y - j + borderSize];
                
                // remove the blockMatrix data if it doesn't mach the search id.
                if (blockId_Type.id != blockId)
                {
                    // Cells of other groups are blanked in the copy so that shifting or rotating
                    // carries only this group's cells.
                    blockId_Type.id = 0;
                    blockId_Type.blockType = defaultBlockType;
                }
                    
                outgoingMatrix[i, j] = blockId_Type;
            }
        }

        return outgoingMatrix; // The block we taken off the grid, possibly for shifting and recreation.
    }
    
    private void AdjustBlockSize(int2 blockPos, ref int2 blockSize, int borderSize)
    {
        // Ensure block boxSelection doesn't exceed grid boundaries
        int yOvershoot = blockPos.y - blockSize.y + borderSize + 1;
        if(yOvershoot < 0) blockSize.y += yOvershoot;
        // For example, with grid width 7, anchor x 5, size 5 and border 1, the overshoot is
        // -5-5+7+1 = -2, so the width becomes 3.
        int xOvershoot = -blockPos.x - blockSize.x + gridDimensions.x + borderSize;
        if(xOvershoot < 0) blockSize.x += xOvershoot;
    }

    private block[,] RotateBlockSection(block[,] originalBlock, int2 blockSize, int border = 0)
    {
        block[,] rotatedBlock = new block[blockSize.x, blockSize.y];
        if(blockSize.x != blockSize.y)
        {
            Debug.Log("The boxSelection for this Block is not square");
            return rotatedBlock;
        }
        
        // Rotate the block
        for(int i = 0; i < blockSize.x-border; i++)
        {
            for(int j = border; j < blockSize.y; j++)
            {
                // This is a quarter turn of the square box; ModifyRotation then pushes the result
                // against the top and left edges so the anchor corner stays filled.
                rotatedBlock[i, j] = originalBlock[blockSize.x - 1 - j, i];
            }
        }
        
        ModifyRotation(ref rotatedBlock, blockSize); 
        return rotatedBlock;
    }

    private block[,] ModifyRotation(ref block[,] rotatedBlock, int2 blockSize)
    {
        BlockMatrixOperations.ShiftRecursive(ref rotatedBlock, blockSize , 0 , Direction.Up);
        BlockMatrixOperations.ShiftRecursive(ref rotatedBlock, blockSize , 0 , Direction.Left);

        return rotatedBlock;
    }

    private bool CheckOverlap(int2 blockPos, int blockID, block[,] blockGroup, int2 blockSize, int borderSize = 0)
    {
        // Moves the anchor to the top-left corner of the bordered box, matching the offsets used
        // by GetBlockSection and SetBlockPosition.
        blockPos.x -= borderSize;
        blockPos.y += borderSize;
        
        // Check for overlap with existing blocks
        for (int i = 0; i < blockSize.x; i++)
        {
            for (int j = 0; j < blockSize.y; j++)
            {
                if (!IsEmptyBlock(blockGroup[i,j].id))
                {
                    // Check if new position would be overlapping an existing block. if so, prevent rotation.
                    int x = blockPos.x + i; 
                    int y = blockPos.y - j;
                    
                    // A piece cell never enters the outer ring, wall openings included
                    if (y >= gridDimensions.y - 1 || y < 1 || x < 1 || x >= gridDimensions.x - 1)
                    {
                        return false; 
                    }
        
                    // Prevent overlap with existing block
                    if (!IsEmptyBlock(myBlockMatrix[x,y].id) && myBlockMatrix[x,y].id != blockID)
                    {
                        return false; 
                    }
                    
                    // Block is non-critical object, therefore overlap it.
                    if (IsBorderBlock(myBlockMatrix[x,y].id) && myBlockMatrix[x,y].id == blockID)
                    {
                        return false; 
                    }
                }
            }
        }

        return true;
    }
    
    private void SetBlockPosition(int2 blockPos, int blockID, block[,] block, int2 blockSize, int borderSize = 0)
    {
        blockPos.x -= borderSize;
        blockPos.y += borderSize;
        
        for (int i = 0; i < blockSize.x; i++)
        {
            for (int j = 0; j < blockSize.y; j++)
            {
                // Remove old block position
                if (myBlockMatrix[blockPos.x + i, blockPos.y - j].id == blockID && block[i, j].id != blockID)
                {
                    myBlockMatrix[blockPos.x + i, blockPos.y - j].id = 0;
                    myBlockMatrix[blockPos.x + i, blockPos.y - j].blockType = defaultBlockType;
                }
                // Move block to new position
                else if(block[i, j].id == blockID && !IsBorderBlock(blockID) && !IsBorderBlock(myBlockMatrix[blockPos.x + i, blockPos.y - j].id))
                {
                    myBlockMatrix[blockPos.x + i, blockPos.y - j] = block[i, j];
                }
            }
        }

        RefreshGrid();
    }
    #endregion
    
    
    #region Clearing
    private void CheckForClears()
    {
        // Scans only the inner rows and columns, leaving out the border ring.
        for (int j = 1; j < gridDimensions.y - 1; j++)
        {
            bool clear = true;
            for (int i = 1; i < gridDimensions.x - 1; i++)
            {
                if (IsEmptyBlock(myBlockMatrix[i,j].id) || IsBorderBlock(myBlockMatrix[i,j].id) )
                {
                    clear = false;
                    break;
                }
            }

            if (clear)
            {
                ClearLine(j);
                return;
            }
        }
    }
    
    public void ClearColLine(int col)
    {
        for (int j = 0; j < gridDimensions.y; j++)
        {
            if (IsBorderBlock(myBlockMatrix[col,j].id)) continue;
            if (!IsEmptyBlock(myBlockMatrix[col,j].id))
            {
                BlockGridVFX.Instance.SpawnVFX(
                    MatrixSpaceToWorldSpace(new Vector2(col, j)), 
                    BlockGridVFX.VisualEffectType.BlockClear);
            }
            
            myBlockMatrix[col, j].id = 0;
            PushHitBlock( new int2(col, j));
        }
        DropFloatingBlocks();
    }

    private void DropFloatingBlocks()
    {
        // Add the logic for handling floating blocks.
        for (int x = 1; x < gridDimensions.x-1; x++)
        {
            int groupChain = 0;
            for (int y = 0; y < gridDimensions.y-1; y++)
            {
                int id = myBlockMatrix[x,y].id;
                // Any empty, border or moving cell breaks the chain. Starting at y = 0 reads y-1 =
                // -1 only if a non-border cell sits in row 0, which can happen only when
                // renderBorder is off.
                if (IsEmptyBlock(id) || IsBorderBlock(id) || IsActiveBlock(id)) groupChain = 0;
                else if (IsEmptyBlock(myBlockMatrix[x,y-1].id) && 
                         (
                             x == 1 && IsEmptyBlock(myBlockMatrix[x+1,y].id) ||
                             x == gridDimensions.x-2 && IsEmptyBlock(myBlockMatrix[x-1,y].id) ||
                             IsEmptyBlock(myBlockMatrix[x+1,y].id) && 
                             IsEmptyBlock(myBlockMatrix[x-1,y].id)
                             ) || 
                         groupChain != 0 )
                {
                    if (groupChain == 0)
                    {
                        do currentBlockIndex += 1; while (IsEmptyBlock(currentBlockIndex));
                        
                        Debug.Log(currentBlockIndex);
                        
                        // start of a floating block group
                        groupChain = currentBlockIndex;
                        myBlockMatrix[x,y].id = currentBlockIndex;
                        activeBlockGroups.Add(currentBlockIndex);
                    }
                    else
                    {
                        // continuation of a floating block group
                        myBlockMatrix[x,y].id = groupChain;
                    }
                }
            }
        }
    }
    
    // Method to clear a horizontal line
    private void ClearLine(int row)
    {
        for (int i = 0; i < gridDimensions.x; i++)
        {
            if (IsBorderBlock(myBlockMatrix[i,row].id)) continue;
            
            if (!IsEmptyBlock(myBlockMatrix[i,row].id))
            {
                BlockGridVFX.Instance.SpawnVFX(
                    MatrixSpaceToWorldSpace(new Vector2(i, row)), 
                    BlockGridVFX.VisualEffectType.BlockClear);
            }
            RemoveBlock(new int2(i, row), false);
            
        }
        
        MoveDownLines(row);
        DropFloatingBlocks();
        // Checks again after the shift, because the shift can complete another row. Each call
        // clears at most one row.
        CheckForClears();
    }

    // Method to move down blocks above the cleared line
    private void MoveDownLines(int row)
    {
        // Every inner column, and only the rows above the cleared one.
        for (int i = 1; i < gridDimensions.x-1; i++)
        {
            for (int j = row + 1; j < gridDimensions.y - 1; j++)
            {
                if (!IsEmptyBlock(myBlockMatrix[i,j].id) && !IsActiveBlock(myBlockMatrix[i,j].id) 
                                                         && !IsBorderBlock(myBlockMatrix[i,j].id)
                                                         && !fastLaners.Contains(myBlockMatrix[i,j].id)
                                                         && !activeBlockGroups.Contains(myBlockMatrix[i,j].id)
                                                         && IsEmptyBlock(myBlockMatrix[i,j-1].id))
                {
                    // Each block moves down by one cell only, and only into an empty cell;
                    // DropFloatingBlocks then turns the blocks still left floating into groups
                    // that fall.
                    myBlockMatrix[i,j-1] = myBlockMatrix[i, j];
                    myBlockMatrix[i,j].id = 0;
                }
            }
        }
    }
    #endregion
    
}
