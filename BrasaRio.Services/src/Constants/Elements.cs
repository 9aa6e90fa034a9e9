namespace BrasaRio.Services.Constants
{
    internal static class Elements
    {
        //<recent> , recent item
        internal const string Recent = "recent";

        // <favourite> , favourite item
        internal const string Favourite = "favourite";

        // <url> , path to document
        internal const string Url = "url";

        // <title> , title of document
        internal const string Title = "title";

        //<search>
        internal const string Search = "Search";

        //<id>
        internal const string Id = "id";

        //<name>, <operator>, <columns>, <criteria>, <property>, <value>
        internal const string Name = "name";

        internal const string Operator = "operator";

        internal const string Columns = "columns";

        internal const string Criteria = "criteria";

        internal const string Property = "property";

        internal const string Value = "value";

        //<condition>, <units>, <synced>, <depth>
        internal const string Condition = "condition";

        internal const string Units = "units";

        internal const string Synced = "synced";

        internal const string Depth = "depth";

        //<collection>, <document>, <properties>
        internal const string Collection = "Collection";

        internal const string Document = "Document";

        internal const string Properties = "properties";

        //<TemplateRoot>, <permissions>, <metataglist>, <columnlist>
        internal const string TemplateRoot = "TemplateRoot";

        internal const string Permissions = "permissions";

        internal const string Metataglist = "metataglist";

        internal const string Columnlist = "columnlist";

        //<set>, <dmReport>
        internal const string Set = "set";

        internal const string DmReport = "dmReport";

        //<description>, <parameters>, <parameter>, <value>
        internal const string Description = "description";

        internal const string Parameters = "parameters";

        internal const string Parameter = "parameter";


        //=====reports=====
        //<crosstab>
        internal const string Crosstab = "crosstab";

        //<drillin
        internal const string Drillin = "drillin";

        //<sql>
        internal const string Sql = "sql";
    }
}
