/*
 * Checks the pure rule helpers one by one with fixed inputs: the Verifactu hash self-test, tax ID
 * validation, PIN checks and role permissions. No test shares state or depends on another.
 */
using ElbeVio.Pos.Core.Invoicing;
using ElbeVio.Pos.Core.Permissions;
using ElbeVio.Pos.Core.Security;
using ElbeVio.Pos.Core.Verifactu;

namespace ElbeVio.Pos.Tests.Core;

public class RulesTests
{
    [Fact]
    public void Verifactu_self_test_passes_the_official_vectors() =>
        Assert.True(VerifactuHash.RunSelfTest().Passed);

    /// <summary>
    /// Rows show that a hyphen and a lowercase letter are normalised ("12345678-z" becomes
    /// "12345678Z"), and that one wrong control character, as in B12345675 next to the valid
    /// B12345674, makes the ID invalid with no kind and no value.
    /// </summary>
    [Theory]
    [InlineData("12345678-z", true, TaxIdKind.Nif, "12345678Z")]
    [InlineData("X1234567L", true, TaxIdKind.Nie, "X1234567L")]
    [InlineData("B12345674", true, TaxIdKind.Cif, "B12345674")]
    [InlineData("DE123456789", true, TaxIdKind.NifIva, "DE123456789")]
    [InlineData("12345678A", false, null, null)]
    [InlineData("B12345675", false, null, null)]
    public void Tax_ids_are_checked_by_their_control_character(string raw, bool valid, TaxIdKind? kind, string? value)
    {
        var result = TaxIdValidator.Validate(raw);
        // Comparing tuples checks validity, kind and normalised value in one assert.
        Assert.Equal((valid, kind, value), (result.IsValid, result.Kind, result.Value));
    }

    [Fact]
    public void Pin_is_verified_against_a_bcrypt_hash_and_must_be_4_to_6_digits()
    {
        // Cost 4 is the lowest bcrypt work factor, which keeps hashing fast in a test.
        var hash = BCrypt.Net.BCrypt.HashPassword("1234", 4);

        Assert.True(PinVerifier.Verify("1234", hash));
        Assert.False(PinVerifier.Verify("4321", hash));
        // A malformed hash must give false rather than throw.
        Assert.False(PinVerifier.Verify("1234", "not-a-hash"));
        Assert.True(PinVerifier.IsValidPinFormat("123456"));
        Assert.False(PinVerifier.IsValidPinFormat("123"));
        Assert.False(PinVerifier.IsValidPinFormat("12a4"));
    }

    [Fact]
    public void Permissions_follow_the_role_and_the_server_list()
    {
        Assert.True(TpvPermissions.Can(TpvRole.Manager, TpvAction.RefundOrder));
        Assert.False(TpvPermissions.Can(TpvRole.Waiter, TpvAction.RefundOrder));
        Assert.True(TpvPermissions.Can(TpvRole.Cashier, TpvAction.OpenSession));
        Assert.True(TpvPermissions.Can(["refund_order"], TpvAction.RefundOrder));
        // Matching against the server's permission list is case-sensitive: "refund_order" grants
        // the action, "REFUND_ORDER" does not.
        Assert.False(TpvPermissions.Can(["REFUND_ORDER"], TpvAction.RefundOrder));
        Assert.Equal(TpvRole.Manager, TpvPermissions.RequiredRoleFor(TpvAction.ManageTpvUsers));
        Assert.Equal(TpvRole.Manager, TpvPermissions.RequiredRoleFor(TpvAction.ViewReports));
        Assert.Equal(TpvRole.Cashier, TpvPermissions.RequiredRoleFor(TpvAction.OpenSession));
    }
}
