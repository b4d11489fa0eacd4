/*
 * Shows one player-account notification in a reusable popup menu and runs that notification's
 * action when the player accepts or dismisses it. ShowNotification stores the notification, marks
 * it read and hides every optional widget. It then fills the header, description, image and action
 * label, with later sources (store item, original price, named image, texture) overriding earlier
 * ones. Both the back and action buttons lead into PerformAction for reward notifications.
 * PerformAction dispatches on the Action string, closes this popup through the scene's menu
 * manager and marks the notification complete. Under autoplay, OnMenuOpened schedules an automatic
 * back click.
 */
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine;
using System;

public class MenuNotificationPopup : Menu {

	/// <summary>
	/// Set in Awake and used only by OnBackClicked; PerformAction fetches its own
	/// MenuManagerMainScene reference instead.
	/// </summary>
	private MenuManager menuManager;
    public Text labelAction;
    public Text labelTopHeader;
    public Text labelHeader;
    public Text labelDescription;
    public Image imageCoins;
    public Image imageCash;
    /// <summary>
    /// Matched by name against notification.Image; the first match wins.
    /// </summary>
    public List<MenuTitleNewsImages> images;
    /// <summary>
    /// Matched by name against notification.Sound; the first match is played.
    /// </summary>
    public List<MenuTitleNewsSounds> sounds;
    public Image image;
    public RectTransform panelCollect;
    /// <summary>
    /// The notification currently on screen, replaced on every ShowNotification call.
    /// </summary>
    public GameEnginePlayerAccountNotification notification;
    public RectTransform panelActionDesc;
    public Text labelActionDesc;
    public Image imageActionDescCoins;
    public Image imageActionDescCash;
    public Image imageActionDescStrikeThrough;
    public RectTransform panelBundle;
    public Text labelBundle;
    public Image imageBundleCoins;
    public Image imageBundleCash;

    /// <summary>
    /// Instantiated only after a direct PurchaseItem action succeeds.
    /// </summary>
    public DialogItemPurchased prefabDialogItemPurchased;

	public override void Awake()
	{
        base.Awake ();
        // Needs a scene object named "MenuManager" with a MenuManager component, or this lookup
        // fails when the popup wakes.
        menuManager = GameObject.Find("MenuManager").GetComponent<MenuManager>();
	}

    public void ShowNotification(GameEnginePlayerAccountNotification notification_) {
        notification = notification_;
        // The notification counts as read as soon as it is displayed, before the player chooses
        // anything.
        notification.MarkRead();
        
        // The popup is reused, so every optional panel and icon is reset first; otherwise widgets
        // from the previous notification would stay visible.
        panelBundle.gameObject.SetActive( false );
        panelActionDesc.gameObject.SetActive( false );
        imageActionDescStrikeThrough.gameObject.SetActive(false);
        imageActionDescCash.gameObject.SetActive( false );
        imageActionDescCoins.gameObject.SetActive( false );

        // Falls back to the fixed header when TopHeader is null or empty.
        labelTopHeader.text = "NOTIFICATION";
        if( !string.IsNullOrEmpty( notification.TopHeader ) ) {
            labelTopHeader.text = notification.TopHeader;
        }

        labelHeader.text = notification.Title;
        // The description is shown only when the assigned message is non-empty.
        labelDescription.gameObject.SetActive( false );
        labelDescription.text = notification.Message;
        if( !string.IsNullOrEmpty( labelDescription.text ) ) {
            labelDescription.gameObject.SetActive( true );
        }
        labelAction.text = notification.ActionLabel;
        // Stays hidden unless a later step supplies a sprite.
        image.gameObject.SetActive( false );

        if( notification.ItemDefinition != null ) {
            image.sprite = notification.ItemDefinition.itemSprite;
            image.gameObject.SetActive( true );
        }

        imageCoins.gameObject.SetActive(false);
        imageCash.gameObject.SetActive(false);

        // "CN" selects the coins icon and "CA" the cash icon; with ActionLabel "Claim" and value
        // 1500, N0 gives "Claim 1,500" (the separator depends on the current culture).
        if( !string.IsNullOrEmpty( notification.RewardCurrency ) && notification.RewardCurrency == "CN" ) {
            labelAction.text = notification.ActionLabel + " " + notification.RewardCurrencyValue.ToString("N0");
            imageCoins.gameObject.SetActive(true);
        }

        if( !string.IsNullOrEmpty( notification.RewardCurrency ) && notification.RewardCurrency == "CA" ) {
            labelAction.text = notification.ActionLabel + " " + notification.RewardCurrencyValue.ToString("N0");
            imageCash.gameObject.SetActive(true);
        }

        // A store item overrides the reward display, so both reward icons are cleared before its
        // price is shown.
        if( notification.StoreItem != null ) {

            imageCoins.gameObject.SetActive(false);
            imageCash.gameObject.SetActive(false);

            // Checked in order: coin price, cash price, real-money price; a price of zero in any
            // currency falls through to the plain action label.
            if( notification.StoreItem.prices.purchaseCurrencyID == "CN" && notification.StoreItem.prices.purchasePrice > 0 ) {
                labelAction.text = notification.ActionLabel + " " + notification.StoreItem.prices.purchasePrice.ToString("N0");
                imageCoins.gameObject.SetActive(true);
            } else if( notification.StoreItem.prices.purchaseCurrencyID == "CA" && notification.StoreItem.prices.purchasePrice > 0 ) {
                labelAction.text = notification.ActionLabel + " " + notification.StoreItem.prices.purchasePrice.ToString("N0");
                imageCash.gameObject.SetActive(true);
            } else if( notification.StoreItem.prices.purchaseWithRealCurrency && notification.StoreItem.prices.purchasePrice > 0  ) {                

                // The in-app product is looked up by the item's itemID, and the store's own
                // formatted price string is appended.
                GameEngineInAppPurchaseProduct inAppItem = GameEngineSingleton<GameEngineInAppPurchase>.Instance.GetProductByIdentifier(notification.StoreItem.itemDefinition.itemID);
                if( inAppItem != null ) {
                    labelAction.text = notification.ActionLabel + " " + inAppItem.formattedPrice;
                }
            } else {
                labelAction.text = notification.ActionLabel;     
            }

            // The store item's sprite replaces any sprite taken from ItemDefinition.
            image.gameObject.SetActive( true );
            image.sprite = notification.StoreItem.itemDefinition.itemSprite;

            // Shows the original price struck through next to the current one, for example 2,000
            // crossed out beside an action label ending in 1,500.
            if( notification.ShowOriginalPrice && notification.StoreItemOriginal != null ) {
                panelActionDesc.gameObject.SetActive(true);
                labelActionDesc.gameObject.SetActive(true);
                labelActionDesc.text = notification.StoreItemOriginal.prices.purchasePrice.ToString("N0");
                if (notification.StoreItemOriginal.prices.purchaseCurrencyID == "CN") {
                    imageActionDescCoins.gameObject.SetActive(true);
                }

                if (notification.StoreItemOriginal.prices.purchaseCurrencyID == "CA") {
                    imageActionDescCash.gameObject.SetActive(true);
                }

                // For a real-money original, the numeric price is replaced by the formatted store
                // price, or the label is hidden if no product is found; the strike-through still
                // shows.
                if (notification.StoreItemOriginal.prices.purchaseWithRealCurrency) {

                    GameEngineInAppPurchaseProduct inAppItem = GameEngineSingleton<GameEngineInAppPurchase>.Instance.GetProductByIdentifier(notification.StoreItemOriginal.itemDefinition.itemID);
                    if (inAppItem != null) {
                        labelActionDesc.text = inAppItem.formattedPrice;
                    } else {
                        labelActionDesc.gameObject.SetActive(false);
                    }
                }

                imageActionDescStrikeThrough.gameObject.SetActive(true);
                image.gameObject.SetActive(true);
                // When an original item is shown, its sprite takes over the main image.
                image.sprite = notification.StoreItemOriginal.itemDefinition.itemSprite;
            } 

            // Bundle contents come from the original item when there is one, otherwise from the
            // current store item.
            if( notification.ShowBundleContents ) {
                imageBundleCoins.gameObject.SetActive(false);
                imageBundleCash.gameObject.SetActive(false);
                GameEngineStoreItem storeItem = notification.StoreItemOriginal;
                if( storeItem == null ) {
                    storeItem = notification.StoreItem;
                }
                if( storeItem != null && storeItem.itemDefinition.bundledVirtualCurrencies != null && storeItem.itemDefinition.bundledVirtualCurrencies.Count > 0 ) {
                    panelBundle.gameObject.SetActive(true);
                    // Cash is checked before coins, so a bundle with both displays only the cash
                    // amount.
                    if (storeItem.itemDefinition.bundledVirtualCurrencies.ContainsKey("CA"))
                    {
                        labelBundle.text = storeItem.itemDefinition.bundledVirtualCurrencies["CA"].ToString("N0");
                        imageBundleCash.gameObject.SetActive(true);
                    }
                    else if (storeItem.itemDefinition.bundledVirtualCurrencies.ContainsKey("CN"))
                    {
                        labelBundle.text = storeItem.itemDefinition.bundledVirtualCurrencies["CN"].ToString("N0");
                        imageBundleCoins.gameObject.SetActive(true);
                    }
                }
            }            
        }

        // A named image overrides the item sprite; if no entry matches, the image is left
        // unchanged.
        if( !string.IsNullOrEmpty( notification.Image ) ) {
            foreach( MenuTitleNewsImages img in images ) {
                if( img.name == notification.Image ) {
                    image.sprite = img.sprite;
                    image.gameObject.SetActive( true );
                    break;
                }
            }
        }

        // A supplied texture overrides every earlier image as a full-texture sprite with a centred
        // pivot; any exception from Sprite.Create is swallowed, leaving the previous sprite.
        if( notification.texture != null ) {
            try {
                Texture2D texture = notification.texture;
                image.sprite = Sprite.Create( notification.texture, new Rect(0, 0, texture.width, texture.height), new Vector2( 0.5f, 0.5f ) );
            } catch( System.Exception ) {
            }
            // The image is shown whenever some sprite is set, which can be the one left from an
            // earlier step.
            if( image.sprite != null ) {
                image.gameObject.SetActive( true );
            }
        }

        // Plays at most one clip, the first whose name matches.
        if( !string.IsNullOrEmpty( notification.Sound ) ) {
            foreach( MenuTitleNewsSounds snd in sounds ) {
                if( snd.name == notification.Sound ) {
                    GameEngineSingleton<GameEngineAudio>.Instance.PlayOneShot( snd.audioClip, true );
                    break;
                }
            }
        }
    }

    public override void OnMenuOpen() {
        base.OnMenuOpen();
    }

    public override void OnMenuOpened() {
        base.OnMenuOpened();
        // Autoplay closes the popup on its own through OnBackClicked after a random delay of 0.5
        // to 2 seconds.
        if( GameEngineSingleton<PlayerProfile>.Instance.autoPlay ) {
            Invoke("OnBackClicked", UnityEngine.Random.Range( 0.5f, 2 ) );
        }
    }

    public override void OnMenuClosed() {
        base.OnMenuClosed();
    }
    
    public void OnBackClicked() {
        // A reward notification cannot be dismissed without claiming it: back runs the action. Any
        // other type is closed and marked complete with false.
        if( notification.Type == GameEnginePlayerAccountNotification.NotificationType.Reward ) {
            PerformAction();
        } else {
            GameEngineSingleton<GameEngineAudio>.Instance.Click();
            notification.MarkComplete( false );
		    menuManager.PopMenu(false);
        }
    }

    /// <summary>
    /// Runs the notification's Action, closes this popup and records completion; most branches mark
    /// it complete with true.
    /// </summary>
    public void PerformAction() {        

        MenuManagerMainScene menuManager = GameObject.Find("MenuManager").GetComponent<MenuManagerMainScene>();
        // Once popped, the popup may show the next notification before a purchase's result comes,
        // so the action keeps to the notification it was shown.
        GameEnginePlayerAccountNotification notification = this.notification;
        
        // Analytics is reported only when both a reward currency and an analytics name are set,
        // and before the action runs, regardless of its outcome.
        if( !string.IsNullOrEmpty( notification.RewardCurrency ) && !string.IsNullOrEmpty( notification.AnalyticsName ) ) {
            GameEngineSingleton<GameEngineAnalytics>.Instance.VirtualCurrencyChanged( notification.RewardCurrencyValue, notification.RewardCurrency, null, notification.Type.ToString(), notification.AnalyticsName );
        }

        // Each store action closes the popup and opens the items menu on the tab that matches the
        // action.
        if( notification.Action == "StoreCoin" ) {            
    		menuManager.PopMenu(true);
    		menuManager.ShowMenu(menuManager.menuItems);
            menuManager.menuItems.ShowCurrency( "CN" );
            notification.MarkComplete( true );

        } else if( notification.Action == "StoreCash" ) {            
    		menuManager.PopMenu(true);
    		menuManager.ShowMenu(menuManager.menuItems);
            menuManager.menuItems.ShowCurrency( "CA" );
            notification.MarkComplete( true );

        } else if( notification.Action == "StoreItems" ) {
    		menuManager.PopMenu(true);
    		menuManager.ShowMenu(menuManager.menuItems);
            menuManager.menuItems.ShowItems();
            notification.MarkComplete( true );

        } else if( notification.Action == "OpenURL" ) {            
            // The URL goes through MakeAffiliateLink before it is opened.
            Application.OpenURL( GameEngineSingleton<GameEngine>.Instance.MakeAffiliateLink( notification.ActionParam ) );
            menuManager.PopMenu( false );
            notification.MarkComplete( true );

        } else if( notification.Action == "WatchVideo" ) {
            // The callback runs once the rewarded video finishes. If no video can be shown, the
            // popup still closes and the notification is marked complete with false.
            if( GameEngineSingleton<GameEngineAds>.Instance.ShowRewardedVideo( () => {
                    menuManager.PopMenu(true);
                    notification.MarkComplete( true );
                    // After the video, a free store item (price 0) is purchased only when the
                    // notification has no RewardItem.
                    if( notification.RewardItem == null && notification.StoreItem != null && notification.StoreItem.prices.purchasePrice == 0 ) {
                        
                        // The spinner stays up while the purchase request is pending and is hidden
                        // on both success and error.
                        ShowSpinner();
                        GameEngineSingleton<PlayerAccount>.Instance.PurchaseItem( notification.StoreItem, ( result ) => {
                            HideSpinner();
                            }, 
                            ( error ) => {
                                HideSpinner();
                            });
                    }

                } ) ) {
            } else {
                menuManager.PopMenu(true);
                notification.MarkComplete( false );
            }

        } else if( notification.Action == "LoginUser" ) {
    		menuManager.PopMenu(true);
            menuManager.PushMenu( menuManager.menuLoginZendator );
            notification.MarkComplete( true );

        } else if( notification.Action == "PurchaseItem" ) {

            Debug.Log( "Purchase Item" );
    		menuManager.PopMenu(true);

            // Only "Items", "Coins" and "Cash" open the store; any other or empty value buys the
            // store item directly.
            if( !string.IsNullOrEmpty( notification.PurchaseOpenStoreId ) && ( notification.PurchaseOpenStoreId == "Items" || notification.PurchaseOpenStoreId == "Coins" || notification.PurchaseOpenStoreId == "Cash" ) ) {
                // The tab is chosen and the purchase started in a callback handed to ShowMenu,
                // which runs with the captured notification.
                menuManager.ShowMenu(menuManager.menuItems, null, () => {
                    if( notification.PurchaseOpenStoreId == "Items" ) {
                        menuManager.menuItems.ShowItems();
                        menuManager.menuItems.PurchaseItem( menuManager.menuItems.showPanelItems, notification.StoreItem );
                    } else if( notification.PurchaseOpenStoreId == "Coins" ) {
                        menuManager.menuItems.ShowCurrency( "CN" );
                        menuManager.menuItems.PurchaseItem( menuManager.menuItems.shopPanelCurrency, notification.StoreItem );
                    } else if( notification.PurchaseOpenStoreId == "Cash" ) {
                        menuManager.menuItems.ShowCurrency( "CA" );
                        menuManager.menuItems.PurchaseItem( menuManager.menuItems.shopPanelCurrency, notification.StoreItem );
                    }
                }, null, null);
            } else {
                        
                ShowSpinner();
                // A direct purchase; on success a purchased-item dialog is created from the prefab
                // and pushed.
                GameEngineSingleton<PlayerAccount>.Instance.PurchaseItem( notification.StoreItem, ( result ) => {
                    HideSpinner();

                    // Notify the user that they purchased something
                    DialogItemPurchased menuDialogItemPurchased = GameObject.Instantiate( prefabDialogItemPurchased.gameObject ).GetComponent<DialogItemPurchased>();
                    menuDialogItemPurchased.ShowPurchasedItem( notification.StoreItem );
                    menuManager.PushMenu(menuDialogItemPurchased);

                    }, 
                    ( error ) => {
                        HideSpinner();
                    });
            }

            // Completion is recorded immediately, before either purchase path has a result.
            notification.MarkComplete( true );

        } else if( notification.Action == "LinkToFacebook" ) {

    		menuManager.PopMenu(true);
            // One callback passed to PushMenu starts the Facebook login on the login menu.
            menuManager.PushMenu( 
                menuManager.menuLoginZendator,
                null,

                () => {
                    menuManager.menuLoginZendator.OnLoginFacebook();
                    
                }, 
                null,
                () => {
                });
            notification.MarkComplete( true );

        } else {

            // An unrecognised action only completes the notification and closes the popup.
            notification.MarkComplete( true );
		    menuManager.PopMenu(false);
        }
    }

    /// <summary>
    /// Adds the click sound that the reward path of OnBackClicked does not play.
    /// </summary>
    public void OnActionClicked() {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();
        PerformAction();
    }
}
