/// <summary>
/// Empty base type that iOSReceipt extends; it has no fields or behavior of its own.
/// </summary>
public class Receipt
{
	public Receipt()
	{
	}
}
