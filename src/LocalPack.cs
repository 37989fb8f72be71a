/*
 * Pairs a pack with a count of render decrements that have not yet been confirmed, starting at
 * zero.
 */
using System;

[Serializable]
public class LocalPack
{
    public Pack Pack;
    public int RendersNotSended;

    public LocalPack(Pack pack)
    {
        Pack = pack;
        RendersNotSended = 0;
    }

    public LocalPack()
    {
        RendersNotSended = 0;
    }

    public void IncrementNotSendedRenders()
    {
        ++RendersNotSended;
    }

    /// <summary>
    /// Stops at zero, so extra calls never make the count negative.
    /// </summary>
    public void DecrementNotSendedRenders()
    {
        if (RendersNotSended > 0)
        {
            --RendersNotSended;
        }
    }
}
