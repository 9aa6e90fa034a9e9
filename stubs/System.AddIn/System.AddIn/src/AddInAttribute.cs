// Stand-in for System.AddIn.AddInAttribute: marks an add-in class and names it.
namespace System.AddIn
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInAttribute : Attribute
    {
        public AddInAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
