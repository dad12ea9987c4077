/*
 * Identity transformer: each input string comes back unchanged.
 */
namespace Telbemex
{
	class EmptyTransformer:ITransformer
	{
		public EmptyTransformer ()
		{
		}
		#region ITransformer implementation
		public string Transform (string input)
		{
			return input;
		}
		#endregion
	}
}
