using UnityEngine;

namespace Studio
{
	// keeps a reference to a shared UI object (e.g. the UI atlas) for the scene that holds it
	public class RefPrefabManageUI : MonoBehaviour
	{
		/// <summary>
		/// Serialized reference, assigned in the Inspector.
		/// </summary>
		public GameObject objectReference;
	}
}
