/*
 * Plays a prop's animation and, once it stops at runtime, has FXPropManager remove the prop by id,
 * or destroys it directly when no FXProp is attached.
 */
using UnityEngine;

public class FXPropAnimation : MonoBehaviour 
{
	FXProp propInfo;
	Animation anim;
	
	public bool destroyOnAnimEnd = true;
	
	public void Start()
	{
		propInfo = GetComponent<FXProp>();
		anim = GetComponent<Animation>();
		anim.Play();
	}
	
	public void Update()
	{
		if(anim && !anim.isPlaying && Application.isPlaying)
		{
			if(propInfo == null)
			{
				Debug.LogError("Not a prop! No FXProp");
				Destroy(gameObject);
			}
			else
			{
				FXPropManager.Instance.UnRegisterPropById(propInfo.propId);
			}
		}
	}
}
