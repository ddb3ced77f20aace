/*
 * Lists the conjunctions AND, OR and XOR, plus NONE as first value.
 */
namespace Ionic
{
    enum LogicalConjunction
    {
        NONE,
        AND,
        OR,
        XOR
    }
}
