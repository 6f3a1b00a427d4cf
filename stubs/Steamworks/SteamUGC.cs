// Stand-in for the Steam Workshop: every item is kept in steam_workshop.json beside
// steam_appid.txt, so that a later run lists what create and update did.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Steamworks;

/// <summary>
/// Create and each successful submit rewrite the JSON list at once, while an update only gathers
/// fields on its handle until SubmitItemUpdate copies the non-null ones onto the item; every result
/// reaches its caller through SteamAPI.Finish.
/// </summary>
public static class SteamUGC
{
    public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType)
    {
        var item = new Item
        {
            Id = _items.Count == 0 ? 1 : _items.Max(i => i.Id) + 1,
            Owner = SteamUser.GetSteamID().GetAccountID().m_AccountID,
            App = nConsumerAppId.m_AppId
        };
        _items.Add(item);
        Save();
        return SteamAPI.Finish(new CreateItemResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = new(item.Id) });
    }

    public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID)
    {
        var handle = new UGCUpdateHandle_t(++_lastHandle);
        _updates[handle] = new Update { Id = nPublishedFileID.m_PublishedFileId, App = nConsumerAppId.m_AppId };
        return handle;
    }

    public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) =>
        pchTitle.Length <= 128 && Change(handle, u => u.Title = pchTitle);

    public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) =>
        pchDescription.Length <= 8000 && Change(handle, u => u.Description = pchDescription);

    public static bool SetItemUpdateLanguage(UGCUpdateHandle_t handle, string pchLanguage) => Change(handle, u => u.Language = pchLanguage);

    public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags) => Change(updateHandle, u => u.Tags = pTags.ToArray());

    public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) => Change(handle, u => u.Preview = pszPreviewFile);

    public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) => Change(handle, u => u.Content = pszContentFolder);

    public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility) =>
        Change(handle, u => u.Visibility = eVisibility);

    public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote)
    {
        if (!_updates.Remove(handle, out var update))
        {
            return SteamAPICall_t.Invalid;
        }

        var item = _items.Find(i => i.Id == update.Id && i.App == update.App);
        var result = new SubmitItemUpdateResult_t { m_eResult = EResult.k_EResultFileNotFound, m_nPublishedFileId = new(update.Id) };
        if (item == null || (update.Preview != null && !File.Exists(update.Preview)) || (update.Content != null && !Directory.Exists(update.Content)))
        {
            return SteamAPI.Finish(result);
        }

        item.Title = update.Title ?? item.Title;
        item.Description = update.Description ?? item.Description;
        item.Language = update.Language ?? item.Language;
        item.Tags = update.Tags ?? item.Tags;
        item.Preview = update.Preview ?? item.Preview;
        item.Content = update.Content ?? item.Content;
        item.Visibility = update.Visibility ?? item.Visibility;
        Save();
        result.m_eResult = EResult.k_EResultOK;
        return SteamAPI.Finish(result);
    }

    /// <summary>
    /// The items that the account published for the app, in creation order, a page of 50.
    /// </summary>
    public static UGCQueryHandle_t CreateQueryUserUGCRequest(AccountID_t unAccountID, EUserUGCList eListType, EUGCMatchingUGCType eMatchingUGCType,
        EUserUGCListSortOrder eSortOrder, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage)
    {
        var handle = new UGCQueryHandle_t(++_lastHandle);
        // Only the account, consumer app and page are used here; the list type, matching type,
        // sort order and creator app are ignored, whereas Steam filters and sorts by them.
        _queries[handle] = _items.Where(i => i.Owner == unAccountID.m_AccountID && i.App == nConsumerAppID.m_AppId)
            .Skip(((int)unPage - 1) * 50).Take(50).ToList();
        return handle;
    }

    public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle)
    {
        if (!_queries.TryGetValue(handle, out var results))
        {
            return SteamAPICall_t.Invalid;
        }

        return SteamAPI.Finish(new SteamUGCQueryCompleted_t
            { m_handle = handle, m_eResult = EResult.k_EResultOK, m_unNumResultsReturned = (uint)results.Count });
    }

    public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
    {
        pDetails = default;
        if (!_queries.TryGetValue(handle, out var results) || index >= results.Count)
        {
            return false;
        }

        // This stub fills in only the id and title, while Steam also returns fields such as the
        // description, tags, owner and visibility.
        pDetails.m_nPublishedFileId = new(results[(int)index].Id);
        pDetails.m_rgchTitle = results[(int)index].Title;
        return true;
    }

    public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle) => _queries.Remove(handle);

    internal static void Load()
    {
        _items = File.Exists(WorkshopFile) ? JsonSerializer.Deserialize<List<Item>>(File.ReadAllText(WorkshopFile), Options)! : [];
    }

    private static void Save() => File.WriteAllText(WorkshopFile, JsonSerializer.Serialize(_items, Options));

    private static bool Change(UGCUpdateHandle_t handle, Action<Update> change)
    {
        if (!_updates.TryGetValue(handle, out var update))
        {
            return false;
        }

        change(update);
        return true;
    }

    private class Item
    {
        public ulong Id { get; set; }
        public uint Owner { get; set; }
        public uint App { get; set; }
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public string Language { get; set; } = "";
        public string[] Tags { get; set; } = [];
        public string Preview { get; set; } = "";
        public string Content { get; set; } = "";
        public ERemoteStoragePublishedFileVisibility Visibility { get; set; } = ERemoteStoragePublishedFileVisibility.Private;
    }

    private class Update
    {
        public ulong Id;
        public uint App;
        public string? Title, Description, Language, Preview, Content;
        public string[]? Tags;
        public ERemoteStoragePublishedFileVisibility? Visibility;
    }

    private const string WorkshopFile = "steam_workshop.json";
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };
    private static readonly Dictionary<UGCUpdateHandle_t, Update> _updates = new();
    private static readonly Dictionary<UGCQueryHandle_t, List<Item>> _queries = new();
    private static List<Item> _items = [];
    private static ulong _lastHandle;
}
