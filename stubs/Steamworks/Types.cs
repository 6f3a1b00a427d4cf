// Stand-in for the Steam client and its Workshop: the ids, handles, call results and enums that
// CydeTra uses.
namespace Steamworks;

/// <summary>
/// Value-compared ids and handles, usable as dictionary keys, with zero as each Invalid value.
/// </summary>
public readonly record struct AppId_t(uint m_AppId);

public readonly record struct AccountID_t(uint m_AccountID);

public readonly record struct CSteamID(ulong m_SteamID)
{
    public AccountID_t GetAccountID() => new((uint)m_SteamID);
}

public readonly record struct PublishedFileId_t(ulong m_PublishedFileId)
{
    public static readonly PublishedFileId_t Invalid = new(0);

    public override string ToString() => m_PublishedFileId.ToString();
}

public readonly record struct SteamAPICall_t(ulong m_SteamAPICall)
{
    public static readonly SteamAPICall_t Invalid = new(0);
}

public readonly record struct UGCUpdateHandle_t(ulong m_UGCUpdateHandle)
{
    public static readonly UGCUpdateHandle_t Invalid = new(0);
}

public readonly record struct UGCQueryHandle_t(ulong m_UGCQueryHandle)
{
    public static readonly UGCQueryHandle_t Invalid = new(0);
}

public struct CreateItemResult_t
{
    public EResult m_eResult;
    public PublishedFileId_t m_nPublishedFileId;
}

public struct SubmitItemUpdateResult_t
{
    public EResult m_eResult;
    public PublishedFileId_t m_nPublishedFileId;
}

public struct SteamUGCQueryCompleted_t
{
    public UGCQueryHandle_t m_handle;
    public EResult m_eResult;
    public uint m_unNumResultsReturned;
}

public struct SteamUGCDetails_t
{
    public PublishedFileId_t m_nPublishedFileId;
    public string m_rgchTitle;
}

/// <summary>
/// Numbering starts at zero here, unlike Steamworks, where k_EResultOK is 1.
/// </summary>
public enum EResult
{
    k_EResultOK,
    k_EResultFileNotFound
}

public enum EWorkshopFileType
{
    k_EWorkshopFileTypeCommunity
}

public enum EUserUGCList
{
    k_EUserUGCList_Published
}

public enum EUGCMatchingUGCType
{
    k_EUGCMatchingUGCType_All
}

public enum EUserUGCListSortOrder
{
    k_EUserUGCListSortOrder_CreationOrderAsc
}

public enum ERemoteStoragePublishedFileVisibility
{
    Public = 0,
    FriendsOnly = 1,
    Private = 2,
    Unlisted = 3
}
