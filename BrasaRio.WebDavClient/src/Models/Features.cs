/*
 * Bit flags so features combine; None is zero, Shares is the lowest bit.
 */
using System;

namespace BrasaRio.WebDavClient.Models
{
    [Flags]
    public enum Features
    {
        None = 0,
        Shares = 1
    }
}
