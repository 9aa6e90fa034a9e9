/*
 * Three copy modes: Move, CopyLatest and CopyAll, with implicit values 0–2.
 */
namespace BrasaRio.Client.Core.Models
{
    public enum CopyAction
    {
        Move,
        CopyLatest,
        CopyAll
    }
}
