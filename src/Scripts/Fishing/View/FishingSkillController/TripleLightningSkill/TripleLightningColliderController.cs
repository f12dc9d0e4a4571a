/*
 * Forwards each object tagged "Fish" that enters this trigger to the callback set by InitCollider,
 * passing its BCFish component, which may be null. TripleLightningSkillController.AddFish filters
 * out null, duplicate and boss fish.
 */
using Studio.BC;
using UnityEngine;
namespace Studio.BC
{
    public class TripleLightningColliderController : MonoBehaviour
    {
        public System.Action<BCFish> CatchAction;

        public void InitCollider(System.Action<BCFish> catchAction)
        {
            CatchAction = catchAction;
        }

        void OnTriggerEnter(Collider other)
        {

            if (other.gameObject.tag == "Fish")
            {
                BCFish fish = other.gameObject.GetComponent<BCFish>();
              
                CatchAction(fish);
            }
        }
    }

}
