namespace BrasaRio.Services.Models.Reports
{
    public enum ParameterType
    {
        Parameter,

        Column
    }
}
