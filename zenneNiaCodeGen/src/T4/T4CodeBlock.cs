/*
 * Declares an empty class holding no state and no behaviour.
 */
namespace zenneNia.CodeGen.T4
{
	public class T4CodeBlock
	{
		public T4CodeBlock()
		{ }
	}
}
