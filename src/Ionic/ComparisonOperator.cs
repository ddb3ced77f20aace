/*
 * Lists six comparison operators; each Description attribute holds the symbol written for that
 * operator.
 */
using System.ComponentModel;

namespace Ionic
{
    enum ComparisonOperator
    {
        [Description(">")] GreaterThan,
        [Description(">=")] GreaterThanOrEqualTo,
        [Description("<")] LesserThan,
        [Description("<=")] LesserThanOrEqualTo,
        [Description("=")] EqualTo,
        [Description("!=")] NotEqualTo
    }
}
