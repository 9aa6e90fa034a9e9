namespace BrasaRio.Services.Models.Search
{
    public enum StringSearchOperator
    {
        Contains,

        Begins,

        Ends,

        Is
    }
}
