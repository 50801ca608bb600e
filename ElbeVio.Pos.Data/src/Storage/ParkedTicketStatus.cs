/*
 * Lifecycle states of a parked ticket, with explicit integer values from 0 to 3.
 */
namespace ElbeVio.Pos.Data.Storage;

public enum ParkedTicketStatus
{
    Active = 0,
    Recovered = 1,
    Discarded = 2,
    Expired = 3
}
