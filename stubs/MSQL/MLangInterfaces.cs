// Stand-in for the vendor's MSQL M-language syntax-tree interfaces that MValue (valvivex.server) implements: markers for a node
// usable as an expression and as a routine argument.
namespace MSQL.MLang
{
    public interface IExpression
    {
    }

    public interface IArgument
    {
    }
}
