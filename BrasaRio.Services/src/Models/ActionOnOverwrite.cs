namespace BrasaRio.Services.Models
{
    public enum ActionOnOverwrite
    {
        None,
        Skip,
        Overwrite,
        SaveAs
    }
}
