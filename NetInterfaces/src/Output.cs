namespace NetInterfaces
{
	/// <summary>
	/// Members are numbered 0 and 1 by their order, so reordering them changes their numeric
	/// values.
	/// </summary>
	public enum OutputType
	{
		UserFiles, 
		Terminal
	}

	/// <summary>
	/// Тип Output.
	/// </summary>
	internal class Output
	{	}
}
