/*
 * Flags with no zero member, so combinations like RunSearch|ClearSearch equal 5.
 */
using System;

namespace BrasaRio.Client.Core.Models
{
  [Flags]
  public enum OpenTabAction
  {
    RunSearch = 0x01,
    OpenLink = 0x02,
    ClearSearch = 0x04
  }
}
