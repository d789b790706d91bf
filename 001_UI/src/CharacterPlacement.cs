/*
 * Holds where and in which wave one character model is placed, plus the actor prefab loaded from
 * Resources at construction; SetPositioning supplies the scene objects afterwards.
 */
using UnityEngine;

public class CharacterPlacement
{        
    public CharacterPlacement(int posIndex, BELNEZA.Client.Model.Character a, int waveIndex)
    {
        PositionIndex = posIndex;
        Data = a;
        ActorPrefab = Resources.Load("Gameplay/ActorTemplate") as GameObject;
        WaveIndex = waveIndex;
    }

    public BELNEZA.Client.Model.Character Data { get; private set; }

    public int PositionIndex { get; private set; }

    public int WaveIndex { get; private set; }

    /// <summary>
    /// False when the placement was built with a null character.
    /// </summary>
    public bool IsValid
    {
        get
        {
            return Data != null;
        }
    }

    public GameObject StartingPositionContainer { get; private set; }

    public GameObject SpawnPosition { get; private set; }

    /// <summary>
    /// Until this is called, StartingPositionContainer and SpawnPosition are null.
    /// </summary>
    public void SetPositioning(GameObject startingPositionContainer, GameObject spawnPosition)
    {
        StartingPositionContainer = startingPositionContainer;
        SpawnPosition = spawnPosition;
    }
    public GameObject ActorPrefab;
}
