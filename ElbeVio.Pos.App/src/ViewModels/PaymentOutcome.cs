using System.Numerics;
using Avalonia.Data.Converters;
using Avalonia.Media;
using ElbeVio.Pos.Data;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Printing;
using ElbeVio.Pos.Sync;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Outcome of a completed payment — the issued sale plus change *owed to the
/// customer* (the tendered cash beyond the total). <see cref="PrintReceipt"/>
/// tells whether the receipt should be printed.
/// </summary>
public sealed record PaymentOutcome(
    IssuedSale Issued,
    long ChangeCents,
    bool PrintReceipt = true);
