/*
 * Declares the command-line options shared by the create and update commands, which
 * Spectre.Console.Cli binds from flags before the command runs. Every option is optional, and an
 * option left unset means that property of the item is not changed.
 */
using System.ComponentModel;
using Spectre.Console.Cli;

namespace CydeTra.Commands;

public class CreateUpdateSettings : CommandSettings
{
    /// <summary>
    /// The values are numbered to match Steam's published-file visibility enum, because
    /// CreateCommand casts directly from one to the other.
    /// </summary>
    public enum WorkshopVisibility
    {
        Public = 0,
        FriendsOnly = 1,
        Private = 2,
        Unlisted = 3
    }

    /// <summary>
    /// Create makes the item Private when this is left out; update then keeps the item's visibility.
    /// </summary>
    [CommandOption("--visibility", isRequired: false)]
    [Description("The visibility of the workshop.  Must be Public, FriendsOnly, Private, or Unlisted")]
    public WorkshopVisibility? Visibility { get; set; }

    [CommandOption("--title", isRequired: false)]
    [Description("The title")]
    public string? Title { get; set; }

    [CommandOption("--description", isRequired: false)]
    [Description("The description")]
    public string? Description { get; set; }

    [CommandOption("--language", isRequired: false)]
    [Description(
        "The language code.  Must be an API language code from https://partner.steamgames.com/doc/store/localization#supported_languages")]
    public string? Language { get; set; }

    [CommandOption("--item-preview", isRequired: false)]
    [Description("Absolute path to the preview image.  Suggested formats are JPG, PNG, and GIF")]
    public string? ItemPreview { get; set; }

    /// <summary>
    /// Like the preview path, this is passed through Path.GetFullPath before use, so a relative
    /// path is taken from the working directory.
    /// </summary>
    [CommandOption("--item-content", isRequired: false)]
    [Description("Absolute path to the workshop content.")]
    public string? ItemContent { get; set; }

    /// <summary>
    /// Defaults to an empty array rather than null, so CreateCommand and UpdateCommand check Length
    /// without a null test.
    /// </summary>
    [CommandOption("--tags", isRequired: false)]
    [Description("One or more tags to assign to the workshop")]
    public string[] Tags { get; set; } = [];
}
