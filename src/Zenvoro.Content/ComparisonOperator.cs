/*
 * Lists comparison operators: Unknown is -1, None is 0, and EqualTo through GreaterThanOrEqualTo
 * count up from 1 to 6.
 */
namespace Zenvoro.Content
{
	public enum ComparisonOperator
	{
		Unknown = -1,
		None = 0,
		EqualTo,
		NotEqualTo,
		LessThan,
		GreaterThan,
		LessThanOrEqualTo,
		GreaterThanOrEqualTo
	}
}
