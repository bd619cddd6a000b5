/*
 * Carries one named extra argument of a remote maintenance command, with its type name and value
 * all held as text, set through the properties or the three-argument constructor.
 */
namespace FISLib.AfterSales
{
    /// <summary>
    /// 远程维护命令的附加参数
    /// </summary>
    public class FISAdditionParameter
    {
        public string Name { get; set; }

        /// <summary>
        /// 参数值的类型名
        /// </summary>
        public string TypeName { get; set; }

        public string Value { get; set; }

        public FISAdditionParameter()
        {
        }

        public FISAdditionParameter(string name, string typeName, string value)
        {
            Name = name;
            TypeName = typeName;
            Value = value;
        }
    }
}
