/*
 * Holds one notification's content and targeting settings, and decides whether it may be shown
 * now. InitNotification copies the purchase item and store into the original-item fields when
 * those are empty and, unless Test is set, starts the image download whose texture ShouldShow
 * waits for. ShouldShow applies the rank, platform and location filters, the per-session shown
 * set, version bounds, image and store availability, then fills the item-name placeholders and
 * applies the ShowAgain delay against the stored read time. MarkRead adds the Id to the session
 * set, blocking it while the set holds the Id, and persists the read time that ShowAgain is
 * measured from.
 */
using System;
using System.Collections;
using UnityEngine;

public class GameEnginePlayerAccountNotification
{
    public string Id;

    public NotificationType Type = NotificationType.Notification;

    public string Title;
    public string Message;
    public string TopHeader;
    public string RewardCurrency;
    public int RewardCurrencyValue;
    public string RewardItem;
    public string PurchaseItem;
    public string PurchaseStoreId;
    public string PurchaseOpenStoreId = string.Empty;
    public string PurchaseOriginalStoreId;
    /// <summary>
    /// Filled from PurchaseItem by InitNotification when empty, so ShouldShow resolves the same
    /// item twice unless a separate original is given.
    /// </summary>
    public string PurchaseOriginalItem;
    public bool ShowOriginalPrice;
    public bool ShowBundleContents = true;
    public bool Test = false;
    /// <summary>
    /// Set by ShouldShow from the purchase store item, then overwritten by the RewardItem
    /// definition when RewardItem is set.
    /// </summary>
    public GameEngineItemDefinition ItemDefinition;
    public GameEngineStoreItem StoreItem;
    public GameEngineItemDefinition ItemDefinitionOriginal;
    public GameEngineStoreItem StoreItemOriginal;

    /// <summary>
    /// Title, Message and ActionLabel must be non-null whenever an item definition resolves,
    /// because ShouldShow calls Replace on all three.
    /// </summary>
    public string ActionLabel;
    public string Action = string.Empty;
    public string ActionParam;
    public string Sound;
    public string Image;
    public string ImageURL;
    /// <summary>
    /// Seconds that must pass after the last read before showing again; 0 means never again once
    /// read.
    /// </summary>
    public int ShowAgain;

    /// <summary>
    /// Compared with the engine's location through GameEngineMisc.CommaSeparatedStringMatches;
    /// empty means no location filter.
    /// </summary>
    public string Location;
    /// <summary>
    /// Any non-empty value other than "Android" hides the notification.
    /// </summary>
    public string Platform;
    /// <summary>
    /// Zero or less disables the rank check.
    /// </summary>
    public int MinRank = 0;
    /// <summary>
    /// Both bounds are inclusive and parsed with System.Version, which throws on a string such as
    /// "1" that has fewer than two components.
    /// </summary>
    public string GameVersionMin;
    public string GameVersionMax;

    public string AnalyticsName;

    /// <summary>
    /// Values are distinct powers of two.
    /// </summary>
    public enum NotificationType
    {
        Notification = 0x1,
        Reward = 0x2,
        Offer = 0x4,
        Wheel = 0x8,
        News = 0x10,
        Challenge = 0x20,
    }

    /// <summary>
    /// Set by LoadNewsImage; while ImageURL is set and this is still null, ShouldShow returns
    /// false.
    /// </summary>
    public Texture2D texture;
    /// <summary>
    /// When true, MarkComplete sends nothing to the server.
    /// </summary>
    public bool IsTitleNews = false;

    public DateTime Timestamp;

    private bool DebugNotification;

    /// <summary>
    /// Returns true when a targeting filter excludes this player: rank below MinRank, with rank
    /// looked up from the profile's XP; a Platform other than "Android"; or a Location that does
    /// not match the engine's. Empty filters pass.
    /// </summary>
    public bool ShouldBeIgnoredByFilters()
    {
        if( MinRank > 0 )
        {
            int xp = GameEngineSingleton<PlayerAccount>.Instance.userProfile.xp;
            RankInfo rankInfo = GameEngineSingleton<PlayerProfile>.Instance.rankDefinition.GetRankInfo(xp);
            
            if( rankInfo.rank < MinRank )
            {
                return true;
            }
        }

        if (string.IsNullOrEmpty(Platform) == false)
        {
            if (Platform != "Android")
            {
                return true;
            }
        }

        if( string.IsNullOrEmpty(Location) == false )
        {
            if( GameEngineMisc.CommaSeparatedStringMatches(Location, GameEngineSingleton<GameEngine>.Instance.location) == false )
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks run in order and the first failure returns false. It also has side effects: it sets
    /// StoreItem, ItemDefinition and their original counterparts and rewrites Title, Message and
    /// ActionLabel in place, so a later call finds no placeholders left to replace.
    /// </summary>
    public bool ShouldShow()
    {
        if( ShouldBeIgnoredByFilters() )
        {
            if( DebugNotification ) Debug.Log("" + Id + "("+Title+"): Ignore by filters");
            return false;
        }
        
        // Blocks a repeat within the same session regardless of ShowAgain.
        if( GameEngineSingleton<PlayerAccount>.Instance.notificationShownInSession.Contains(Id) )
        {
            if (DebugNotification) Debug.Log("" + Id + "(" + Title + "): Already shown");
            return false;
        }

        // Hides the notification when the game version is below GameVersionMin. This check and the
        // maximum check log nothing.
        if (string.IsNullOrEmpty(GameVersionMin) == false)
        {
            Version minVersion = new Version(GameVersionMin);
            Version gameVersion = new Version(GameEngine.buildConfiguration.gameVersion);
            if (gameVersion.CompareTo(minVersion) < 0)
            {
                return false;
            }
        }

        // Version treats a missing component as lower than zero, so with a maximum of "1.2" a game
        // version of "1.2.0" counts as greater and the notification is hidden.
        if (string.IsNullOrEmpty(GameVersionMax) == false)
        {
            Version maxVersion = new Version(GameVersionMax);
            Version gameVersion = new Version(GameEngine.buildConfiguration.gameVersion);
            if (maxVersion.CompareTo(gameVersion) < 0)
            {
                return false;
            }
        }

        // If the download failed, texture stays null and this check keeps returning false.
        if ( string.IsNullOrEmpty(ImageURL) == false && texture == null)
        {
            if (DebugNotification) Debug.Log("" + Id + "(" + Title + "): Image not yet loaded");
            return false;
        }

        // Looks the item up in the store named by PurchaseStoreId; either the store or the item
        // being missing returns false, so the notification can appear on a later call once stores
        // load.
        if (string.IsNullOrEmpty(PurchaseItem) == false)
        {
            GameEngineStore store = GameEngineSingleton<PlayerAccount>.Instance.GetStore(PurchaseStoreId);
            if (store == null)
            {
                if (DebugNotification) Debug.Log("" + Id + "(" + Title + "): PurchaseStoreId '" + PurchaseStoreId + "' not (yet) available");
                return false;
            }
            StoreItem = store.GetStoreItem(PurchaseItem);
            if (StoreItem == null)
            {
                if (DebugNotification) Debug.Log("" + Id + "(" + Title + "): PurchaseItem '" + PurchaseItem + "' from PurchaseStoreId '"+ PurchaseStoreId + "' not (yet) available");
                return false;
            }
            ItemDefinition = StoreItem.itemDefinition;
        }

        // Resolves the item the offer is compared against, usually the same as PurchaseItem after
        // InitNotification.
        if (string.IsNullOrEmpty(PurchaseOriginalItem) == false)
        {
            GameEngineStore store = GameEngineSingleton<PlayerAccount>.Instance.GetStore(PurchaseOriginalStoreId);
            if (store == null)
            {
                if (DebugNotification) Debug.Log("" + Id + "(" + Title + "): PurchaseOriginalStoreId '" + PurchaseOriginalStoreId + "' not (yet) available");
                return false;
            }
            StoreItemOriginal = store.GetStoreItem(PurchaseOriginalItem);
            if (StoreItemOriginal == null)
            {
                if (DebugNotification) Debug.Log("" + Id + "(" + Title + "): PurchaseItem '" + PurchaseOriginalItem + "' from PurchaseStoreId '" + PurchaseOriginalStoreId + "' not (yet) available");
                return false;
            }
            ItemDefinitionOriginal = StoreItemOriginal.itemDefinition;
        }

        // A reward item overrides any ItemDefinition taken from the purchase item.
        if (string.IsNullOrEmpty(RewardItem) == false)
        {
            ItemDefinition = GameEngineSingleton<Items>.Instance.GetItemDefinitionByID(RewardItem);
            if (ItemDefinition == null)
            {
                if (DebugNotification) Debug.Log("" + Id + "(" + Title + "): RewardItem '" + RewardItem + "' not available");
                return false;
            }
        }

        if (ItemDefinition != null)
        {
            Message = Message.Replace("$ITEMNAME$", ItemDefinition.itemName);
            Title = Title.Replace("$ITEMNAME$", ItemDefinition.itemName);
            ActionLabel = ActionLabel.Replace("$ITEMNAME$", ItemDefinition.itemName);
        }

        if (ItemDefinitionOriginal != null)
        {
            Message = Message.Replace("$ORIGINALITEMNAME$", ItemDefinitionOriginal.itemName);
            Title = Title.Replace("$ORIGINALITEMNAME$", ItemDefinitionOriginal.itemName);
            ActionLabel = ActionLabel.Replace("$ORIGINALITEMNAME$", ItemDefinitionOriginal.itemName);
        }

        // An Id with no stored read date yields DateTime.MinValue, which means never read and
        // shows immediately.
        DateTime lastRead = GameEngineSingleton<GameEngineStorage>.Instance.plist.getDate("NotificationRead_" + Id, DateTime.MinValue);

        if ( lastRead == DateTime.MinValue)
        {
            return true;
        }

        if ( ShowAgain == 0)
        {
            if (DebugNotification) Debug.Log("" + Id + "(" + Title + "): Already shown");
            return false;
        }

        // Example: with ShowAgain 3600, a read 1800 seconds ago fails and falls through to the
        // log, while 3660 seconds passes; exactly 3600 still fails because the test is strictly
        // greater.
        TimeSpan timeSpan = DateTime.Now - lastRead;
        if ( timeSpan.TotalSeconds > ShowAgain)
        {
            return true;
        }

        Debug.Log("" + Id + "(" + Title + "): Too  early ," + timeSpan.TotalSeconds + "," + ShowAgain);
        return false;
    }

    /// <summary>
    /// Adds the Id to the session set, stores the current time under "NotificationRead_" plus Id,
    /// then saves storage so the ShowAgain delay survives restarts.
    /// </summary>
    public void MarkRead()
    {
        GameEngineSingleton<PlayerAccount>.Instance.notificationShownInSession.Add(Id);
        GameEngineSingleton<GameEngineStorage>.Instance.plist.setDate("NotificationRead_" + Id, DateTime.Now);
        GameEngineSingleton<GameEngineStorage>.Instance.Save();
    }

    /// <summary>
    /// Sends the Id and the completed flag to the "CompleteNotification" cloud script; both
    /// callbacks are empty, so the result and any error are ignored.
    /// </summary>
    public void MarkComplete(bool completed)
    {
        if (IsTitleNews)
        {
            // Do nothing for news
        }
        else
        {
            GameEngineSingleton<PlayerAccount>.Instance.ExecuteCloudScript("CompleteNotification", new System.Collections.Generic.Dictionary<string, object>() { { "Id", Id }, { "Completed", completed } }, (result, resultArguments) => {}, (error) => {});
        }
    }

    /// <summary>
    /// Coroutine that downloads ImageURL with WWW; on error it logs a warning and leaves texture
    /// unchanged, otherwise it stores the downloaded texture.
    /// </summary>
    public IEnumerator LoadNewsImage()
    {
        Texture2D tex = new Texture2D(4, 4, TextureFormat.RGBA32, false);

        WWW www = new WWW(ImageURL);
        yield return www;

        if ( string.IsNullOrEmpty(www.error) == false )
        {
            Debug.LogWarning("LoadNewsImage: failed to download '" + ImageURL + "' with " + www.error);
        }
        else
        {
            texture = www.texture;
        }
        www.Dispose();
    }

    /// <summary>
    /// Defaults the original item and store to the purchase ones, then returns false for Test
    /// notifications before starting any download; otherwise it returns true.
    /// </summary>
    public bool InitNotification()
    {
        if( string.IsNullOrEmpty(PurchaseOriginalItem) && string.IsNullOrEmpty(PurchaseItem) == false)
        {
            PurchaseOriginalItem = PurchaseItem;
        }

        if (string.IsNullOrEmpty(PurchaseOriginalStoreId) && string.IsNullOrEmpty(PurchaseStoreId) == false)
        {
            PurchaseOriginalStoreId = PurchaseStoreId;
        }

        if ( Test )
        {
            return false;
        }

        if (string.IsNullOrEmpty(ImageURL) == false)
        {
            // The coroutine runs on the PlayerAccount singleton, so it depends on that object
            // staying active.
            GameEngineSingleton<PlayerAccount>.Instance.StartCoroutine(LoadNewsImage());
        }

        return true;
    }
}
