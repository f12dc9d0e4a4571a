/*
 * Shows a single image loaded by asset name. The sprite is loaded only on the first enable and
 * reused after that, and both paths end in OnPreloadComplete. The close button closes the view.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable CS1591
namespace Studio.BC
{
public class BCFishRateView : BaseView {

	public Image FishRateImage;
	
	private bool _hasLoaded = false;

	
	protected override void OnEnable()
	{
		base.OnEnable ();

		if (!this._hasLoaded)
		{
			StartCoroutine (BCResource.Api.LoadAsset2D ("he_so_ca", (sprite) => {
				FishRateImage.sprite=sprite;
				OnLoadComplete ();
			}));
		}
		else
		{
			OnLoadComplete ();
		}
	}

	private void OnLoadComplete()
	{
		OnPreloadComplete ();
		this._hasLoaded = true;
	}

	public void OnButtonCloseOnClick()
	{
		this.Close (false, false);
	}
}
}
#pragma warning restore CS1591
