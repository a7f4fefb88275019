/*
 * Names four nib shapes: none, a bar, and a short or long arrow.
 */
namespace SniperRevived.UI
{
    internal enum NibType { None, Bar, ArrowShort, ArrowLong }
}
