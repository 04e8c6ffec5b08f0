namespace zenneNia.UI
{
	/// <summary>
	/// A screen that an IUserControlParent shows; Display fills it in.
	/// </summary>
	public interface IChildUserControl
	{
		void Display();
	}
}
