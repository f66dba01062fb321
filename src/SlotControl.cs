/*
 * Drives three vertical reels. Start lays out one reel strip from slotsAvailable, clones it twice
 * side by side, and records the height at which a reel wraps. StartRoll runs one coroutine per
 * reel, which scrolls down and wraps to the top three times, then moves down to the winner's
 * offset and snaps there. isSpinning holds each reel's state so checkCanSpin can refuse a new roll
 * while any reel is moving.
 */
using System.Collections;
using UnityEngine;

public class SlotControl : MonoBehaviour
{
    public int[] slotArray;
    public float yIncrement;
    public float incrementSpeed;

    public GameObject slotObject;
    public GameObject[] slotsAvailable;
    public GameObject[] slotObjects;

    private int slotCount;
    private float yMax;
    private float initialPos;
    private bool[] isSpinning;

    public bool checkCanSpin()
    {
        return !isSpinning[0] && !isSpinning[1] && !isSpinning[2];
    }

    private void Start()
    {
        isSpinning = new bool[3];
        slotObjects = new GameObject[3];
        InitializeSlots();
        CalculateInitialPositions();
    }

    private void InitializeSlots()
    {
        // Copies of the last two items sit at -yIncrement and 0. The loop raises item i to
        // yIncrement*(i+1), so item 0 ends just above these copies.
        IncrementPosition(0, -yIncrement, Instantiate(slotsAvailable[slotsAvailable.Length - 2], slotObject.transform));
        IncrementPosition(0, 0, Instantiate(slotsAvailable[slotsAvailable.Length - 1], slotObject.transform));
        for (int i = 0; i < slotsAvailable.Length; i++)
        {
            IncrementPosition(0, yIncrement * i + yIncrement, slotsAvailable[i]);
        }

        slotObjects[0] = slotObject;

        // The clones are made after the strip is arranged, so each copy carries the same layout.
        // They are then shifted 5.5 left and 5.5 right.
        slotObjects[1] = Instantiate(slotObject, transform);
        slotObjects[2] = Instantiate(slotObject, transform);

        IncrementPositionX(-5.5f, slotObjects[1]);
        IncrementPositionX(5.5f, slotObjects[2]);
    }

    private void IncrementPosition(float xPosDelta, float yPosDelta, GameObject slot)
    {
        var tr = slot.transform;
        Vector3 position = tr.position;
        position.y += yPosDelta;
        position.x += xPosDelta;
        tr.position = position;
    }

    private void IncrementPositionX(float xPosDelta, GameObject slot)
    {
        var tr = slot.transform;
        Vector3 position = tr.position;
        position.x += xPosDelta;
        tr.position = position;
    }

    private void CalculateInitialPositions()
    {
        // This must run after InitializeSlots. With the reel at y 0, yIncrement 2 and five items,
        // yMax is -10, the height below which a reel wraps.
        slotCount = slotsAvailable.Length;
        initialPos = slotObject.transform.position.y;
        yMax = initialPos - (yIncrement * slotCount);
    }

    public void StartRoll(TileBlock[] winners)
    {
        for (int i = 0; i < slotObjects.Length; i++)
        {
            // winners needs at least three entries, one per reel, in reel order.
            float distance = CalculateDistance(winners[i].id);
            StartCoroutine(SpinWheel(slotObjects[i], distance, i));
        }
    }

    private float CalculateDistance(int winnerId)
    {
        var indexWinner = GetWinnersIndexFromId(winnerId);
        // With the item at index 2 and yIncrement 2, the distance is 6. That is the offset the
        // item was raised by in InitializeSlots, so lowering the reel by 6 undoes that raise.
        return indexWinner * yIncrement + yIncrement; // set per iteration of wheel brings end position to the bottom of the list
    }

    private IEnumerator SpinWheel(GameObject slot, float targetDistance, int spinningIndex)
    {
        int cycles = 0;
        isSpinning[spinningIndex] = true;
        
        while (cycles < 3)
        {
            PerformSpinStepCycle(slot, ref cycles);
            yield return null;
        }

        // If the wrapping left the reel already at or below this target, the loop below is skipped
        // and the final snap moves the reel straight there.
        var currentPos = initialPos - targetDistance;

        // The reel moves down a step a frame until it reaches the winner's position, then snaps there.
        while (slot.transform.position.y > currentPos)
        {
            var incrementAmount = incrementSpeed * Time.deltaTime;
            var nextPos = slot.transform.position.y - incrementAmount;
            slot.transform.position = new Vector3(slot.transform.position.x, nextPos, slot.transform.position.z);
            yield return null;
        }

        slot.transform.position = new Vector3(slot.transform.position.x, initialPos - targetDistance, slot.transform.position.z);
        isSpinning[spinningIndex] = false;
    }

    private float PerformSpinStepCycle(GameObject slot, ref int cycles)
    {
        var incrementAmount = incrementSpeed * Time.deltaTime;
        var currentPos = slot.transform.position.y - incrementAmount;
        // The overshoot carries over after the wrap. With yMax -10, initialPos 0, y -9.5 and a
        // step of 1, the new y would be -10.5, so the reel jumps to -0.5 and one cycle is counted.
        if (currentPos < yMax)
        {
            var delta = yMax - currentPos;
            currentPos = initialPos - delta;
            cycles++;
        }

        slot.transform.position = new Vector3(slot.transform.position.x, currentPos, slot.transform.position.z);
        return incrementAmount;
    }

    private int GetWinnersIndexFromId(int winningId)
    {
        for (int i = 0; i < slotsAvailable.Length; i++)
        {
            // The first matching item wins. An id missing from the strip throws out of StartRoll,
            // after the coroutines for earlier reels have already started.
            if (slotsAvailable[i].GetComponent<SlotItem>().GetTileBlock().id == winningId)
            {
                return i;
            }
        }

        throw new System.Exception("Winning Index not contained as available slot");
    }
}
