/*
 * Precomputes a ring of 60 turns from actor initiative and walks it as play proceeds. Init fills
 * the ring, and ActivateTurn advances TurnIndex to the next valid turn. TemporaryShift swaps two
 * turns by overriding both indices and remembers them until play has moved far enough past their
 * original slots. After each change the list is re-sorted by effective index, and listeners
 * receive the upcoming valid turns, starting at TurnIndex and wrapping around.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Keystone;
using UI;
using UnityEngine;

public class TurnManager
{
    private event Action<List<TurnData>> _onTurnOrderChange;
    const int TURN_ORDER_LENGTH = 60;
    /// <summary>
    /// Each actor accumulates its initiative every pass, and crossing this value earns a turn.
    /// </summary>
    const int INITIATIVE_THRESHOLD = 1000;
    /// <summary>
    /// Six slots: how far TurnIndex must move past a swapped turn's original slot before its
    /// override is dropped.
    /// </summary>
    const int REACT_DISTANCE = TURN_ORDER_LENGTH / 10;

    public List<TurnData> TurnOrder { get { return _turnOrder; } }
    public int TurnIndex { get; private set; }

    List<TurnData> _turnsToClear = new List<TurnData>();
    List<TurnData> _turnOrder = new List<TurnData>(TURN_ORDER_LENGTH);


    public TurnManager()
    {
    }

    /// <summary>
    /// A start of -1 makes the first ActivateNextTurn land on slot 0. For example, A with 600 and B
    /// with 400 start at 600 and 400. Turn 0 goes to A (1200, back to 200), and the re-sort puts B
    /// first. Turn 1 takes two passes and goes to B (1200, back to 200, A at 800). Turn 2 goes to
    /// A.
    /// </summary>
    public void Init(List<ActorController> actors, int start = -1)
    {
        _turnOrder.Clear();
        _turnsToClear.Clear();

        TurnIndex = start;
        var initiatives = new Dictionary<ActorController, SafeInt>();
        for (int i = 0; i < actors.Count; i++)
        {
            initiatives.Add(actors[i], actors[i].Initiative);
        }

        for (int i = 0; i < TURN_ORDER_LENGTH; i++)
        {
            ActorController nextActor = null;
            // Needs an actor with positive initiative, or this loop never ends. A pass stops at
            // the winner, so only actors ahead of it gain initiative in that pass.
            while (nextActor == null)
            {
                for (int j = 0; j < actors.Count; j++)
                {
                    var actor = actors[j];
                    initiatives[actor] += actor.Initiative;
                    if (initiatives[actor] > INITIATIVE_THRESHOLD)
                    {
                        nextActor = actor;
                        initiatives[actor] -= INITIATIVE_THRESHOLD;
                        break;
                    }
                }
            }

            // Re-sorting puts the actor closest to the threshold first for the next pass. It
            // builds a new list, leaving the caller's list untouched.
            actors = actors.OrderByDescending(actor => (int)initiatives[actor]).ToList();
            _turnOrder.Add(new TurnData(nextActor, i));
        }

        if (_onTurnOrderChange != null)
            _onTurnOrderChange(GetUpcomingTurns(TURN_ORDER_LENGTH));
    }

    public void RegisterListener(Action<List<TurnData>> onTurnOrderChange)
    {
        // Removing first keeps a listener from being subscribed twice.
        _onTurnOrderChange -= onTurnOrderChange;
        _onTurnOrderChange += onTurnOrderChange;
    }

    public void UnregisterListener(Action<List<TurnData>> onTurnOrderChange)
    {
        _onTurnOrderChange -= onTurnOrderChange;
    }

    public void Render()
    {
    }

    public void OverwriteTurnPosition(int index, ActorController actor)
    {
        // Puts a fresh, unoverridden turn into that list slot, with the slot as its original
        // index.
        index = Mathf.Clamp(index, 0, TURN_ORDER_LENGTH - 1);
        if (index >= _turnOrder.Count)
            return;

        _turnOrder[index] = new TurnData(actor, index);
    }

    public void SetIndex(int index)
    {
        TurnIndex = index;
    }

    public List<TurnData> GetUpcomingTurns(int count)
    {
        return GetUpcomingTurns(TurnIndex, count);
    }

    /// <summary>
    /// Wraps at the end and skips invalid turns until count turns are gathered or 60 slots are
    /// checked. From 58 with all turns valid, four turns are 58, 59, 0 and 1.
    /// </summary>
    public List<TurnData> GetUpcomingTurns(int start, int count)
    {
        var turns = new List<TurnData>();

        var index = Mathf.Clamp(start, 0, int.MaxValue);
        int maxCount = 0;
        while (turns.Count < count && maxCount < TURN_ORDER_LENGTH)
        {
            if (index >= _turnOrder.Count)
                index = 0;

            if (!_turnOrder[index].Validate())
            {
                index++;
                maxCount++;
                continue;
            }

            turns.Add(_turnOrder[index]);
            index++;
            maxCount++;
        }

        return turns;
    }

    /// <summary>
    /// From slot 59 the search starts at 60, which wraps to 0.
    /// </summary>
    public void ActivateNextTurn()
    {
        ActivateTurn(TurnIndex + 1);
    }

    public void ActivateTurn(int index)
    {
        var turn = FindWhere(index, (turnData) => turnData.Validate());

        if (turn != null)
        {
            TurnIndex = turn.Index;
            turn.Activate();
        }

        // Runs after TurnIndex moves so distances are measured from the new turn, and before
        // sorting so cleared turns return to their original slots.
        ClearOverrides();
        OrganizeTurns();
        if (_onTurnOrderChange != null)
            _onTurnOrderChange(GetUpcomingTurns(TURN_ORDER_LENGTH));
    }

    public int GetNextActorTurnIndex(ActorController a)
    {
        // Starts after the current turn and wraps, so an actor whose only valid turn is the
        // current one gets its current index back.
        var turn = FindWhere(TurnIndex + 1, (turnData) => turnData.Validate() && turnData.IsActorTarget(a));
        if (turn == null)
            return -1;

        return turn.Index;
    }

    /// <summary>
    /// Moves the actor's first turn at or after TurnIndex onto the nearest valid turn amount slots
    /// away and swaps their indices. A turn at 10 with amount 3 and slot 13 valid becomes 13, and
    /// the turn at 13 becomes 10.
    /// </summary>
    public void TemporaryShift(int amount, ActorController a)
    {
        // Matches the target only, so a dead or sleeping actor's turn is still found.
        var turn = FindFirst(TurnIndex, a);
        if (turn == null)
            return;

        TurnData other = null;
        // A start below zero clamps to 0 first, so turn 2 with amount -5 checks slot 0 and then
        // 59.
        if (amount < 0)
            other = FindWhereBackwards(turn.Index + amount, (turnData) => turnData.Validate());
        else
            other = FindWhere(turn.Index + amount, (turnData) => turnData.Validate());

        if (other != null)
        {
            var holder = turn.Index;
            turn.OverrideIndex(other.Index);
            other.OverrideIndex(holder);

            if (!_turnsToClear.Contains(turn))
                _turnsToClear.Add(turn);

            if (!_turnsToClear.Contains(other))
                _turnsToClear.Add(other);
        }

        OrganizeTurns();
        if (_onTurnOrderChange != null)
            _onTurnOrderChange(GetUpcomingTurns(TURN_ORDER_LENGTH));
    }

    public TurnData FindFirst(int startIndex, ActorController a)
    {
        var index = Mathf.Clamp(startIndex, 0, int.MaxValue);
        for (int i = 0; i < TURN_ORDER_LENGTH; ++i)
        {
            if (index >= _turnOrder.Count)
                index = 0;

            if (_turnOrder[index].Target == a)
            {
                return _turnOrder[index];
            }

            index++;
        }

        return null;
    }

    public TurnData FindWhere(int startIndex, Predicate<TurnData> p)
    {
        var index = Mathf.Clamp(startIndex, 0, int.MaxValue);
        for (int i = 0; i < TURN_ORDER_LENGTH; ++i)
        {
            if (index >= _turnOrder.Count)
                index = 0;

            if (p(_turnOrder[index]))
            {
                return _turnOrder[index];
            }

            index++;
        }

        return null;
    }

    public TurnData FindWhereBackwards(int startIndex, Predicate<TurnData> p)
    {
        // Negative starts clamp to 0 rather than wrapping. Stepping below 0 wraps to the last
        // slot.
        var index = Mathf.Clamp(startIndex, 0, int.MaxValue);
        for (int i = 0; i < TURN_ORDER_LENGTH; ++i)
        {
            if (index < 0)
                index = _turnOrder.Count - 1;

            if (p(_turnOrder[index]))
            {
                return _turnOrder[index];
            }

            index--;
        }

        return null;
    }

    private void ClearOverrides()
    {
        // Removal happens in a second loop so the list is not changed while being walked.
        var toRemoveList = new List<TurnData>();
        for (int i = 0; i < _turnsToClear.Count; ++i)
        {
            var turn = _turnsToClear[i];
            // With TurnIndex 2 and original 57, the distance is -55, which wraps to 5, so the
            // override stays; at TurnIndex 3 it reaches 6 and is dropped. A gap of -3 (10 against
            // 13) is not wrapped and keeps the override.
            var distFromCurrent = TurnIndex - turn.OriginalIndex;
            if (TurnIndex < turn.OriginalIndex)
            {
                if (distFromCurrent < -REACT_DISTANCE)
                    distFromCurrent = _turnOrder.Count + distFromCurrent;
            }

            if (distFromCurrent >= REACT_DISTANCE)
            {
                _turnsToClear[i].ClearOverrides();
                toRemoveList.Add(_turnsToClear[i]);
            }
        }

        for (int i = 0; i < toRemoveList.Count; ++i)
        {
            _turnsToClear.Remove(toRemoveList[i]);
        }
    }

    private void OrganizeTurns()
    {
        // Builds a new list, so a list read from TurnOrder earlier does not see this reordering.
        _turnOrder = _turnOrder.OrderBy(t => t.Index).ToList();
    }

    /// <summary>
    /// One precomputed slot. An override of -1 means none, and Index reports the override when one
    /// is set.
    /// </summary>
    public class TurnData
    {
        private ActorController _target;
        private int _indexOverride = -1;

        private int _index = -1;


        public TurnData(ActorController target, int index)
        {
            _target = target;
            _index = index;
            OriginalIndex = _index;
        }

        public bool IsOverridden { get { return _indexOverride != -1; } }
        public int Index { get { return IsOverridden ? _indexOverride : _index; } }
        public int OriginalIndex { get; private set; }
        public ActorController Target { get { return _target; } }

        public void Activate()
        {
            Target.StartTurn();
        }

        public void ClearOverrides()
        {
            _indexOverride = -1;
        }

        public void OverrideIndex(int index)
        {
            _indexOverride = index;
        }

        /// <summary>
        /// A turn counts only if its actor exists, is alive and has a Sleep value of zero.
        /// </summary>
        public bool Validate()
        {
            return Target != null && !Target.Dead && (int)Target.Sleep == 0;
        }

        public bool IsActorTarget(ActorController a)
        {
            return a == Target;
        }

        public void Render()
        {
        }

        public override string ToString()
        {
            return string.Format("[TurnData: IsOverridden={0}, Index={1}, OriginalIndex={2}, Target={3}]", IsOverridden, Index, OriginalIndex, Target);
        }
    }
}
