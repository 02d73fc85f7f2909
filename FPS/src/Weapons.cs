namespace FPS
{
    /// <summary>
    /// The four guns a player can hold. Sent over the network as one byte, so the order is part of
    /// the packet format.
    /// </summary>
    public enum Weapons : byte
    {
        HandGun,
        Shotgun,
        Chaingun,
        Crossbow
    }
}
