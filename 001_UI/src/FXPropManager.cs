/*
 * Registry that instantiates prop prefabs and tracks them until removal. Props with an id go into
 * a dictionary keyed by id, and props without one go into a plain list. Instance is whichever
 * manager ran Awake last, and destroying the manager destroys every tracked prop.
 */
using UnityEngine;
using System.Collections.Generic;

	[ExecuteInEditMode]
	public class FXPropManager : MonoBehaviour 
	{
		
		
		static public FXPropManager Instance;
		
		public Dictionary<string, FXProp> PropList = new Dictionary<string, FXProp>();
		public List<FXProp> NoIdPropList = new List<FXProp>();
		
		
		public void Awake()
		{
			Instance = this;
		}
		
		
		public void OnDestroy()
		{
			ClearPool();		
		}
		
		public void ClearPool()
		{
		
			foreach(string id in PropList.Keys)
			{
				if(PropList[id] != null)
				{
					DeleteProp(PropList[id].gameObject);
				}
				
			}
			for (int i = 0; i < NoIdPropList.Count; i++) 
			{
				if(NoIdPropList[i] != null)
				{
					DeleteProp(NoIdPropList[i].gameObject);
				}
				
			}
			PropList.Clear();
			NoIdPropList.Clear();
			
			
		
		}
		
		
	
		
		void DeleteProp(GameObject g)
		{
			Destroy(g);
		}
	
		/// <summary>
		/// Unknown ids are ignored, and props without an id are never found here, since they sit in
		/// NoIdPropList.
		/// </summary>
		public void UnRegisterPropById(string id)
		{
		
		
			if(PropList.ContainsKey(id) )
			{
				GameObject g = PropList[id].gameObject;
				DeleteProp(g);
				
				PropList.Remove(id);
			}
			else
			{
			
			}
			
		}
		
		
		public GameObject RegisterProp(GameObject prefab, string id = "")
		{
			if(!string.IsNullOrEmpty(id))
			{
				// A duplicate id returns null and instantiates nothing, so callers get no object
				// back.
				if(PropList.ContainsKey(id))
				{
					return null;
				}	
			}
			
			GameObject go = Instantiate(prefab);
			
			FXProp prop =  go.AddComponent<FXProp>();
			prop.propId = id;
			
			if(string.IsNullOrEmpty(prop.propId))
			{
				NoIdPropList.Add(prop);
			}
			else
			{
				PropList.Add(prop.propId, prop);
				go.name = "prop_"+id;
			}
			return go;
		}
	}
