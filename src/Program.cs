/*
 * Entry point that registers the list, create and update commands with Spectre.Console.Cli. It
 * returns the chosen command's result as the process exit code.
 */
using CydeTra.Commands;
using Spectre.Console.Cli;

namespace CydeTra;

public class Program
{
    private static int Main(string[] args)
    {
        CommandApp app = new();

        app.Configure(config =>
        {
            config.AddCommand<ListCommand>("list")
                .WithDescription("List current workshop IDs");

            // Create is registered with the base settings type, so it takes only the shared
            // options and no workshop id argument.
            config.AddCommand<CreateCommand<CreateUpdateSettings>>("create")
                .WithDescription("Create a new workshop ID, and optionally update it")
                .WithExample(["create", "--title", "\"My New Workshop\"", "--description", "\"A workshop example\"", "--item-preview", "\"C:\\MyProjects\\MyNewWorkshop\\preview.jpg\"", "--item-content", "\"C:\\MyProjects\\MyNewWorkshop\\Content\""]);

            config.AddCommand<UpdateCommand>("update")
                .WithDescription("Updates an existing workshop ID")
                .WithExample(["update", "123456", "--description", "\"My updated workshop example\"", "--visibility", "Public"]);
        });

        return app.Run(args);
    }
}
