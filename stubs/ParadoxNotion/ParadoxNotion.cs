// Stands in for the ParadoxNotion helpers the NodeCanvas tasks use: compare methods, their
// strings, string capping, and the editor attributes.
using System;

namespace ParadoxNotion
{
	public enum CompareMethod
	{
		EqualTo,
		GreaterThan,
		LessThan,
		GreaterOrEqualTo,
		LessOrEqualTo,
	}

	public static class OperationTools
	{
		public static string GetCompareString(CompareMethod cm)
		{
			switch (cm) {
				case CompareMethod.GreaterThan: return "> ";
				case CompareMethod.LessThan: return "< ";
				case CompareMethod.GreaterOrEqualTo: return ">= ";
				case CompareMethod.LessOrEqualTo: return "<= ";
				default: return "== ";
			}
		}

		public static bool Compare(int a, int b, CompareMethod cm)
		{
			return Compare(a.CompareTo(b), cm);
		}

		/// <summary>
		/// Values no further apart than floatingPoint count as equal.
		/// </summary>
		public static bool Compare(float a, float b, CompareMethod cm, float floatingPoint)
		{
			return Compare(Math.Abs(a - b) <= floatingPoint ? 0 : a.CompareTo(b), cm);
		}

		private static bool Compare(int order, CompareMethod cm)
		{
			switch (cm) {
				case CompareMethod.GreaterThan: return order > 0;
				case CompareMethod.LessThan: return order < 0;
				case CompareMethod.GreaterOrEqualTo: return order >= 0;
				case CompareMethod.LessOrEqualTo: return order <= 0;
				default: return order == 0;
			}
		}
	}

	public static class StringUtils
	{
		public static string CapLength(string s, int max)
		{
			return s.Length > max ? s.Substring(0, max) : s;
		}
	}
}

namespace ParadoxNotion.Design
{
	[AttributeUsage(AttributeTargets.Class)]
	public class CategoryAttribute : Attribute
	{
		public readonly string category;

		public CategoryAttribute(string category)
		{
			this.category = category;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class DescriptionAttribute : Attribute
	{
		public readonly string description;

		public DescriptionAttribute(string description)
		{
			this.description = description;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class RequiredFieldAttribute : Attribute { }
}
