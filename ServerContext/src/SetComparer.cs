/*
 * Equality comparers treat two font sets, or two fonts, as equal when their ServerId values match,
 * whatever their other fields are. Null arguments throw when ServerId is read.
 */
using System.Collections.Generic;
using Eldalor.Orm;

namespace ServerContext
{
	public class SetComparer : IEqualityComparer<FaFontSet>
	{
		public bool Equals(FaFontSet x, FaFontSet y)
		{
			return x.ServerId == y.ServerId;
		}

		public int GetHashCode(FaFontSet set)
		{
			return set.ServerId.GetHashCode();
		}
	}

	public class FontComparer : IEqualityComparer<FaFont>
	{
		public bool Equals(FaFont x, FaFont y)
		{
			return x.ServerId == y.ServerId;
		}

		public int GetHashCode(FaFont font)
		{
			return font.ServerId.GetHashCode();
		}
	}
}
