/*
 * Plain data that pairs a type name string with a count.
 */
namespace DataDrivenGameFW
{
    public struct ObjectArrayDefinition
    {
        public string TypeName;
        public int Count;
    }
}
