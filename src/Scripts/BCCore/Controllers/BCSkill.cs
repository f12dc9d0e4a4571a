/*
 * An empty MonoBehaviour in Studio.BC with no members.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCSkill : MonoBehaviour
    {
    }
}
