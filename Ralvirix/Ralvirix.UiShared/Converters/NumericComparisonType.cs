/*
 * Six ways one number can relate to another: equal, unequal, or one of four orderings.
 */
namespace Ralvirix.UiShared.Converters
{
    public enum NumericComparisonType
    {
        IsEqualTo,
        IsNotEqualTo,
        IsGreaterThan,
        IsLessThan,
        IsGreaterThanOrEqual,
        IsLessThanOrEqual
    }
}
