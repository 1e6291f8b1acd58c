namespace Ralvirix.EasyModel.Models
{
	/// <summary> Handles the commands of one object while a print creation navigation lasts (see OrderEditProcess.CommandProcessors). </summary>
	public class CommandProcessor
	{
	}
}
