/*
 * Creates a Steam Workshop item for the running app and then sets its metadata and content in one
 * submitted update, turning each asynchronous Steamworks call into an awaitable task. A Steamworks
 * call returns a handle, and a CallResult binds that handle to a handler. The handler completes a
 * TaskCompletionSource, which the calling method awaits. Handlers only fire while SteamRunner is
 * pumping callbacks, so StartSteam must succeed first, and ShutdownSteamAsync runs on every exit
 * path after it. The generic settings type lets UpdateCommand reuse the update step.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CydeTra.Steam;
using Spectre.Console.Cli;
using Steamworks;

namespace CydeTra.Commands;

public class CreateCommand<T> : AsyncCommand<T> where T : CreateUpdateSettings
{
    /// <summary>
    /// Completed by OnCreateItem with the new item's id, or with PublishedFileId_t.Invalid on any
    /// failure; a new source is assigned on each CreateSteamItem call.
    /// </summary>
    private TaskCompletionSource<PublishedFileId_t> _createSteamItemFinished;
    /// <summary>
    /// Completed by OnSubmitItemUpdate in the same way, for the update step.
    /// </summary>
    private TaskCompletionSource<PublishedFileId_t> _updateSteamItemFinished;

    private SteamRunner _steamRunner = new SteamRunner();

    /// <summary>
    /// Returns the process exit code: 0 only when both creation and the follow-up update succeed,
    /// otherwise -1. A failed update still leaves the created item on the Workshop, and
    /// OnCreateItem has already printed its id.
    /// </summary>
    public override async Task<int> ExecuteAsync(CommandContext context, T settings)
    {
        if (!_steamRunner.StartSteam())
        {
            return -1;
        }

        var createReturn = await CreateSteamItem(settings);

        if (createReturn == PublishedFileId_t.Invalid)
        {
            await _steamRunner.ShutdownSteamAsync();
            return -1;
        }

        // A new item without --visibility is made Private. This also means the update always
        // stages at least one change, even when no other option is given.
        settings.Visibility ??= CreateUpdateSettings.WorkshopVisibility.Private;
        PublishedFileId_t updateReturn = await UpdateSteamItem(createReturn, settings);
        if (updateReturn == PublishedFileId_t.Invalid)
        {
            await _steamRunner.ShutdownSteamAsync();
            return -1;
        }

        await _steamRunner.ShutdownSteamAsync();
        return 0;
    }

    protected async Task<PublishedFileId_t> CreateSteamItem(T settings)
    {
        // The item is created under whatever app id SteamAPI.Init attached to, as a community file
        // type.
        var createHandle = SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeCommunity);
        if (createHandle == SteamAPICall_t.Invalid)
        {
            Console.WriteLine("SteamUGC.CreateItem returned an invalid handle");
            return PublishedFileId_t.Invalid;
        }

        _createSteamItemFinished = new TaskCompletionSource<PublishedFileId_t>();
        // The handler runs when SteamAPI.RunCallbacks, called by the SteamRunner loop, sees the
        // call finish; until then the await below stays pending.
        CallResult<CreateItemResult_t> callResult = CallResult<CreateItemResult_t>.Create(OnCreateItem);
        callResult.Set(createHandle, null);
        return await _createSteamItemFinished.Task;
    }

    /// <summary>
    /// Every branch completes the task exactly once, so the awaiting CreateSteamItem always
    /// resumes. It gets the id on k_EResultOK; otherwise it gets Invalid after the cause is
    /// printed.
    /// </summary>
    private void OnCreateItem(CreateItemResult_t param, bool bIOFailure)
    {
        if (bIOFailure)
        {
            Console.WriteLine("Failed to create item");
            _createSteamItemFinished.SetResult(PublishedFileId_t.Invalid);
            return;
        }

        if (param.m_eResult == EResult.k_EResultOK)
        {
            Console.WriteLine($"Created item {param.m_nPublishedFileId}");
            _createSteamItemFinished.SetResult(param.m_nPublishedFileId);
            return;
        }

        Console.WriteLine($"SteamUGC.CreateItem returned {param.m_eResult}");
        _createSteamItemFinished.SetResult(PublishedFileId_t.Invalid);
    }

    /// <summary>
    /// Stages every option that has a value on one update handle and submits them together; null or
    /// empty options leave that property of the item unchanged. A failing setter returns Invalid
    /// before SubmitItemUpdate is reached, so no partial set of changes is submitted.
    /// </summary>
    protected async Task<PublishedFileId_t> UpdateSteamItem(PublishedFileId_t workshopId, T settings)
    {
        var updateHandle = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), workshopId);
        if (updateHandle == UGCUpdateHandle_t.Invalid)
        {
            Console.WriteLine("SteamUGC.StartItemUpdate returned an invalid handle");
            return PublishedFileId_t.Invalid;
        }

        _updateSteamItemFinished = new TaskCompletionSource<PublishedFileId_t>();

        if (!string.IsNullOrEmpty(settings.Title) && !SteamUGC.SetItemTitle(updateHandle, settings.Title))
        {
            Console.WriteLine("SteamUGC.SetItemTitle failed");
            return PublishedFileId_t.Invalid;
        }

        if (!string.IsNullOrEmpty(settings.Description) && !SteamUGC.SetItemDescription(updateHandle, settings.Description))
        {
            Console.WriteLine("SteamUGC.SetItemDescription failed");
            return PublishedFileId_t.Invalid;
        }

        if (!string.IsNullOrEmpty(settings.Language) && !SteamUGC.SetItemUpdateLanguage(updateHandle, settings.Language))
        {
            Console.WriteLine("SteamUGC.SetItemUpdateLanguage failed");
            return PublishedFileId_t.Invalid;
        }

        // Tags are only set when at least one is given, so an update without --tags does not touch
        // the item's tags.
        if (settings.Tags.Length > 0)
        {
            if (!SteamUGC.SetItemTags(updateHandle, settings.Tags))
            {
                Console.WriteLine("SteamUGC.SetItemTags failed");
                return PublishedFileId_t.Invalid;
            }
        }

        // A relative path is resolved against the current working directory before it is handed to
        // Steam.
        if (!string.IsNullOrEmpty(settings.ItemPreview) && !SteamUGC.SetItemPreview(updateHandle, Path.GetFullPath(settings.ItemPreview)))
        {
            Console.WriteLine("SteamUGC.SetItemPreview failed");
            return PublishedFileId_t.Invalid;
        }

        if (!string.IsNullOrEmpty(settings.ItemContent) && !SteamUGC.SetItemContent(updateHandle, Path.GetFullPath(settings.ItemContent)))
        {
            Console.WriteLine("SteamUGC.SetItemContent failed");
            return PublishedFileId_t.Invalid;
        }

        // The cast relies on WorkshopVisibility's numbers matching those of
        // ERemoteStoragePublishedFileVisibility.
        if (settings.Visibility.HasValue && !SteamUGC.SetItemVisibility(updateHandle, (ERemoteStoragePublishedFileVisibility)settings.Visibility))
        {
            Console.WriteLine("SteamUGC.SetItemVisibility failed");
            return PublishedFileId_t.Invalid;
        }

        // No change note is sent, since it would have to say what was changed.
        SteamAPICall_t submitHandle = SteamUGC.SubmitItemUpdate(updateHandle, "");
        CallResult<SubmitItemUpdateResult_t> callResult = CallResult<SubmitItemUpdateResult_t>.Create(OnSubmitItemUpdate);
        callResult.Set(submitHandle, null);

        return await _updateSteamItemFinished.Task;
    }

    /// <summary>
    /// Mirrors OnCreateItem: it completes the update task once, with the item id on success, or
    /// with Invalid on an I/O failure or any other result code.
    /// </summary>
    private void OnSubmitItemUpdate(SubmitItemUpdateResult_t param, bool bIOFailure)
    {
        if (bIOFailure)
        {
            Console.WriteLine("Failed to submit item update");
            _updateSteamItemFinished.SetResult(PublishedFileId_t.Invalid);
            return;
        }

        if (param.m_eResult == EResult.k_EResultOK)
        {
            Console.WriteLine($"Updated item {param.m_nPublishedFileId}");
            _updateSteamItemFinished.SetResult(param.m_nPublishedFileId);
            return;
        }

        Console.WriteLine($"SteamUGC.SubmitItemUpdate returned {param.m_eResult}");
        _updateSteamItemFinished.SetResult(PublishedFileId_t.Invalid);
    }
}
