namespace FPS.Helpers
{
    /// <summary>
    /// The kind of a network packet: the first byte of every packet LIVE sends, read back to pick
    /// how the rest is read.
    /// </summary>
    public enum NetworkState : byte
    {
        startNewRound,
        suicide,
        sendGameDetails,
        pickup,
        sendAvatarDescription,
        position,
        shoot,
        godModeOver,
        beenShot,
        death,
        changeWeapon
    }
}
