/*
 * Destroys the GameObject it is attached to after DelayTime seconds.
 */
using UnityEngine;

public class BCParticleDestroy : MonoBehaviour {

	public float DelayTime = 4f;

	public void Start () {
		
	}
	
	public void Update () {
		// Requests destruction after DelayTime seconds.
		Destroy(this.gameObject, DelayTime);
	}
}
