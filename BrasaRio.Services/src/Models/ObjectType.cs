namespace BrasaRio.Services.Models
{
    public enum ObjectType
    {
        Invalid,

        RootFolder,

        ContentsFolder,

        TrashFolder,

        BrasaRioConfigFolder,

        HomeFolder,

        Folder,

        Document
    }
}
