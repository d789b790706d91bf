/*
 * Builds actor controllers for battle placements and keeps them in two lists, an active pool and
 * an inactive set. ConstructActor instantiates a controller prefab and places it at the
 * placement's starting container. It tags the controller with owner, creation count, position and
 * wave, then wires its ability and property controllers to the BattleManager singleton. Removing
 * an actor takes it out of the pool and either destroys it or hides its model and moves it to the
 * inactive list, from which Reactivate returns it. The query methods filter the pool by owner,
 * position, unique ID or liveness.
 */
using UnityEngine;
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;

public class ActorFactory : MonoBehaviour {

    #region Fields

    /// <summary>
    /// Raised only after a construction gets past the data check and never lowered, so unique IDs
    /// start at 0 and are not handed out again after removals.
    /// </summary>
    private int _createCount = 0;

    private List<ActorController> _pool = new List<ActorController>();
    public List<ActorController> ActorPool
    {
        get { return _pool; }
        set { _pool = value; }
    }

    /// <summary>
    /// Holds actors removed without destruction; their model container is hidden and they are no
    /// longer in the pool.
    /// </summary>
    private List<ActorController> _inactive = new List<ActorController>();
    public List<ActorController> Inactive 
    {
        get { return _inactive; }
    }
	#endregion

	#region Methods
	/// <summary>
	/// Skips null entries, which include controllers whose objects Unity has already destroyed,
	/// because Unity's == override reports them as null.
	/// </summary>
	public List<GameObject> PoolToObjects() {
		List<GameObject> objs = new List<GameObject>();

		foreach (ActorController ac in ActorPool) {
			if (ac == null)
				continue;

			objs.Add(ac.gameObject);
		}

		return objs;
	}

    /// <summary>
    /// Construct an actor.
    /// </summary>
    public ActorController ConstructActor(CharacterPlacement placementInfo, string ownerID)
    {
       
        // load the controller object
        GameObject controllerObjectResource = Resources.Load("Gameplay/ActorController") as GameObject;
        GameObject ctrlObj = (GameObject)GameObject.Instantiate(controllerObjectResource, transform.position, Quaternion.identity);
       
        BELNEZA.Client.Gamedata.CharacterData data = placementInfo.Data.GetCharacterData();
        // Missing character data makes this return null, and ConstructActors leaves such results
        // out.
        if (data == null)
        {
            return null;
        }


        ctrlObj.name = placementInfo.Data.GetCharacterData().ID;
        ctrlObj.transform.parent = placementInfo.StartingPositionContainer.transform;
        ctrlObj.transform.position = placementInfo.StartingPositionContainer.transform.position;
        ctrlObj.transform.rotation = placementInfo.StartingPositionContainer.transform.rotation;
 
        ActorController actorCtrl = ctrlObj.GetComponent<ActorController>();
        // The actor joins the pool at once and takes the number of actors built so far as its
        // UniqueGameID; the first actor gets 0.
        _pool.Add(actorCtrl);
        actorCtrl.OwnerID = ownerID;
        actorCtrl.UniqueGameID = _createCount;
        actorCtrl.PositionIndex = placementInfo.PositionIndex;
        actorCtrl.WaveIndex = placementInfo.WaveIndex;
        actorCtrl.RegisterActorEventHandlers(BattleManager.Instance);
        actorCtrl.Init(placementInfo.Data);
       
        for(int i = 0; i < actorCtrl.AbilityControllers.Count; i++)
        {
            AbilityController abilityCtrl = actorCtrl.AbilityControllers[i];
            if (abilityCtrl == null)
                continue;
            abilityCtrl.RegisterForEvents(BattleManager.Instance);
            for (int j = 0; j < abilityCtrl.PropertyControllers.Count; j++)
            {
                PropertyController propertyCtrl = abilityCtrl.PropertyControllers[j];
                if (propertyCtrl == null)
                    continue;
                propertyCtrl.RegisterForEvents(BattleManager.Instance);
            }
        }

        // Player actors get a zero look position; every other owner looks at the player's start
        // object, which BattleManager has to supply.
        if(ownerID == "player")
        {
            actorCtrl.StartLookPosition = Vector3.zero;
        }
        else
        {
            actorCtrl.StartLookPosition = BattleManager.Instance.GetObjectStartPosition("player").transform.position;
        }
        _createCount++;
        BattleManager.Instance.CreateActorUIDisplay(actorCtrl);   

        // An actor flagged to run to its start is moved to the spawn point but keeps the starting
        // container as its parent.
        if(actorCtrl.ActorSpec.RunToStartingPosition)
        {
            ctrlObj.transform.position = placementInfo.SpawnPosition.transform.position;
        }

        // The true argument also gathers renderers on inactive children. All of them move to the
        // Character layer except particle systems, legacy particle renderers and objects whose
        // name contains Blob.
        Renderer[] renderers = actorCtrl.gameObject.GetComponentsInChildren<Renderer>(true);

        for(int i = 0; i < renderers.Length; i++)
        {
            Renderer r = renderers[i];
            
            // have to skip these because it will enable them (particle effects, shadows, etc)
            if (r.gameObject.GetComponent<ParticleSystem>() != null)
                continue;
            if (r.GetType() == typeof(ParticleRenderer))
                continue;
            
            // filter out shadow
            if (r.gameObject.name.Contains("Blob"))
                continue;
                        
            (r.gameObject as GameObject).layer = LayerMask.NameToLayer("Character");
        }

		return actorCtrl;
	}

    /// <summary>
    /// Failed constructions are left out, so the callback list can be shorter than placements but
    /// keeps their order; the callback runs before this method returns.
    /// </summary>
    public void ConstructActors(List<CharacterPlacement> placements, string ownerID, System.Action<List<ActorController>> callback = null)
    {
        List<ActorController> constructedActors = new List<ActorController>();
		foreach(CharacterPlacement p in placements)
        {
			ActorController actor = ConstructActor (p, ownerID);
            if (actor == null)
            {
                continue;
            }
			constructedActors.Add (actor);
        }

        if (callback != null)
        {
            callback(constructedActors);
        }
    }

    /// <summary>
    /// Destroys both the object and the component of every live entry, which Unity carries out at
    /// the end of the frame, then empties the pool; inactive actors are untouched.
    /// </summary>
    public void ClearPool()
    {
        if (_pool == null)
            return;
        foreach (ActorController ac in _pool)
        {
            if (ac == null)
                continue;
            Destroy(ac.gameObject);
            Destroy(ac);
        }
        _pool.Clear();
    }

    /// <summary>
    /// Same as ClearPool, applied to the inactive list.
    /// </summary>
    public void ClearInactive()
    {
        if (_inactive == null)
            return;
        foreach (ActorController ac in _inactive)
        {
            if (ac == null)
                continue;
            Destroy(ac.gameObject);
            Destroy(ac);
        }
        _inactive.Clear();
    }

    public void RemoveActors(List<ActorController> actors, bool destroy = true)
    {
        for(int i = 0; i < actors.Count; i++)
        {
            RemoveActor(actors[i], destroy);
        }      
    }

    /// <summary>
    /// Actors not in the pool are ignored, so repeating the call or passing an inactive actor does
    /// nothing.
    /// </summary>
    public void RemoveActor(ActorController a, bool destroy = true)
    {
        if (a == null || !_pool.Contains(a))
        {
            return;
        }

        _pool.Remove(a);
		if (destroy) {
			GameObject.Destroy (a.gameObject);
		} else {
			DeactivateActor (a);
		}
    }

    /// <summary>
    /// Does not take the actor out of the pool, so calling it directly on a pooled actor leaves the
    /// actor in both lists.
    /// </summary>
    public void DeactivateActor(ActorController a)
    {
        if (_inactive.Contains(a))
            return;

        a.ModelContainer.SetActive(false);
        _inactive.Add(a);
    }

    /// <summary>
    /// Only actors from the inactive list are restored, and they go to the end of the pool, which
    /// shifts the index GetActorIndex returns.
    /// </summary>
    public void Reactivate(ActorController a)
    {
        if (!_inactive.Contains(a))
            return;

        a.ModelContainer.SetActive(true);
        _inactive.Remove(a);
        _pool.Add(a);

    }

	/// <summary>
	/// Keeps pool order and drops null, dead and owner-mismatched actors and those with no
	/// CharacterBase.
	/// </summary>
	public List<ActorController> GetActorsByOwner(string ownerID)
	{
		List<ActorController> actors = new List<ActorController>();
		foreach (ActorController a in _pool)
		{
			if (a == null || a.CharacterBase == null || a.OwnerID != ownerID || a.Dead)
				continue;
			actors.Add(a);
		}
		return actors;
	}

    public List<ActorController> GetInactiveActorsByOwner(string ownerID)
    {
        List<ActorController> actors = new List<ActorController>();
        foreach (ActorController a in _inactive)
        {
            // Unlike GetActorsByOwner this does not check Dead, but it keeps only actors from the
            // battle's current wave.
            if (a == null || a.CharacterBase == null || a.OwnerID != ownerID || BattleManager.Instance.CurrentWaveIndex != a.WaveIndex)
                continue;
            actors.Add(a);
        }
        return actors;
    }

	/// <summary>
	/// Counts null entries as well; an actor that is not found also gives 0, the same as the first
	/// entry.
	/// </summary>
	public int GetActorIndex(ActorController a)
	{
		int count = 0;
		foreach(ActorController ac in _pool)
		{
			if(a == ac)
			{
				return count;
			}
			count ++;
		}
		return 0;
	}

	/// <summary>
	/// Linear search that returns the first pool entry whose GetValue result equals id, or null.
	/// </summary>
	public ActorController GetActorByUniqueID(int id)
	{
		foreach(ActorController a in _pool)
		{
			if(a != null)
			{
				if(a.UniqueGameID.GetValue().Equals(id))
				{
					return a;
				}
			}
		}
		return null;
	}
    /// <summary>
    /// Returns the first living match in pool order, so a dead actor at the same position is passed
    /// over.
    /// </summary>
    public ActorController GetActorByOwnerAndPosition(string owner, int pos)
    {
        foreach (ActorController a in _pool)
        {
            if (a == null || a.Dead || a.OwnerID != owner || a.PositionIndex != pos)
                continue;
            return a;
        }
        return null;
    }
    public List<ActorController> GetLivingActors()
    {
        List<ActorController> actors = new List<ActorController>();
        foreach (ActorController a in _pool)
        {
            if (a == null || a.Dead)
                continue;
            actors.Add(a);
        }
        return actors;
    }
    #endregion
}
