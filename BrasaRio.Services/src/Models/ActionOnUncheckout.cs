namespace BrasaRio.Services.Models
{
    public enum ActionOnUncheckout
    {
        None,
        DiscardChanges,
        Skip,
        SetTags
    }
}
