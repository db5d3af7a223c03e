/*
 * Finds the first entry of a set whose ToString equals the given string, and throws
 * UnresolvedDescriptorException when none matches.
 */
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	// ディスクリプタを文字列から解決するクラスです。
	public class DescriptorResolver
	{
		public static IDescriptor Resolve(string value, IDescriptorSet set)
		{
			Throw.ForNull(set);
			for (int i = 0; i < set.Count; i++)
			{
				if (set[i].ToString() == value)
				{
					return set[i];
				}
			}
			throw new UnresolvedDescriptorException(value);
		}
	}	//class
}
