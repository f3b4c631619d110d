/*
 * Keys for the counts a synchronisation run keeps, total through errors.
 */
namespace enova365.TorbeLor.UI.Models;

public enum SyncCounters
{
    Total,
    Added,
    Updated,
    Skipped,
    Errors,
}
