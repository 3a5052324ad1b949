/*
 * Declares a key-value callback delegate and whether an option takes a value.
 */
using SC = System.Collections;

namespace NDesk.Options
{
	public delegate void OptionAction <TKey, TValue> (TKey key, TValue value);

	internal enum OptionValueType
	{
		None,
		Optional,
		Required
	}
}
