/*
 * Applies changes to an existing Workshop item whose id is given as the first argument, reusing
 * CreateCommand's update step without creating anything. Settings validation runs before Steam is
 * started. It rejects a zero id, and it rejects a call that gives none of the content options.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using CydeTra.Steam;
using Spectre.Console;
using Spectre.Console.Cli;
using Steamworks;

namespace CydeTra.Commands;

public class UpdateCommand : CreateCommand<UpdateCommand.Settings>
{
    public class Settings : CreateUpdateSettings
    {
        [CommandArgument(0, "<workshopid>")]
        [Description("The workshop ID returned by the create command")]
        public ulong WorkshopId { get; set; } = 0;

        public override ValidationResult Validate()
        {
            // Zero is also the default when the argument is absent, so it stands for no id.
            if (WorkshopId == 0) return ValidationResult.Error("Must specify a workshop id (--workshopid)");

            if (string.IsNullOrEmpty(Title) && string.IsNullOrEmpty(Description) && string.IsNullOrEmpty(Language) && Tags.Length == 0 &&
                string.IsNullOrEmpty(ItemPreview) && string.IsNullOrEmpty(ItemContent))
            {
                return ValidationResult.Error("Must specify at least one option (--help)");
            }

            return base.Validate();
        }
    }

    /// <summary>
    /// Unlike create, this applies no visibility default, so an unset --visibility leaves the
    /// item's visibility as it is. Returns 0 on success and -1 otherwise.
    /// </summary>
    public override async Task<int> ExecuteAsync(CommandContext context, Settings settings)
    {
        if (!_steamRunner.StartSteam())
        {
            return -1;
        }

        var workShopId = new PublishedFileId_t(settings.WorkshopId);

        var callReturn = await UpdateSteamItem(workShopId, settings);
        if (callReturn == PublishedFileId_t.Invalid)
        {
            await _steamRunner.ShutdownSteamAsync();
            return -1;
        }

        await _steamRunner.ShutdownSteamAsync();
        return 0;
    }

    /// <summary>
    /// This runner belongs to UpdateCommand and is used only by this override to start and stop
    /// Steam.
    /// </summary>
    private SteamRunner _steamRunner = new SteamRunner();
}
