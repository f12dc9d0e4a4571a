/*
 * Shows a change in a skill count on a label: green with a plus sign when adding, red otherwise.
 * The number is printed as given, so a negative value keeps its own minus sign.
 */
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;


namespace Studio.BC
{
    public class SkillFloatingTextController : MonoBehaviour
    {
        public Text SkillText;

        public void InitText(bool isAdd, int numberofCards)
        {
            if (isAdd == true)
            {
                SkillText.color = Color.green;
                SkillText.text = "+" + numberofCards;
            }
            else
            {
                SkillText.color = Color.red;
                SkillText.text = "" + numberofCards;
            }
        }
    }
}
