using System.Text;

namespace zenneNia.CodeGen.Util
{
	/// <summary>
	/// Name helpers for generated classes and members.
	/// </summary>
	public class StringUtil
	{
		/// <summary>
		/// "order_item" gives "OrderItem": each part between underscores, spaces or dashes starts
		/// with a capital, and the rest of each part is kept as it is.
		/// </summary>
		public static string GetPascalCaseName(string name)
		{
			StringBuilder result = new StringBuilder();
			foreach (string part in name.Split('_', ' ', '-'))
			{
				if (part.Length > 0)
				{
					result.Append(char.ToUpperInvariant(part[0])).Append(part.Substring(1));
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// "OrderItem" gives "orderItem".
		/// </summary>
		public static string GetCamelCaseName(string name)
		{
			string pascalCase = GetPascalCaseName(name);
			return pascalCase.Length == 0 ? pascalCase : char.ToLowerInvariant(pascalCase[0]) + pascalCase.Substring(1);
		}

		/// <summary>
		/// "OrderItem" gives "OrderItems", "Category" gives "Categories" and "Address" gives
		/// "Addresses".
		/// </summary>
		public static string Pluralize(string name)
		{
			string lower = name.ToLowerInvariant();
			if (lower.Length > 1 && lower.EndsWith("y") && "aeiou".IndexOf(lower[lower.Length - 2]) < 0)
			{
				return name.Substring(0, name.Length - 1) + "ies";
			}
			if (lower.EndsWith("s") || lower.EndsWith("x") || lower.EndsWith("z") || lower.EndsWith("ch") || lower.EndsWith("sh"))
			{
				return name + "es";
			}
			return name + "s";
		}
	}
}
