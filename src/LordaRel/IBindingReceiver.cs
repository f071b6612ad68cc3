namespace LordaRel
{
	/// <summary>
	/// A component that takes the values a BindSourceBase pushes to its GameObject.
	/// </summary>
	public interface IBindingReceiver
	{
		void UpdateFloatBindValue(float val);
		void UpdateIntBindValue(int val);
		void UpdateStringBindValue(string val);
	}
}
