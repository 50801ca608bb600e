using System.Text.Json;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Cash;
using ElbeVio.Pos.Core.Sales;

namespace ElbeVio.Pos.Data.Storage;
