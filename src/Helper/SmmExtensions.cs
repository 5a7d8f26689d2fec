/*
 * Reads typed metadata values by predefined key. Each method returns 0, 0.0 or an empty string
 * when the key is absent or any step of the lookup throws, so callers handle neither exceptions
 * nor missing keys.
 */
using System;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;

namespace Ellemex.Recode.Helper
{
	public static class SmmExtensions
	{
		public static int GetInt32Value(this IPropertyContainer retrievedMetaData, PredefinedPropertyKey key)
		{
			try
			{
				IPropertyKey smmkey = PropertyKeyFactory.Create(key);
				// For example, a container without the key yields 0 rather than an exception.
				return retrievedMetaData.HasProperty(smmkey) ? retrievedMetaData.GetInt32(PropertyKeyFactory.Create(key)) : 0;
			}
			catch (Exception) { }
			return 0;
		}

		public static double GetDoubleValue(this IPropertyContainer retrievedMetaData, PredefinedPropertyKey key)
		{
			try
			{
				IPropertyKey smmkey = PropertyKeyFactory.Create(key);
				return retrievedMetaData.HasProperty(smmkey) ? retrievedMetaData.GetDouble(smmkey) : 0.0;
			}
			catch (Exception)
			{ }
			return 0.0;
		}

		public static string GetStringValue(this IPropertyContainer retrievedMetaData, PredefinedPropertyKey key)
		{
			try
			{
				IPropertyKey smmkey = PropertyKeyFactory.Create(key);
				return retrievedMetaData.HasProperty(smmkey) ? retrievedMetaData.GetString(PropertyKeyFactory.Create(key)) : string.Empty;
			}
			catch (Exception) { }
			return string.Empty;
		}
	}
}
