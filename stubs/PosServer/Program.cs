// Stand-in for the ElbeVio restaurant backend: starts it from the command line and prints where it
// listens and the pairing code it accepts. Not the real server.
namespace ElbeVio.Pos.Stubs;

public static class Program
{
    public static async Task Main(string[] args)
    {
        await using var server = await PosServerHost.StartAsync(args: args);
        Console.WriteLine($"Servidor de pruebas de ElbeVio POS en {server.BaseUrl}");
        Console.WriteLine($"Código de emparejamiento: {server.PairingCode}");
        await server.App.WaitForShutdownAsync();
    }
}
