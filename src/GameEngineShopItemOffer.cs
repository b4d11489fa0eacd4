/*
 * Row for free offers such as watching a video, Facebook or Twitter likes, Facebook account
 * linking, rating the app and recharging grantable items. After the base fills the common parts,
 * SetStoreItem decides visibility and enables the one button that matches the item type. Like,
 * rate and video handlers grant the item through PlayerAccount.GrantItem behind the menu spinner,
 * which OnGranted and OnGrantError hide again. Recharging items are bought through PurchaseItem
 * once their countdown reaches zero, and a repeating invoke refreshes that countdown.
 */
using UnityEngine;

using UnityEngine.UI;

using System;

public class GameEngineShopItemOffer : GameEngineShopItem
{
	public Button				buttonWatchVideo;
	public Button				buttonLikeFacebook;
	public Button				buttonLinkFacebook;
	public Text					labelLinkFacebook;
	public Button				buttonLikeTwitter;
	public Button				buttonRateApp;
	public Button				buttonGrantable;
	public Text					labelGrantable;
	
	public override void Awake()
	{
		base.Awake();
	}

	public override void SetStoreItem(GameEngineStoreItem storeItem_)
	{
		base.SetStoreItem(storeItem_);
		
		// Unlike the base, this hides the row whenever configuration is missing, whether or not
		// the item is cloud-enabled.
		if(storeItem.itemDefinition.configurationReceived == false)
		{
			gameObject.SetActive(false);
		}
		else
		{
			gameObject.SetActive(true);
		}

		switch(storeItem.itemDefinition.itemType)
		{
			case GameEngineItemDefinition.ItemType.FacebookLike:
			case GameEngineItemDefinition.ItemType.TwitterLike:
			// Social-link offers need a web browser, so they are hidden when the build does not
			// support one.
			if(GameEngine.buildConfiguration.isWebBrowserSupported == false)
			{
				gameObject.SetActive(false);
			}
			break;
		}
		
		foreach(Button button in actionButtons)
		{
			if(button != buttonForFocusNavigation)
			{
				button.gameObject.SetActive(false);
			}
		}
		
		// Placed after the configuration and browser checks, so an unavailable item is hidden
		// whatever those decided.
		if(storeItem.itemDefinition.IsAvailable()==false)
		{
			gameObject.SetActive(false);
		}

		if(storeItem.itemDefinition.itemType == GameEngineItemDefinition.ItemType.VideoWatch)
		{
			buttonWatchVideo.gameObject.SetActive(true);
		}

		if(storeItem.itemDefinition.itemType == GameEngineItemDefinition.ItemType.FacebookLike)
		{
			buttonLikeFacebook.gameObject.SetActive(true);
		}

		if(storeItem.itemDefinition.itemType == GameEngineItemDefinition.ItemType.FacebookAccount)
		{
			// The label reads GET for a logged-in Facebook account and LOGIN otherwise; the same
			// button is shown in both cases.
			if(GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn() && GameEngineSingleton<PlayerAccount>.Instance.userProfile.IsFacebookAccount())
			{
				labelLinkFacebook.text = "GET";
			}else{
				labelLinkFacebook.text = "LOGIN";
			}
			buttonLinkFacebook.gameObject.SetActive(true);
		}

		if(storeItem.itemDefinition.itemType == GameEngineItemDefinition.ItemType.TwitterLike)
		{
			buttonLikeTwitter.gameObject.SetActive(true);
		}

		if(storeItem.itemDefinition.itemType == GameEngineItemDefinition.ItemType.RateApp)
		{
			buttonRateApp.gameObject.SetActive(true);
		}

		// Re-activates the row even if earlier checks hid it, so a recharging item always shows
		// its NOT AVAILABLE, COLLECT or countdown label.
		if(storeItem.itemDefinition.itemType == GameEngineItemDefinition.ItemType.RechargeGrantable)
		{
			gameObject.SetActive(true);
			buttonGrantable.gameObject.SetActive(true);

			UpdateRechargeGrantable();
			// Refreshes the countdown twice a second; a repeat from an earlier call is cancelled first.
			CancelInvoke("UpdateRechargeTime");
			InvokeRepeating("UpdateRechargeTime", 0.5f, 0.5f);
		}
		
		// Runs after the buttons are enabled, so selection can move onto the newly visible button.
		UpdateFocusable();
	}

	public override void UpdateActiveState ()
	{
		base.UpdateActiveState ();
	}
	
	public override void Update()
	{
		base.Update ();
	}
	
	public override void UpdateAllItems()
	{
		base.UpdateAllItems();
	}

	public virtual void OnWatchVideoClicked()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click ();
		// Nothing is granted here; the grant happens in OnVideoWatched when the ad reports
		// completion.
		GameEngineSingleton<GameEngineAds>.Instance.ShowRewardedVideo(OnVideoWatched);
	}
	
	public virtual void OnFacebookLikeClicked ()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click ();
		// Analytics and the grant request go out at click time, before the page opens in the
		// browser.
		GameEngineSingleton<GameEngineAnalytics>.Instance.AddVirtualCurrency(storeItem.itemDefinition);

		panelItems.menu.ShowSpinner();
		GameEngineSingleton<PlayerAccount>.Instance.GrantItem
		(
			storeItem.itemDefinition, 
			OnGranted,
			OnGrantError
			);

		Application.OpenURL("https://www.facebook.com/Zendator");
		// Refreshes the rows three seconds later by method name.
		Invoke("UpdateAllItems", 3f);
	}

	public virtual void OnFacebookLinkClicked()
	{
	}

	public virtual void OnTwitterLikeClicked ()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click ();
		GameEngineSingleton<GameEngineAnalytics>.Instance.AddVirtualCurrency(storeItem.itemDefinition);
		
		panelItems.menu.ShowSpinner();
		GameEngineSingleton<PlayerAccount>.Instance.GrantItem
			(
			storeItem.itemDefinition, 
			OnGranted,
			OnGrantError
			);
		
		Application.OpenURL("https://www.twitter.com/zendator");
		Invoke("UpdateAllItems", 3f);
	}

	public virtual void OnRateAppClicked()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click ();
		GameEngineSingleton<GameEngineAnalytics>.Instance.AddVirtualCurrency(storeItem.itemDefinition);
		
		panelItems.menu.ShowSpinner();
		GameEngineSingleton<PlayerAccount>.Instance.GrantItem
			(
			storeItem.itemDefinition, 
			OnGranted,
			OnGrantError
			);

		// Rewards at click time in the same way as the social offers, then asks for the rating.
		GameEngineSingleton<GameEngine>.Instance.AskToRateApp(true);
		Invoke("UpdateAllItems", 3f);
	}

	public virtual void OnVideoWatched()
	{
		GameEngineSingleton<GameEngineAnalytics>.Instance.AddVirtualCurrency(storeItem.itemDefinition);
		panelItems.menu.ShowSpinner();
		GameEngineSingleton<PlayerAccount>.Instance.GrantItem
		(
			storeItem.itemDefinition, 
			OnGranted,
			OnGrantError
		);
	}

	/// <summary>
	/// Only hides the spinner; the row itself is not refreshed here.
	/// </summary>
	public void OnGranted(GameEnginePlayerAccountGrantItemResult result)
	{
		panelItems.menu.HideSpinner();
	}
	
	public void OnGrantError(GameEnginePlayerAccountError error)
	{
		panelItems.menu.HideSpinner();
	}

	public virtual void UpdateRechargeGrantable()
	{
		// -1 means not available, 0 means ready to collect, and a positive value is the wait in
		// seconds.
		int availableInSeconds = storeItem.itemDefinition.availableInSeconds;
		if(availableInSeconds == -1)
		{
			labelGrantable.text = "NOT AVAILABLE";
		}else if(availableInSeconds == 0)
		{
			labelGrantable.text = "COLLECT";
		}
		else
		{
			TimeSpan span = TimeSpan.FromSeconds(availableInSeconds);
			// Shows hours, minutes and seconds, a day or more as its hours: 90061 seconds
			// (1 day 1:01:01) displays as 25:01:01.
			labelGrantable.text = "NEXT IN\n" + ((int)span.TotalHours).ToString("00") + ":" + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
		}
	}

	/// <summary>
	/// Target of InvokeRepeating and CancelInvoke by string in SetStoreItem; renaming it silently
	/// stops the countdown.
	/// </summary>
	public virtual void UpdateRechargeTime()
	{
		UpdateRechargeGrantable();
	}

	/// <summary>
	/// Clicks do nothing until the countdown reaches 0. The item is then bought, not granted.
	/// Success and failure both refresh every row, but analytics is recorded only on success.
	/// </summary>
	public virtual void OnGrantableItemClicked()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click ();
		if(storeItem.itemDefinition.availableInSeconds == 0)
		{
			panelItems.menu.ShowSpinner();
			GameEngineSingleton<PlayerAccount>.Instance.PurchaseItem(storeItem, 
				(GameEnginePurchaseItemResult result) =>
				{
					GameEngineSingleton<GameEngineAnalytics>.Instance.AddVirtualCurrency(storeItem.itemDefinition);
				
					UpdateAllItems();
					panelItems.menu.HideSpinner();
				}, 
				(GameEnginePlayerAccountErrorPurchase error) =>
				{
				panelItems.menu.HideSpinner();
				UpdateAllItems();
			});
		}
	}
}
