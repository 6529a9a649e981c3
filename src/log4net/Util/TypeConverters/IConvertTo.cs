using System;

namespace log4net.Util.TypeConverters
{
	/// <summary>
	/// Supports conversion from a single type to many other types.
	/// </summary>
	public interface IConvertTo
	{
		/// <summary>
		/// Returns whether this object can be converted to the specified type.
		/// </summary>
		/// <param name="targetType">The type to convert to.</param>
		/// <returns>
		/// true if this object can be converted to the specified type, otherwise false.
		/// </returns>
		bool CanConvertTo(Type targetType);

		/// <summary>
		/// Converts the given object to the specified type.
		/// </summary>
		/// <param name="source">The object to convert.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <returns>The converted object.</returns>
		object ConvertTo(object source, Type targetType);
	}
}
