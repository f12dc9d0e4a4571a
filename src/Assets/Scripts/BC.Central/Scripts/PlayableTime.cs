/*
 * Declares a MonoBehaviour whose Start and Update methods have empty bodies.
 */
using UnityEngine;
using UnityEngine.UI;
using Studio.BC;

public class PlayableTime : MonoBehaviour {

	void Start () {

    }

    void Update() {
		 
    }
}
