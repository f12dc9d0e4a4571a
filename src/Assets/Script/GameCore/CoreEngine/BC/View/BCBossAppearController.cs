/*
 * Shows a boss fish picture at full opacity and, half a second later, fades both images out.
 * SetData resets the colours and starts the delay coroutine, which sets isHiding so that Update
 * lowers alpha by 0.05 per frame.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class BCBossAppearController : MonoBehaviour
{
    public Image RootImage;
    public Image FishImage;
    bool isHiding;
    private void Update()
    {
        if (isHiding)
        {
            // Only the root image's alpha is tested, so the fish image fades in step with it; from
            // an alpha of 1 the fade takes about 20 frames.
            if (RootImage.color.a > 0)
            {
                RootImage.color -= new Color(0f, 0f, 0f, 0.05f);
                FishImage.color -= new Color(0f, 0f, 0f, 0.05f);
            }
        }
    }
    public void SetData(string asset)
    {
        isHiding = false;
        var fish = transform.Find("Fish").gameObject.transform.GetChild(0);
        fish.GetComponent<BCDynamicImage>().Type = EnumDynamicImageType.Fish;
        fish.GetComponent<BCDynamicImage>().SetImage(asset);
        RootImage.color = new Color(1f, 1f, 1f, 1f);
        FishImage.color = new Color(1f, 1f, 1f, 1f);
        StartCoroutine(HideFishImage());
    }

    IEnumerator HideFishImage()
    {
        yield return new WaitForSeconds(0.5f);
        isHiding = true;
    }
}
