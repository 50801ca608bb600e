using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.Data.Storage;

namespace ElbeVio.Pos.Tests.App.Shell;

/// <summary>Start, pairing, sign-in and the shell (issue 10), through the program's own host.</summary>
public sealed class ShellTests
{
    [Fact]
    public Task A_new_till_starts_on_Pairing_pairs_with_the_code_and_signs_in() => AppHarness.Run(async app =>
    {
        await app.StartAsync();
        Assert.IsType<PairingViewModel>(app.Page);

        var login = await app.PairAsync();
        Assert.Equal("term_1", (await app.Get<IDeviceStore>().GetAsync())!.TerminalId);
        Assert.Contains(login.Users, u => u.User.Id == "usr_luis");

        await app.SignInAsync("usr_luis", "2345");
        Assert.True(app.Shell.IsNavVisible);
    });
}
