/*
 * Value types a tag can hold, from text to dates and sizes.
 */
namespace BrasaRio.Pipeline.AddInViews.Models
{
    public enum TagType
    {
        String,
        StringMultiline,
        Date,
        Integer,
        Decimal,
        UserName,
        FileSize,
        Template
    }
}
