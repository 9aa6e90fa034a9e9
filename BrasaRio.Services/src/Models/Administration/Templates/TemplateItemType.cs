namespace BrasaRio.Services.Models.Administration.Templates
{
    public enum TemplateItemType
    {
        Template,
        Document,
        Folder
    }
}
