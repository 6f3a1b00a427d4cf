/*
 * Prints the title and id of the Workshop items that the signed-in Steam user has published for
 * the running app. It builds a user UGC query and sends it, then waits on a TaskCompletionSource
 * that OnCompleted fills with the exit code once the callback pump delivers the result. Steam is
 * shut down on every path after a successful start.
 */
using System;
using System.Threading.Tasks;
using CydeTra.Steam;
using Spectre.Console.Cli;
using Steamworks;

namespace CydeTra.Commands;

public class ListCommand : AsyncCommand
{
    private SteamRunner _steamRunner = new SteamRunner();

    public override async Task<int> ExecuteAsync(CommandContext context)
    {
        if (!_steamRunner.StartSteam())
        {
            return -1;
        }

        // Asks only for page 1, in ascending creation order, with the running app as both creator
        // and consumer app; items past the first page of results are not listed.
        UGCQueryHandle_t queryHandle = SteamUGC.CreateQueryUserUGCRequest(SteamUser.GetSteamID().GetAccountID(), EUserUGCList.k_EUserUGCList_Published,
            EUGCMatchingUGCType.k_EUGCMatchingUGCType_All, EUserUGCListSortOrder.k_EUserUGCListSortOrder_CreationOrderAsc, SteamUtils.GetAppID(), SteamUtils.GetAppID(),
            1);
        if (queryHandle == UGCQueryHandle_t.Invalid)
        {
            Console.WriteLine("SteamUGC.CreateQueryUserUGCRequest returned an invalid handle");
            await _steamRunner.ShutdownSteamAsync();
            return -1;
        }

        _callReturnSource = new TaskCompletionSource<int>();

        SteamAPICall_t sendHandle = SteamUGC.SendQueryUGCRequest(queryHandle);

        CallResult<SteamUGCQueryCompleted_t> callResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnCompleted);
        callResult.Set(sendHandle, null);

        var callReturn = await _callReturnSource.Task;
        await _steamRunner.ShutdownSteamAsync();
        return callReturn;
    }

    private void OnCompleted(SteamUGCQueryCompleted_t param, bool bIOFailure)
    {
        if (bIOFailure)
        {
            Console.WriteLine("Failed to list UGC items");
            // The query handle is released on both the failure path and the success path.
            SteamUGC.ReleaseQueryUGCRequest(param.m_handle);
            _callReturnSource.SetResult(-1);
            return;
        }

        for (uint i = 0; i < param.m_unNumResultsReturned; i++)
        {
            // An index whose details cannot be read is skipped without ending the listing.
            if (SteamUGC.GetQueryUGCResult(param.m_handle, i, out var details))
            {
                Console.WriteLine($"{details.m_rgchTitle} - {details.m_nPublishedFileId}");
            }
        }

        SteamUGC.ReleaseQueryUGCRequest(param.m_handle);
        _callReturnSource.SetResult(0);
    }

    private TaskCompletionSource<int> _callReturnSource;
}
