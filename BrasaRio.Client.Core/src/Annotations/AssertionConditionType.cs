/*
 * Four assertion conditions with explicit values 0 to 3, true, false, null, not-null.
 */
namespace BrasaRio.Client.Core.Annotations
{
    public enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3
    }
}
