namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Bloqueo de PIN por usuario, con los intentos en memoria (se pierden al reiniciar). El reloj va inyectado.
/// </summary>
public sealed class PinLockout
{
    public const int MaxAttempts = 5;
    public static readonly TimeSpan LockDuration = TimeSpan.FromSeconds(30);

    private readonly TimeProvider _clock;
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, (int Failures, DateTimeOffset? LockedUntil)>
        _state = new(StringComparer.Ordinal);

    public PinLockout(TimeProvider clock) => _clock = clock;

    /// <summary>Tiempo que sigue bloqueado el usuario, o <see langword="null"/> si no lo está.</summary>
    public TimeSpan? LockedFor(string userId)
    {
        // Only an entry with a lock time can be locked; failures below the limit report null.
        if (_state.TryGetValue(userId, out var entry) && entry.LockedUntil is { } until)
        {
            var remaining = until - _clock.GetUtcNow();
            if (remaining > TimeSpan.Zero)
            {
                return remaining;
            }

            // Ha expirado: empezar de cero.
            _state[userId] = (0, null);
        }

        return null;
    }

    /// <summary>Registra un fallo y devuelve los intentos que le quedan antes del bloqueo (0 si acaba de bloquear).</summary>
    public int RegisterFailure(string userId)
    {
        // A missing entry defaults to (0, null), so the first failure counts as 1.
        var failures = _state.GetValueOrDefault(userId).Failures + 1;
        if (failures >= MaxAttempts)
        {
            // Locking resets the failure count to 0, so after the 30 s expire the user gets 5
            // fresh attempts.
            _state[userId] = (0, _clock.GetUtcNow() + LockDuration);
            return 0;
        }

        _state[userId] = (failures, null);
        return MaxAttempts - failures;
    }

    public void RegisterSuccess(string userId) =>
        _state.TryRemove(userId, out _);
}
