/// <summary>
/// A radio command source: fills the command menu with its current page of orders.
/// </summary>
public interface IRadioComm
{
	void QueryCommand(CommandMenu cmdMenu);
}
