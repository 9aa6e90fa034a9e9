namespace BrasaRio.Services.Models.Tags
{
    public enum TagType
    {
        String,

        Date,

        Integer,

        Decimal,

        UserName,

        FileSize,

        Template
    }
}
