/*
 * Three clipboard and selection commands with implicit values 0 to 2.
 */
namespace BrasaRio.Client.Core.Models
{
  public enum ApplicationCommands
  {
    Paste,
    Copy,
    SelectAll
  }
}
