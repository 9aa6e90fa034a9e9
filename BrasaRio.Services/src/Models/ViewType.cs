namespace BrasaRio.Services.Models
{
    public enum ViewType
    {
        Personal,

        Shared
    }    
}
