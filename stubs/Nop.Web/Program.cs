// Stand-in host program: starts the host stand-in (stubs/Nop) with the plugin.
namespace Nop.Web;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var app = await NopHost.BuildAsync(args);
        await app.RunAsync();
    }
}
